/*
 * Keeps one Include or Exclude rule as read-only values; the constructor always stores the
 * patterns and recursion flag, but sets FolderPath and IsValid only when a folder is given.
 */
namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    /// <summary>
    /// One Include or Exclude rule. A rule without a folder is not valid and is skipped.
    /// </summary>
    public class FileSystemFixationSource
    {
        public FileSystemFixationSource(string folderPath, string folderPathSearchPattern, string fileSearchPattern, bool isRecursive)
        {
            FolderPathSearchPattern = folderPathSearchPattern;
            FileSearchPattern = fileSearchPattern;
            IsRecursive = isRecursive;

            // A null or empty folder returns here, leaving FolderPath null and IsValid false.
            if (string.IsNullOrEmpty(folderPath)) return;

            FolderPath = folderPath;
            IsValid = true;
        }

        public string FolderPath { get; }

        public string FolderPathSearchPattern { get; }

        /// <summary>
        /// An empty pattern counts as no pattern, the same as null.
        /// </summary>
        public bool HasFolderPathSearchPattern => !string.IsNullOrEmpty(FolderPathSearchPattern);

        public string FileSearchPattern { get; }

        public bool IsRecursive { get; }

        public bool IsValid { get; }
    }
}
