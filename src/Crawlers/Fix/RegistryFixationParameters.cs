/*
 * Both source lists start empty and cannot be replaced, only filled, so they are never null as
 * Collect requires.
 */
using System.Collections.Generic;


namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
	public class RegistryFixationParameters
    {
        public RegistryFixationParameters()
        {
            InclusionSources = new List<RegistryFixationSource>(0);
            ExclusionSources = new List<RegistryFixationSource>(0);
        }

        public List<RegistryFixationSource> InclusionSources { get; }
        public List<RegistryFixationSource> ExclusionSources { get; }
	}
}
