/*
 * Two helpers over lists of directory paths, both ignoring case: GetUniquePaths drops every path
 * that lies under another input path, and ExcludeDirectoriesUsing keeps only the directories that
 * lie under no exclusion directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public static class DirectoryExtensions
    {
        // C:\temp;C:\temp2               => C:\temp|C:\temp2
        // C:\temp;C:\temp\temp2          => C:\temp
        // C:\temp;C:\temp\temp2\temp\abc => C:\temp
        public static List<string> GetUniquePaths(this IEnumerable<string> paths)
        {
            // The comparer's hash is always 0, so each Add tests the new path against every kept
            // one. After sorting, "C:\temp" is kept first and "C:\temp\temp2" is then rejected.
            var result = new HashSet<string>(new CommonPathComparer(ignoreCase: true));
            foreach (var path in paths.OrderBy(p => p))
            {
                result.Add(path);
            }
            return result.ToList();
        }

        public static List<string> ExcludeDirectoriesUsing(this ICollection<string> directories, ICollection<string> directoriesToExclude, Action<string> actionOnEqual = null)
        {
            var result = new List<string>();
            foreach (var directory in directories)
            {
                bool excludeDirectory = false;
                foreach (var directoryToExclude in directoriesToExclude)
                {
                    // A separator is added to both sides, so "C:\temp" excludes itself and
                    // "C:\temp\a" but not "C:\temp2". The break makes the callback run once per
                    // excluded directory, with the first matching exclusion.
                    if ((directory + Path.DirectorySeparatorChar).StartsWith(directoryToExclude + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                    {
                        actionOnEqual?.Invoke(directoryToExclude);

                        excludeDirectory = true;
                        break;
                    }
                }
                if (!excludeDirectory)
                {
                    result.Add(directory);
                }
            }
            return result;
        }
    }
}
