/*
 * Runs one file system fixation. It checks that file system fixation is both requested and
 * configured, picks a hasher by hash type, and collects file hashes through FileSystemCollector.
 * The hashes are returned with start and finish times in a FixationResult.
 */
using System;
using System.Linq;
using System.Threading;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Hashing;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class FileSystemFixationExecutor : IFixationExecutor
    {
        public FixationResult Fixate(FixationParameters fixationParameters, CancellationToken ct)
        {
            if (!fixationParameters.FixationType.HasFlag(FixationType.FileSystem) 
                || fixationParameters.FileSystem == null)
            {
                throw new InvalidOperationException("Parameters are not defined for file system fixation.");
            }

            // Both times are local DateTimeOffset.Now, so the span covers hasher creation and
            // collection. A cancellation or collector exception escapes before any result is
            // built.
            var startFixationTime = DateTimeOffset.Now;

            // The factory takes the hash type's enum name, and null means it has no hasher for
            // that type. The NotSupportedException message names the type by its display string,
            // with an extra suffix for Cbichsm3Dll.
            var hasher = HasherFactory.Create(fixationParameters.FileSystem.FixationHashType.ToString());
            if (hasher == null)
            {
                string hasherName = fixationParameters.FileSystem.FixationHashType == FixationHashType.Cbichsm3Dll
                    ? $"{ResourceEnumConverterCrawlers.ConvertToString(fixationParameters.FileSystem.FixationHashType)} (Cbichsm3dll)"
                    : ResourceEnumConverterCrawlers.ConvertToString(fixationParameters.FileSystem.FixationHashType);
                throw new NotSupportedException(string.Format(Resources.ChecksumMethodNotSupported, hasherName));
            }

            var collector = new FileSystemCollector(hasher)
            {
                EnableDetailedLogging = fixationParameters.EnableDetailedLogging
            };

            var fileHashes = collector.GetFileHashes(fixationParameters.FileSystem.InclusionSources, fixationParameters.FileSystem.ExclusionSources, ct);

            var fileFixationEntries = fileHashes.Select(pathHash => new FileFixationEntry(pathHash.Key, pathHash.Value)).ToList();

            return FixationResult.New(new FileSystemFixation(
                fixationParameters.FileSystem,
                fileFixationEntries,
                startFixationTime,
                DateTimeOffset.Now));
        }
    }
}
