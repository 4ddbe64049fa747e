/*
 * Reports that redirection is required exactly when the operating system is 64-bit.
 */
using System;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    public class External32BitProcessRedirectionHelper : RedirectionHelper
    {
        public override bool IsRedirectionRequired { get; } = Environment.Is64BitOperatingSystem;
    }
}
