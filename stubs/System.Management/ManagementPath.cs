// A stand-in for WMI where there is none: an object path such as
// "\\localhost\ROOT\CIMV2:Win32_ServerFeature.ID=2", or a class name alone.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// The class name after the namespace and before the keys.
        /// </summary>
        public string ClassName => RelativePath.Split('.')[0];

        /// <summary>
        /// The key values of an instance path, without their quotes.
        /// </summary>
        internal Dictionary<string, string> Keys => RelativePath.Split(new[] { '.' }, 2).Skip(1)
            .SelectMany(keys => keys.Split(','))
            .Select(key => key.Split(new[] { '=' }, 2))
            .ToDictionary(key => key[0], key => key[1].Trim('"'));

        private string RelativePath => Path.Substring(Path.LastIndexOf(':') + 1);
    }

    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }
}
