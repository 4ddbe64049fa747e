// A stand-in for WMI where there is none: the class StdRegProv answers from this machine's
// registry through Microsoft.Win32.Registry, with the out-parameters typed as WMI types them.
// The 32- and 64-bit views are the same registry here.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementClass : ManagementObject
    {
        /// <summary>
        /// WMI's return value for a key or value that is not there.
        /// </summary>
        private const uint NotFound = 2;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(path.ClassName, new Dictionary<string, object>())
        {
        }

        /// <summary>
        /// The method name is ignored and the object comes back empty. System.Management instead
        /// returns one already holding the method's declared in-parameters, so callers of this stub
        /// must set every in-parameter themselves.
        /// </summary>
        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            return new ManagementBaseObject("__PARAMETERS", new Dictionary<string, object>());
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            // Only StdRegProv is answered, and any other class throws NotSupportedException,
            // whereas System.Management would call that class's method through WMI.
            if (!string.Equals(ClassPath.ClassName, "StdRegProv", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException($"Methods of \"{ClassPath.ClassName}\" are not answered here.");
            }
            var outParameters = new ManagementBaseObject("__PARAMETERS", new Dictionary<string, object>()) { ["ReturnValue"] = NotFound };
            var hive = (RegistryHive)unchecked((int)(uint)inParameters["hDefKey"]);
            var subKeyName = (string)inParameters["sSubKeyName"];
            using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (var key = string.IsNullOrEmpty(subKeyName) ? baseKey : baseKey.OpenSubKey(subKeyName))
            {
                if (key == null)
                {
                    return outParameters;
                }
                if (methodName == "EnumKey")
                {
                    outParameters["sNames"] = key.GetSubKeyNames();
                }
                else if (methodName == "EnumValues")
                {
                    var names = key.GetValueNames();
                    outParameters["sNames"] = names;
                    outParameters["Types"] = names.Select(name => (int)key.GetValueKind(name)).ToArray();
                }
                else
                {
                    var value = key.GetValue((string)inParameters["sValueName"]);
                    if (value == null)
                    {
                        return outParameters;
                    }
                    switch (methodName)
                    {
                        case "GetStringValue":
                        case "GetExpandedStringValue":
                        case "GetMultiStringValue":
                            outParameters["sValue"] = value;
                            break;
                        case "GetDWORDValue":
                            outParameters["uValue"] = unchecked((uint)(int)value);
                            break;
                        case "GetQWORDValue":
                            outParameters["uValue"] = unchecked((ulong)(long)value);
                            break;
                        case "GetBinaryValue":
                            outParameters["uValue"] = value;
                            break;
                        default:
                            throw new NotSupportedException($"StdRegProv.{methodName} is not answered here.");
                    }
                }
            }
            outParameters["ReturnValue"] = 0u;
            return outParameters;
        }
    }
}
