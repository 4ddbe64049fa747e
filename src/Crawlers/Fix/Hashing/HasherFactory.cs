/*
 * Maps a FixationHashType name to an IHasher: Md5, Sha1 and Sha256 use the framework's hash
 * algorithms, and Gost uses CpverifyHasher.
 */
namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Hashing
{
    public static class HasherFactory
    {
        /// <summary>
        /// Takes a FixationHashType name; null for a method that has no hasher.
        /// </summary>
        public static IHasher Create(string name)
        {
            // The match is exact and case-sensitive, so "sha256", Level3 and Cbichsm3Dll all give
            // null, which callers must check for.
            switch (name)
            {
                case nameof(FixationHashType.Md5):
                    return new CryptographyHasher("MD5");
                case nameof(FixationHashType.Sha1):
                    return new CryptographyHasher("SHA1");
                case nameof(FixationHashType.Sha256):
                    return new CryptographyHasher("SHA256");
                case nameof(FixationHashType.Gost):
                    return new CpverifyHasher();
                default:
                    return null;
            }
        }
    }
}
