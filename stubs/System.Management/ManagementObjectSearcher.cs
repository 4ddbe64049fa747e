// A stand-in for WMI where there is none: it answers "SELECT * FROM <class>" from the repository
// file that WMI_REPOSITORY names.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _queryString;

        public ManagementObjectSearcher(string queryString)
        {
            _queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var match = Regex.Match(_queryString, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                // System.Management passes any WQL query on to WMI, but this stub rejects every
                // query other than this one with ArgumentException.
                throw new ArgumentException($"Only \"SELECT * FROM <class>\" is answered here, not \"{_queryString}\".");
            }
            var className = match.Groups[1].Value;
            return new ManagementObjectCollection(WmiRepository.Select(className).Select(properties => new ManagementObject(className, properties)).ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();
    }
}
