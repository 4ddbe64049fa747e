// A stand-in for WMI where there is none: the instances come from the XML file that the
// environment variable WMI_REPOSITORY names, one element per instance, named after its class,
// with its properties as attributes. No variable or no file: no instances.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    internal static class WmiRepository
    {
        public static IEnumerable<Dictionary<string, object>> Select(string className)
        {
            var path = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return Enumerable.Empty<Dictionary<string, object>>();
            }
            return XElement.Load(path).Elements()
                .Where(instance => string.Equals(instance.Name.LocalName, className, StringComparison.OrdinalIgnoreCase))
                .Select(instance => instance.Attributes().ToDictionary(property => property.Name.LocalName, property => (object)property.Value))
                .ToList();
        }
    }
}
