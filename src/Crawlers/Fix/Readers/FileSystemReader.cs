/*
 * Lists the subdirectories or files directly inside a folder that match a search pattern, and
 * returns each result as a list of paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Readers
{
    internal class FileSystemReader : IFileSystemReader
    {
        public List<string> GetDirectories(string path, string searchPattern, CancellationToken ct)
        {
            // Cancellation is checked only before the listing starts, so a listing that is already
            // running is not interrupted.
            ct.ThrowIfCancellationRequested();
            return Directory.GetDirectories(path, searchPattern).ToList();
        }

        public List<string> GetFiles(string path, string searchPattern, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            return Directory.GetFiles(path, searchPattern).ToList();
        }
    }
}
