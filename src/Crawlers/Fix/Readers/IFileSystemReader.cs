/*
 * Lists the sub-folders or files of a path that match a search pattern, taking a cancellation
 * token.
 */
using System.Collections.Generic;
using System.Threading;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Readers
{
    public interface IFileSystemReader
    {
        List<string> GetDirectories(string path, string searchPattern, CancellationToken ct);

        List<string> GetFiles(string path, string searchPattern, CancellationToken ct);
    }
}
