/*
 * Runs a registry capture: it checks the parameters, records the start time, collects entries with
 * a RegistryCollector, and wraps them with both timestamps in a FixationResult.
 */
using System;
using System.Threading;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class RegistryFixationExecutor : IFixationExecutor
    {
        public FixationResult Fixate(FixationParameters fixationParameters, CancellationToken ct = default(CancellationToken))
        {
            // Both the Registry flag and a non-null Registry section are required; either one
            // missing throws InvalidOperationException.
            if (!fixationParameters.FixationType.HasFlag(FixationType.Registry) || fixationParameters.Registry == null)
            {
                throw new InvalidOperationException("Parameters are not defined for registry fixation.");
            }

            // The finish time is taken after Collect returns, so the recorded interval covers the
            // whole key and value collection.
            var startTime = DateTimeOffset.Now;

            var collector = new RegistryCollector
            {
                EnableDetailedLogging = fixationParameters.EnableDetailedLogging
            };

            var registryEntries = collector.Collect(fixationParameters.Registry.InclusionSources,
                fixationParameters.Registry.ExclusionSources, ct);

            return FixationResult.New(new RegistryFixation(
                fixationParameters.Registry, registryEntries, startTime, DateTimeOffset.Now)
            );
        }
    }
}
