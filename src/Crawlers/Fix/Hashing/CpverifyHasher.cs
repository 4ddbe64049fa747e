using BelriTia.RemoteAgent.Dependencies.BelriTia.Hashing.Cpverify;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Hashing
{
    /// <summary>
    /// GOST checksums through cpverify.exe. Creating it checks the executable, so a missing or
    /// altered cpverify.exe stops the fixation before any file is read.
    /// </summary>
    internal class CpverifyHasher : IHasher
    {
        private readonly Hasher _hasher = new Hasher();
        private readonly RedirectionHelper _redirectionHelper = new External32BitProcessRedirectionHelper();

        /// <summary>
        /// cpverify.exe runs as a 32-bit process, so it is handed the path it sees.
        /// </summary>
        public string GetHashString(string filePath)
        {
            return _hasher.GetHashString(_redirectionHelper.GetRedirectedPath(filePath), HashAlgorithm.GR3411);
        }
    }
}
