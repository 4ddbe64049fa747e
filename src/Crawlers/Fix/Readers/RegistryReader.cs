/*
 * Reads sub-keys and values from the local registry. Each call splits the hive off the key path,
 * opens the key, reads it and disposes of it at once. Values come back as RegistryEntry objects
 * with their data turned into text, so every value kind can be written as a string. Cancellation
 * is checked only at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Readers
{
    /// <summary>
    /// Reads this machine's registry. A key is written with its hive first, in full or short:
    /// "HKEY_CURRENT_USER\Software\X" or "HKCU\Software\X".
    /// </summary>
    internal class RegistryReader : IRegistryReader
    {
        /// <summary>
        /// The lookup ignores case, so "hklm" and "HKEY_Local_Machine" both work.
        /// </summary>
        private static readonly Dictionary<string, RegistryHive> Hives = new Dictionary<string, RegistryHive>(StringComparer.OrdinalIgnoreCase)
        {
            { "HKEY_CLASSES_ROOT", RegistryHive.ClassesRoot }, { "HKCR", RegistryHive.ClassesRoot },
            { "HKEY_CURRENT_USER", RegistryHive.CurrentUser }, { "HKCU", RegistryHive.CurrentUser },
            { "HKEY_LOCAL_MACHINE", RegistryHive.LocalMachine }, { "HKLM", RegistryHive.LocalMachine },
            { "HKEY_USERS", RegistryHive.Users }, { "HKU", RegistryHive.Users },
            { "HKEY_CURRENT_CONFIG", RegistryHive.CurrentConfig }, { "HKCC", RegistryHive.CurrentConfig }
        };

        public List<string> GetSubKeys(string key, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            using (var registryKey = OpenKey(key))
            {
                // Child paths are built from the key exactly as given, so a key passed with the
                // HKCU prefix keeps HKCU in its children.
                return registryKey.GetSubKeyNames().Select(name => key + "\\" + name).ToList();
            }
        }

        public List<RegistryEntry> GetValues(string key, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            using (var registryKey = OpenKey(key))
            {
                // DoNotExpandEnvironmentNames keeps %VAR% in expandable strings as stored, so the
                // data does not depend on the reading process's environment.
                return registryKey.GetValueNames()
                    .Select(name => new RegistryEntry(key, name, registryKey.GetValueKind(name),
                        ToText(registryKey.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames))))
                    .ToList();
            }
        }

        private static RegistryKey OpenKey(string key)
        {
            var separatorIndex = key.IndexOf('\\');
            // Without a backslash the whole key is a hive name, so "HKLM" opens the base key
            // itself.
            var hiveName = separatorIndex == -1 ? key : key.Substring(0, separatorIndex);
            if (!Hives.TryGetValue(hiveName, out var hive))
            {
                throw new ArgumentException($"Unknown registry hive \"{hiveName}\" in key \"{key}\".");
            }
            // The default view follows the process bitness, so a 32-bit process reads the 32-bit
            // view of HKLM\Software.
            var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default);
            return separatorIndex == -1
                ? baseKey
                : baseKey.OpenSubKey(key.Substring(separatorIndex + 1)) ?? throw new ArgumentException($"Registry key \"{key}\" does not exist.");
        }

        /// <summary>
        /// Binary data is written as upper-case hex, and the strings of a multi-string value one a
        /// line.
        /// </summary>
        private static string ToText(object value)
        {
            switch (value)
            {
                case byte[] bytes:
                    return BitConverter.ToString(bytes).Replace("-", string.Empty);
                case string[] strings:
                    // For example, {"a","b"} becomes "a\nb", joined by a bare line feed.
                    return string.Join("\n", strings);
                default:
                    // Numbers use the invariant culture, so 1000 stays "1000" everywhere, and a
                    // null value gives an empty string.
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
