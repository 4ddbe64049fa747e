/*
 * Turns a file path into the text of that file's hash.
 */
namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Hashing
{
    public interface IHasher
    {
        string GetHashString(string filePath);
    }
}
