// A stand-in for WMI where there is none: the scope only carries its path and context, since
// every query and method call is answered on this machine.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
            Path = new ManagementPath(path);
        }

        public ManagementPath Path { get; set; }

        public ConnectionOptions Options { get; } = new ConnectionOptions();

        public ManagementScope Clone()
        {
            var clone = new ManagementScope(Path.Path);
            foreach (var entry in Options.Context.Values)
            {
                clone.Options.Context.Add(entry.Key, entry.Value);
            }
            return clone;
        }
    }

    public class ConnectionOptions
    {
        public ManagementNamedValueCollection Context { get; } = new ManagementNamedValueCollection();
    }

    public class ManagementNamedValueCollection
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void Add(string name, object value)
        {
            Values[name] = value;
        }

        public void RemoveAll()
        {
            Values.Clear();
        }
    }
}
