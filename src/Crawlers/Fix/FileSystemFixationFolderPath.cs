using System;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    /// <summary>
    /// A folder with the file pattern to read in it. Two entries are equal by folder and file
    /// pattern, ignoring case; FileSearchFilter is not part of equality.
    /// </summary>
    public class FileSystemFixationFolderPath
    {
        private const string AllFilesPattern = "*";

        public FileSystemFixationFolderPath(string folderPath, string fileSearchPattern)
        {
            FolderPath = folderPath;
            FileSearchPattern = string.IsNullOrEmpty(fileSearchPattern) ? AllFilesPattern : fileSearchPattern;
        }

        public string FolderPath { get; }

        public string FileSearchPattern { get; }

        public bool HasFileSearchPattern => FileSearchPattern != AllFilesPattern;

        /// <summary>
        /// A file-name pattern of files to drop from this folder, set from an exclusion.
        /// </summary>
        public string FileSearchFilter { get; set; }

        public bool HasFileSearchFilter => !string.IsNullOrEmpty(FileSearchFilter);

        public override bool Equals(object obj)
        {
            return obj is FileSystemFixationFolderPath other
                && string.Equals(FolderPath, other.FolderPath, StringComparison.OrdinalIgnoreCase)
                && string.Equals(FileSearchPattern, other.FileSearchPattern, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(FolderPath ?? string.Empty) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(FileSearchPattern);
        }
    }
}
