/*
 * Event data naming the stage a registry collection has reached: reading keys or reading their
 * values. None is the zero value.
 */
using System;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class RegistryCollectEventArgs : EventArgs
    {
        public RegistryCollectEventArgs(CollectingStage stage)
        {
            Stage = stage;
        }

        public CollectingStage Stage { get; }

        public enum CollectingStage
        {
            None,
            GetKeys,
            GetKeyValues
        }
    }
}
