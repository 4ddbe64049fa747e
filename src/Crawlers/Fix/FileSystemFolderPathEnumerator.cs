/*
 * Finds the folders below a path whose names match a pattern, getting directory listings from an
 * IFileSystemReader. When the reader throws anything other than cancellation, that folder
 * contributes no sub-paths and the walk goes on. The error's message is logged only when detailed
 * logging is on.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;
using NLog;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Readers;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    internal class FileSystemFolderPathEnumerator
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IFileSystemReader _reader;

        public FileSystemFolderPathEnumerator(IFileSystemReader reader)
        {
            _reader = reader;
        }

        public bool EnableDetailedLogging { get; set; }

        /// <summary>
        /// The sub-folders of path that match searchPattern (every sub-folder when it is empty);
        /// with recursive, the matching folders at any depth below path.
        /// </summary>
        public List<string> EnumerateSubPaths(string path, string searchPattern, bool recursive, CancellationToken ct)
        {
            var pattern = string.IsNullOrEmpty(searchPattern) ? "*" : searchPattern;
            var result = EnumerateSubPathsInternal(path, pattern, ct);

            if (recursive)
            {
                // Recursion walks every sub-folder with "*", not only the matching ones, so a
                // match nested under a non-matching folder is still found. For example, pattern
                // "b*" finds a\x\b1 even though x does not match. Direct matches come first, then
                // deeper ones, depth-first.
                foreach (var subPath in EnumerateSubPathsInternal(path, "*", ct))
                {
                    result.AddRange(EnumerateSubPaths(subPath, pattern, recursive: true, ct));
                }
            }

            return result;
        }

        private List<string> EnumerateSubPathsInternal(string path, string searchPattern, CancellationToken ct)
        {
            try
            {
                return _reader.GetDirectories(path, searchPattern, ct);
            }
            catch (OperationCanceledException)
            {
                // Cancellation must pass through; otherwise the catch-all below would swallow it
                // and the walk would carry on.
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access errors log as warnings and other failures as errors. Without detailed
                // logging they leave no trace.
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
                if (EnableDetailedLogging)
                {
                    Logger.Error(ex.Message);
                }
                return new List<string>();
            }
        }
    }
}
