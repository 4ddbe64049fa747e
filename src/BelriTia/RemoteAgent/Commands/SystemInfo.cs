using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Xml.Linq;

namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// What the system information commands share.
    /// </summary>
    internal static class SystemInfo
    {
        /// <summary>
        /// Every instance of a WMI class on this machine.
        /// </summary>
        public static IEnumerable<ManagementBaseObject> Instances(string className)
        {
            return new ManagementObjectSearcher("SELECT * FROM " + className).Get().Cast<ManagementBaseObject>();
        }

        /// <summary>
        /// An attribute for a value that is there; null, which an element leaves out, for one that
        /// is not.
        /// </summary>
        public static XAttribute Attribute(string name, string value)
        {
            return value == null ? null : new XAttribute(name, value);
        }
    }
}
