using System;
using System.Collections.Generic;
using System.IO;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    /// <summary>
    /// Treats a path as equal to one that lies under it. The hash is always 0, so every lookup goes
    /// through Equals.
    /// </summary>
    internal class CommonPathComparer : IEqualityComparer<string>
    {
        private readonly bool _ignoreCase;

        public CommonPathComparer(bool ignoreCase)
        {
            this._ignoreCase = ignoreCase;
        }

        public bool Equals(string x, string y)
        {
            // Null paths throw instead of comparing as unequal.
            if (x == null || y == null) throw new ArgumentNullException();

            var stringComparison = _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (string.Equals(x, y, stringComparison))
            {
                return true;
            }
            // Paths at the same depth that differ are never merged, even when one is a text prefix
            // of the other.
            if (Depth(x) == Depth(y))
            {
                return false;
            }
            // Only y under x counts, so the shorter path must come first. The sort in
            // GetUniquePaths gives that order. The separator keeps "C:\temp2" from counting as under
            // "C:\temp".
            return y.StartsWith(x.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, stringComparison);
        }

        public int GetHashCode(string obj)
        {
            return 0;
        }

        /// <summary>
        /// A trailing separator is not counted, so "C:\temp\" has a depth of 2, the same as
        /// "C:\temp".
        /// </summary>
        private static int Depth(string path) => path.TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar).Length;
    }
}
