/*
 * Immutable record of one file system fixation run: the parameters it used, the path and hash
 * entries it collected, and the start and finish times taken around the collection. The
 * constructor stores each argument as given, with no checks.
 */
using System;
using System.Collections.Generic;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class FileSystemFixation
    {
        public FileSystemFixation(
            FileSystemFixationParameters fixationParameters, 
            IList<FileFixationEntry> fileFixationEntries,
            DateTimeOffset startTime, 
            DateTimeOffset finishTime)
        {
            FixationParameters = fixationParameters;
            FileFixationEntries = fileFixationEntries;
            StartTime = startTime;
            FinishTime = finishTime;
        }

        public FileSystemFixationParameters FixationParameters { get; }
        public IList<FileFixationEntry> FileFixationEntries { get; }
        public DateTimeOffset StartTime { get; }
        public DateTimeOffset FinishTime { get; }
    }
}
