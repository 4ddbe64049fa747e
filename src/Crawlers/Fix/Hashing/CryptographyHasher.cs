using System;
using System.IO;
using System.Security.Cryptography;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Hashing
{
    /// <summary>
    /// Hashes a file with a System.Security.Cryptography algorithm, given by its name, as
    /// upper-case hex.
    /// </summary>
    internal class CryptographyHasher : IHasher
    {
        private readonly string _algorithmName;

        public CryptographyHasher(string algorithmName)
        {
            _algorithmName = algorithmName;
        }

        public string GetHashString(string filePath)
        {
            using (var algorithm = HashAlgorithm.Create(_algorithmName))
            using (var stream = File.OpenRead(filePath))
            {
                return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
