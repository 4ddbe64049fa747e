/*
 * Holds the file-system part of a fixation: the folders to include, the folders to exclude, and
 * the hash type. Both source lists start empty and are get-only, so callers add to them.
 */
using System.Collections.Generic;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class FileSystemFixationParameters
    {
        public FileSystemFixationParameters()
        {
            InclusionSources = new List<FileSystemFixationSource>(0);
            ExclusionSources = new List<FileSystemFixationSource>(0);
        }

        public List<FileSystemFixationSource> InclusionSources { get; }
        public List<FileSystemFixationSource> ExclusionSources { get; }
        public FixationHashType FixationHashType { get; set; }
    }
}
