// A stand-in for WMI where there is none: an object is a bag of named properties; a property it
// does not hold reads as null.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(string className, IDictionary<string, object> properties)
        {
            _properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase) { ["__CLASS"] = className };
            ClassPath = new ManagementPath(className);
        }

        public ManagementPath ClassPath { get; }

        public object this[string propertyName]
        {
            get => _properties.TryGetValue(propertyName, out var value) ? value : null;
            set => _properties[propertyName] = value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, IDictionary<string, object> properties)
            : base(className, properties)
        {
        }

        /// <summary>
        /// The repository's first instance of the path's class whose properties match the path's
        /// keys.
        /// </summary>
        public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(path.ClassName, WmiRepository.Select(path.ClassName)
                .FirstOrDefault(instance => path.Keys.All(key => string.Equals(Convert.ToString(instance[key.Key]), key.Value, StringComparison.OrdinalIgnoreCase)))
                ?? throw new ArgumentException($"No instance at \"{path.Path}\"."))
        {
        }
    }
}
