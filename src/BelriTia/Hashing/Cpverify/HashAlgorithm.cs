namespace BelriTia.RemoteAgent.Dependencies.BelriTia.Hashing.Cpverify
{
    /// <summary>
    /// The algorithm names that cpverify.exe takes after -alg.
    /// </summary>
    public enum HashAlgorithm
    {
        GR3411,
        GR3411_2012_256,
        GR3411_2012_512
    }
}
