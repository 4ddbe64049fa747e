using System.ComponentModel;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    /// <summary>
    /// Shown to the user through the FixationHashType_{Value} strings of the resources.
    /// </summary>
    [TypeConverter(typeof(LocalizedEnumConverter))]
    public enum FixationHashType
    {
        Md5,
        Sha1,
        Sha256,
        Gost,
        Level3,
        Cbichsm3Dll
    }
}
