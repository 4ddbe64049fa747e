/*
 * Turns inclusion and exclusion sources into a map from file path to hash string. GetFileHashes
 * runs three stages in order and raises a stage event before each. First the sources become a set
 * of folder paths with file patterns, where exclusion folders are removed or turned into file-name
 * filters. Next each folder is listed for matching files, filtered names are dropped and failing
 * folders are skipped. Last every file is hashed, with one event per file. The token goes to the
 * enumerator and the reader and is checked before each hash, and cancellation propagates out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using NLog;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Hashing;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Readers;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class FileSystemCollector
    {
        /// <summary>
        /// Raised at the start of each stage and after each file is hashed. Handlers run
        /// synchronously inside the collection loop.
        /// </summary>
        public event EventHandler<FileSystemCollectEventArgs> FileSystemCollecting;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IHasher _hasher;
        private readonly IFileSystemReader _reader;
        private readonly FileSystemFolderPathEnumerator _pathEnumerator;

        private bool _enableDetailedLogging;

        private void OnFileSystemCollecting(FileSystemCollectEventArgs e)
        {
            FileSystemCollecting?.Invoke(this, e);
        }

        public FileSystemCollector(IHasher hasher)
        {
            _hasher = hasher ?? throw new ArgumentNullException(nameof(hasher));
            _reader = new FileSystemReader();
            _pathEnumerator = new FileSystemFolderPathEnumerator(_reader);
        }

        /// <summary>
        /// Reads true only when both this flag and the enumerator's flag are set. The setter writes
        /// the same value to both.
        /// </summary>
        public bool EnableDetailedLogging
        {
            get => _enableDetailedLogging && _pathEnumerator.EnableDetailedLogging;
            set
            {
                _enableDetailedLogging = value;
                _pathEnumerator.EnableDetailedLogging = value;
            }
        }


        /// <summary>
        /// Null source lists throw at once, and an empty inclusion list yields an empty map. All
        /// three stage events fire even when a stage has nothing to do.
        /// </summary>
        public Dictionary<string, string> GetFileHashes(List<FileSystemFixationSource> sources, 
            List<FileSystemFixationSource> exclusionSources, CancellationToken ct)
        {
            if (sources == null) throw new ArgumentNullException(nameof(sources));
            if (exclusionSources == null) throw new ArgumentNullException(nameof(exclusionSources));

            OnFileSystemCollecting(
                new FileSystemCollectEventArgs(FileSystemCollectEventArgs.CollectingStage.GetDirectories));
            List<FileSystemFixationFolderPath> collectedFoldersPaths = CalculateFolderPaths(sources, exclusionSources, ct);

            OnFileSystemCollecting(new FileSystemCollectEventArgs(FileSystemCollectEventArgs.CollectingStage.GetFiles));
            List<string> collectedFilesPaths = GetFilePaths(collectedFoldersPaths, ct);

            OnFileSystemCollecting(new FileSystemCollectEventArgs(FileSystemCollectEventArgs.CollectingStage.GetHashes));
            return CalculateFileHashes(collectedFilesPaths, ct);
        }

        private List<FileSystemFixationFolderPath> CalculateFolderPaths(List<FileSystemFixationSource> sources,
            List<FileSystemFixationSource> exclusionSources, CancellationToken ct)
        {
            // Exclusion folders match target folders only by exact path, ignoring case, so an
            // excluded folder's subfolders go only if the exclusion source enumerates them too.
            // For each match, an equal file pattern or an exclusion with no pattern removes the
            // target. A target with no pattern instead gets the exclusion's pattern as a filter:
            // target "C:\app" with exclusion "C:\app" and "*.log" keeps "C:\app" but later drops
            // "a.log". A later exclusion pattern replaces an earlier filter.
            HashSet<FileSystemFixationFolderPath> targetPaths = CollectFolderPaths(sources, ct);
            if (exclusionSources != null && exclusionSources.Any())
            {
                HashSet<FileSystemFixationFolderPath> exclusionPaths = CollectFolderPaths(exclusionSources, ct);
                foreach (var exclusionPath in exclusionPaths)
                {
                    // ToList snapshots the matches so that targetPaths can change inside the loop.
                    foreach (var path in targetPaths.Where(p => string.Equals(p.FolderPath, exclusionPath.FolderPath, StringComparison.OrdinalIgnoreCase)).ToList())
                    {
                        if (string.Equals(path.FileSearchPattern, exclusionPath.FileSearchPattern, StringComparison.OrdinalIgnoreCase))
                        {
                            targetPaths.Remove(path);
                        }
                        if (!exclusionPath.HasFileSearchPattern)
                        {
                            targetPaths.Remove(path);
                        }
                        if (!path.HasFileSearchPattern && exclusionPath.HasFileSearchPattern)
                        {
                            path.FileSearchFilter = exclusionPath.FileSearchPattern;
                        }
                    }
                }
            }
            return targetPaths.ToList();
        }

        /// <summary>
        /// Sources with IsValid false are skipped. A source with a folder-path pattern adds only
        /// the subfolders the enumerator returns for it, not its own folder. Otherwise the folder
        /// itself is added and, when the source is recursive, so is every subfolder the enumerator
        /// returns. Each path carries the source's file pattern.
        /// </summary>
        private HashSet<FileSystemFixationFolderPath> CollectFolderPaths(List<FileSystemFixationSource> sources, CancellationToken ct)
        {
            var result = new HashSet<FileSystemFixationFolderPath>(); // ignore repeated folders
            foreach (FileSystemFixationSource source in sources)
            {
                if (!source.IsValid)
                {
                    continue;
                }
                if (source.HasFolderPathSearchPattern)
                {
                    foreach (var path in _pathEnumerator
                        .EnumerateSubPaths(source.FolderPath, source.FolderPathSearchPattern, source.IsRecursive, ct)
                        .Select(subPath => new FileSystemFixationFolderPath(subPath, source.FileSearchPattern)))
                    {
                        result.Add(path);
                    }
                    continue;
                }
                result.Add(new FileSystemFixationFolderPath(source.FolderPath, source.FileSearchPattern));
                if (source.IsRecursive)
                {
                    foreach (var path in _pathEnumerator
                               .EnumerateSubPaths(source.FolderPath, source.FolderPathSearchPattern, recursive: true, ct)
                               .Select(subPath => new FileSystemFixationFolderPath(subPath, source.FileSearchPattern)))
                    {
                        result.Add(path);
                    }
                }
            }
            return result;
        }

        private List<string> GetFilePaths(IList<FileSystemFixationFolderPath> folderPaths, CancellationToken ct)
        {
            var filePaths = new HashSet<string>();
            foreach (var folderPath in folderPaths)
            {
                // The set keeps a file reached through two overlapping folders only once, matching
                // paths exactly and case-sensitively.
                GetFilePaths(folderPath, ct).ForEach(x => filePaths.Add(x));
            }
            return filePaths.ToList();
        }

        /// <summary>
        /// A failure in one folder yields an empty list for that folder, so collection goes on.
        /// Cancellation is rethrown. Access and security errors are logged as warnings only with
        /// detailed logging, and any other error is always logged as an error.
        /// </summary>
        private List<string> GetFilePaths(FileSystemFixationFolderPath folderPath, CancellationToken ct)
        {
            try
            {
                var filePaths = _reader.GetFiles(folderPath.FolderPath, folderPath.FileSearchPattern, ct).ToList();
                // The filter is a file-name mask, as the pattern passed to GetFiles is, so it is
                // tested on the file name.
                if (folderPath.HasFileSearchFilter)
                {
                    // RemoveAll drops the names that match, so the filter acts as an exclusion:
                    // "a.log" goes under the filter "*.log".
                    filePaths.RemoveAll(filePath => StringLike(System.IO.Path.GetFileName(filePath), folderPath.FileSearchFilter));
                }
                return filePaths;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                if (EnableDetailedLogging)
                {
                    Logger.Warn(ex.Message);
                }
                return new List<string>();
            }
            catch (SecurityException ex)
            {
                if (EnableDetailedLogging)
                {
                    Logger.Warn(ex.Message);
                }
                return new List<string>();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                return new List<string>();
            }
        }

        /// <summary>
        /// The token is checked before each file, so cancellation stops hashing between files. A
        /// hasher failure is logged with the hasher's type and the inner message, and the file is
        /// still recorded with an empty hash. Each notice carries the total, so with 200 files
        /// every notice has ObjectsCount 200 and a listener can count notices to track progress.
        /// </summary>
        private Dictionary<string, string> CalculateFileHashes(List<string> filePaths, CancellationToken ct)
        {
            var fileHashes = new Dictionary<string, string>();
            foreach (var filePath in filePaths)
            {
                ct.ThrowIfCancellationRequested();
                var hash = string.Empty;
                try
                {
                    hash = _hasher.GetHashString(filePath);
                }
                catch (Exception ex)
                {
                    var hasherName = _hasher.GetType().ToString();
                    Logger.Error(hasherName + ": " + ex.Message + ' ' + (ex.InnerException?.Message ?? string.Empty));
                }
                if (fileHashes.ContainsKey(filePath))
                {
                    Logger.Warn("Path \"" + filePath + "\" already exists in resulting collection.");
                }
                else
                {
                    fileHashes.Add(filePath, hash);
                }
                OnFileSystemCollecting(new FileSystemCollectEventArgs(filePath) { ObjectsCount = filePaths.Count });
            }
            return fileHashes;
        }

        /// <summary>
        /// Turns a * and ? mask into an anchored, case-insensitive regex after escaping the rest.
        /// "*.log" becomes "^.*\.log$", which matches "App.LOG" but not "app.log.bak". A new Regex
        /// is built on every call.
        /// </summary>
        private static bool StringLike(string str, string pattern)
        {
            var regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            var options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            return new Regex(regex, options).IsMatch(str);
        }
    }
}
