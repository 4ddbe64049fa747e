using Microsoft.Win32;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.Fix
{
    /// <summary>
    /// One registry value: its key, name, kind and data as text.
    /// </summary>
    public class RegistryEntry
    {
        public RegistryEntry(string key, string name, RegistryValueKind kind, string data)
        {
            Key = key;
            Name = name;
            Kind = kind;
            Data = data;
        }

        public string Key { get; }
        public string Name { get; }
        public RegistryValueKind Kind { get; }
        public string Data { get; }
    }
}
