/*
 * Runs a fixation from its parameters; the token defaults to one that is never cancelled.
 */
using System.Threading;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public interface IFixationExecutor
    {
        FixationResult Fixate(FixationParameters fixationParameters, CancellationToken ct = default(CancellationToken));
    }
}
