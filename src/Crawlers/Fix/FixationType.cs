/*
 * Flags selecting the fixation parts to run; 3 means both.
 */
using System;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    [Flags]
    public enum FixationType
    {
        None = 0,
        FileSystem = 1,
        Registry = 2
    }
}
