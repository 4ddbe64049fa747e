/*
 * Immutable pair of a file path and its hash string. It converts implicitly to a KeyValuePair
 * keyed by path, and explicitly back from one. Converting a null entry throws
 * NullReferenceException.
 */
using System.Collections.Generic;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class FileFixationEntry
    {
        public FileFixationEntry(string path, string hash)
        {
            Path = path;
            Hash = hash;
        }

        public string Path { get; }
        public string Hash { get; }

        public static implicit operator KeyValuePair<string, string>(FileFixationEntry fileFixationEntry)
        {
            return new KeyValuePair<string, string>(fileFixationEntry.Path, fileFixationEntry.Hash);
        }

        public static explicit operator FileFixationEntry(KeyValuePair<string, string> pair)
        {
            return new FileFixationEntry(pair.Key, pair.Value);
        }
    }
}
