using System;
using System.IO;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    /// <summary>
    /// A 32-bit process on a 64-bit Windows sees System32 redirected to SysWOW64; it reaches the
    /// real System32 through the Sysnative alias.
    /// </summary>
    public abstract class RedirectionHelper
    {
        public abstract bool IsRedirectionRequired { get; }

        /// <summary>
        /// A path under System32 comes back under Sysnative when redirection is required; any
        /// other path comes back as it is.
        /// </summary>
        public string GetRedirectedPath(string path)
        {
            var windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (!IsRedirectionRequired || string.IsNullOrEmpty(windowsFolder))
            {
                return path;
            }
            var system32Folder = Path.Combine(windowsFolder, "System32") + Path.DirectorySeparatorChar;
            return path.StartsWith(system32Folder, StringComparison.OrdinalIgnoreCase)
                ? Path.Combine(windowsFolder, "Sysnative", path.Substring(system32Folder.Length))
                : path;
        }
    }
}
