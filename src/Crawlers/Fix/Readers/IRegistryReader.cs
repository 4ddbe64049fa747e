using System.Collections.Generic;
using System.Threading;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Readers
{
    public interface IRegistryReader
    {
        /// <summary>
        /// The sub-keys of key, each as a full key path.
        /// </summary>
        List<string> GetSubKeys(string key, CancellationToken ct);

        List<RegistryEntry> GetValues(string key, CancellationToken ct);
    }
}
