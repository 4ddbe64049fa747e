/*
 * Progress data for file collection. It is built either as a stage change (HasStageChange true,
 * Stage set) or as a per-file notice with FileName; a per-file notice keeps Stage at None and can
 * carry ObjectsCount.
 */
using System;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class FileSystemCollectEventArgs : EventArgs
    {
        public FileSystemCollectEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public FileSystemCollectEventArgs(CollectingStage stage)
        {
            HasStageChange = true;
            Stage = stage;
        }

        public bool HasStageChange { get; }
        public CollectingStage Stage { get; }

        public string FileName { get; }
        public int ObjectsCount { get; set; }

        public enum CollectingStage
        {
            None,
            GetDirectories,
            GetFiles,
            GetHashes
        }
    }
}
