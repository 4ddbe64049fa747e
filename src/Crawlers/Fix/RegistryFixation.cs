/*
 * Holds the result of one registry capture: the parameters it used, the entries it collected, and
 * its start and finish times. All of these values are fixed once the object is constructed.
 */
using System;
using System.Collections.Generic;


namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class RegistryFixation
    {
        public RegistryFixation(RegistryFixationParameters fixationParameters, IList<RegistryEntry> registryEntries, DateTimeOffset startTime, DateTimeOffset finishTime)
        {
            FixationParameters = fixationParameters;
            RegistryEntries = registryEntries;
            StartTime = startTime;
            FinishTime = finishTime;
        }

        public RegistryFixationParameters FixationParameters { get; }

        public IList<RegistryEntry> RegistryEntries { get; }

        public DateTimeOffset StartTime { get; }

        public DateTimeOffset FinishTime { get; }
    }
}
