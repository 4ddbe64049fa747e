/*
 * Reads a registry key through the WMI StdRegProv class, on a given scope or the local one, in the
 * 32-bit, 64-bit or default view. Before each query, Name's first segment is dropped and the hive
 * is sent separately as a handle. OpenSubKey returns a child object that shares the parent's WMI
 * class but builds its own caches of subkey lists and value kinds. Repeated cached lookups on the
 * same object therefore reuse one enumeration. No method writes to the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib.Registry
{
    internal class WmiRegKey
    {
        private readonly ManagementClass _regWmiClass;
        private readonly RegistryHive _hive;

        /// <summary>
        /// Subkey names keyed by full parent key name, ignoring case. A failed or empty enumeration
        /// is cached too and never retried.
        /// </summary>
        private Dictionary<string, string[]> _subKeysCache;
        /// <summary>
        /// Maps value name to kind for this key only. It is filled once, by whichever of EnumValues
        /// or GetValueType runs first with caching; later cached calls only read it.
        /// </summary>
        private Dictionary<string, RegistryValueKind> _valuesCache;

        /// <summary>
        /// A null scope means the local machine's ROOT\DEFAULT namespace. A given scope is cloned
        /// first, because GetManagementClass rewrites its path and replaces its context values.
        /// </summary>
        public WmiRegKey(ManagementScope scope, RegistryHive hive, string keyName, RegistryView regView)
        {
            var managementScope = scope == null
                ? new ManagementScope(@"\\localhost\ROOT\DEFAULT")
                : scope.Clone();
            _regWmiClass = GetManagementClass(managementScope, regView);
            Name = keyName;
            View = regView;
            _hive = hive;
        }

        /// <summary>
        /// Child keys reuse the parent's WMI class and view, so no new class object is built, and
        /// they start with empty caches of their own.
        /// </summary>
        private WmiRegKey(WmiRegKey parentWmiRegKey, ManagementClass regMngmtClass, RegistryHive hive, string keyName)
        {
            View = parentWmiRegKey.View;
            _regWmiClass = regMngmtClass;
            Name = keyName;
            _hive = hive;
        }

        public string Name { get; private set; }
        public RegistryView View { get; private set; }

        public WmiRegKey OpenSubKey(string keyName)
        {
            if (keyName == null) throw new ArgumentNullException("keyName");

            // The joined name is normalized before it is split. Name "HKLM\SOFTWARE" with keyName
            // "Vendor\\App\" (a doubled and a trailing backslash) gives
            // "HKLM\SOFTWARE\Vendor\App". "App" must then appear, ignoring case, among the cached
            // subkeys of "HKLM\SOFTWARE\Vendor", or null is returned.
            var subKeyName = NormalizeKeyName(string.Format("{0}\\{1}", Name, keyName));
            if (!EnumKeyWithCache(_hive, GetParentKey(subKeyName)).Any(x => string.Equals(x, GetChildKey(subKeyName), StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }
            return new WmiRegKey(this, _regWmiClass, _hive, subKeyName);
        }

        public string[] GetSubKeyNames()
        {
            // The list is cached per object, so subkeys added after the first call are not seen.
            return EnumKeyWithCache(_hive, Name);
        }

        public string[] GetValueNames()
        {
            // Fills or reuses the value-kind cache and returns its keys.
            return EnumValues(_hive, GetKeyName(Name), caching: true);
        }

        /// <summary>
        /// A null or empty name reads the key's default value as a string. Otherwise the cached
        /// kind picks the StdRegProv method (DWord leads to GetDWORDValue). An Unknown kind means
        /// the name is absent and gives null before any call. A nonzero ReturnValue or a null
        /// output also gives null. DWord and QWord come back as uint and ulong, MultiString and
        /// Binary as the raw output value, and String or ExpandString as a string.
        /// </summary>
        public object GetValue(string valueName)
        {
            var kind = RegistryValueKind.String;
            if (!string.IsNullOrEmpty(valueName))
            {
                kind = GetValueType(_hive, GetKeyName(Name), valueName, caching: true);
                if (kind == RegistryValueKind.Unknown)
                {
                    return null;
                }
            }
            var methodName = GetMethodNameByType(kind, false);
            var inParams = _regWmiClass.GetMethodParameters(methodName);
            inParams["hDefKey"] = GetHiveIdByHiveName(_hive);
            inParams["sSubKeyName"] = GetKeyName(Name);
            inParams["sValueName"] = valueName;
            var outParams = _regWmiClass.InvokeMethod(methodName, inParams, null);
            if (outParams != null && (uint)outParams["ReturnValue"] == 0)
            {
                if (kind == RegistryValueKind.DWord || kind == RegistryValueKind.QWord)
                {
                    return kind == RegistryValueKind.DWord
                        ? (object)(uint)outParams["uValue"]
                        : (ulong)outParams["uValue"];
                }
                if (kind == RegistryValueKind.MultiString)
                {
                    return outParams["sValue"];
                }
                if (kind == RegistryValueKind.Binary)
                {
                    return outParams["uValue"];
                }
                return outParams["sValue"] as string;
            }
            return null;
        }

        /// <summary>
        /// A null or empty name reports String, and a name absent from the key reports Unknown.
        /// Both come from the same cache GetValue uses.
        /// </summary>
        public RegistryValueKind GetValueKind(string valueName)
        {
            return GetValueType(_hive, GetKeyName(Name), valueName, caching: true);
        }

        #region Private methods

        private string[] EnumKeyWithCache(RegistryHive hive, string parentKeyName)
        {
            if (_subKeysCache == null)
            {
                _subKeysCache = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            }
            if (_subKeysCache.ContainsKey(parentKeyName))
            {
                return _subKeysCache[parentKeyName];
            }
            var subkeyNames = EnumKey(hive, GetKeyName(parentKeyName));
            _subKeysCache.Add(parentKeyName, subkeyNames);
            return subkeyNames;
        }

        /// <summary>
        /// A failure, a null output or an sNames that is not a string array all give an empty
        /// array, so callers cannot tell an error from a key with no subkeys.
        /// </summary>
        private string[] EnumKey(RegistryHive regHive, string regKey)
        {
            var inParams = _regWmiClass.GetMethodParameters("EnumKey");
            inParams["hDefKey"] = GetHiveIdByHiveName(regHive);
            inParams["sSubKeyName"] = regKey;
            var outParams = _regWmiClass.InvokeMethod("EnumKey", inParams, null);
            if ((outParams != null) && ((uint)outParams["ReturnValue"] == 0) && outParams["sNames"] is string[])
            {
                return (string[])outParams["sNames"];
            }
            return new string[0];
        }

        /// <summary>
        /// Without caching it queries every time and returns the names, or an empty array on
        /// failure. With caching it queries only while the cache is null and stores each name with
        /// its kind. A failed query leaves an empty cache, which later calls return as is. The cast
        /// relies on RegistryValueKind numbering matching the registry type codes in Types.
        /// </summary>
        private string[] EnumValues(RegistryHive regHive, string regKey, bool caching = false)
        {
            if (_valuesCache == null || !caching)
            {
                if (caching)
                {
                    _valuesCache = new Dictionary<string, RegistryValueKind>(StringComparer.OrdinalIgnoreCase);
                }
                var inParams = _regWmiClass.GetMethodParameters("EnumValues");
                inParams["hDefKey"] = GetHiveIdByHiveName(regHive);
                inParams["sSubKeyName"] = regKey;
                var outParams = _regWmiClass.InvokeMethod("EnumValues", inParams, null);
                if ((outParams != null) && ((uint)outParams["ReturnValue"] == 0))
                {
                    var names = (string[])outParams["sNames"];
                    var types = (int[])outParams["Types"];
                    if (names != null)
                    {
                        if (!caching)
                        {
                            return names;
                        }
                        for (var i = 0; i < names.Length; i++)
                        {
                            _valuesCache.Add(names[i], (RegistryValueKind)types[i]);
                        }
                    }
                }
            }

            return caching
                ? _valuesCache.Keys.ToArray()
                : new string[0];
        }

        /// <summary>
        /// The context is set before the class is built. The path rewrite turns a namespace such as
        /// \\host\root\cimv2 into \\host\root\DEFAULT, where StdRegProv is looked up.
        /// </summary>
        private ManagementClass GetManagementClass(ManagementScope scope, RegistryView regView)
        {
            SetProviderType(scope, regView);

            scope.Path = new ManagementPath(Regex.Replace(scope.Path.Path, "CIMV2", "DEFAULT", RegexOptions.IgnoreCase));
            return new ManagementClass(scope, new ManagementPath("StdRegProv"), new ObjectGetOptions());
        }

        /// <summary>
        /// Clears any context values, then requires the 32-bit or 64-bit registry provider.
        /// RegistryView.Default adds nothing, so the provider's own default applies.
        /// </summary>
        private static void SetProviderType(ManagementScope scope, RegistryView regView)
        {
            scope.Options.Context.RemoveAll();
            if (regView == RegistryView.Registry32)
            {
                scope.Options.Context.Add("__ProviderArchitecture", 32);
                scope.Options.Context.Add("__RequiredArchitecture", true);
            }
            if (regView == RegistryView.Registry64)
            {
                scope.Options.Context.Add("__ProviderArchitecture", 64);
                scope.Options.Context.Add("__RequiredArchitecture", true);
            }
        }

        private static uint GetHiveIdByHiveName(RegistryHive regHive)
        {
            // Only the hives StdRegProv handles are matched. PerformanceData and any other value
            // throws.
            switch (regHive)
            {
                case RegistryHive.ClassesRoot:
                    return 0x80000000;
                case RegistryHive.CurrentUser:
                    return 0x80000001;
                case RegistryHive.LocalMachine:
                    return 0x80000002;
                case RegistryHive.Users:
                    return 0x80000003;
                case RegistryHive.CurrentConfig:
                    return 0x80000005;
                default:
                    throw new ArgumentException(string.Format("Unable to match type \"{0}\".", regHive));
            }
        }

        /// <summary>
        /// Drops the first segment: "HKLM\SOFTWARE\App" gives "SOFTWARE\App", and a name with no
        /// backslash gives an empty string, the hive root.
        /// </summary>
        private static string GetKeyName(string fullName)
        {
            var idxOfFirstSlash = fullName.IndexOf('\\');
            return idxOfFirstSlash == -1
                ? string.Empty
                : fullName.Substring(idxOfFirstSlash + 1);
        }

        /// <summary>
        /// Cuts at the last backslash: "HKLM\SOFTWARE\App" gives "HKLM\SOFTWARE", and a name with
        /// no backslash gives an empty parent.
        /// </summary>
        private static string GetParentKey(string keyName)
        {
            var idxOfLastSlash = keyName.LastIndexOf("\\", StringComparison.Ordinal);
            return idxOfLastSlash == -1
                ? string.Empty
                : keyName.Substring(0, idxOfLastSlash);
        }

        /// <summary>
        /// "HKLM\SOFTWARE\App" gives "App", and a name with no backslash is its own child.
        /// </summary>
        private static string GetChildKey(string keyName)
        {
            var idxOfLastSlash = keyName.LastIndexOf("\\", StringComparison.Ordinal);
            return idxOfLastSlash == -1
                ? keyName
                : keyName.Substring(idxOfLastSlash + 1);
        }

        /// <summary>
        /// Joins a Get or Set prefix with a type suffix, so Get and DWord give "GetDWORDValue". Any
        /// kind outside the six listed, such as None or Unknown, throws ArgumentException.
        /// </summary>
        private static string GetMethodNameByType(RegistryValueKind kind, bool isSet)
        {
            var type = string.Empty;
            var method = isSet
                ? "Set"
                : "Get";
            switch (kind)
            {
                case RegistryValueKind.Binary:
                    type = "BinaryValue";
                    break;
                case RegistryValueKind.DWord:
                    type = "DWORDValue";
                    break;
                case RegistryValueKind.QWord:
                    type = "QWORDValue";
                    break;
                case RegistryValueKind.ExpandString:
                    type = "ExpandedStringValue";
                    break;
                case RegistryValueKind.MultiString:
                    type = "MultiStringValue";
                    break;
                case RegistryValueKind.String:
                    type = "StringValue";
                    break;
                default:
                    throw new ArgumentException(string.Format("Unable to match get method for \"{0}\".", kind));
            }
            return method + type;
        }

        /// <summary>
        /// Keeps every character up to and including the first backslash. After that, each run of
        /// backslashes collapses to its last one, and a final backslash is dropped. "A\B\\C\"
        /// becomes "A\B\C".
        /// </summary>
        private static string NormalizeKeyName(string keyName)
        {
            var builder = new StringBuilder();
            var firstSlashPending = true;
            for (var i = 0; i < keyName.Length; i++)
            {
                if (firstSlashPending ||
                    (((i != keyName.Length - 1) || (keyName[i] != '\\')) &&
                    ((i == keyName.Length - 1) || ((keyName[i] != '\\') || (keyName[i + 1] != '\\')))))
                {
                    if (firstSlashPending && (keyName[i] == '\\'))
                    {
                        firstSlashPending = false;
                    }
                    builder.Append(keyName[i]);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// A null or empty name always reports String. Without caching it queries and returns the
        /// kind of the first exact, case-sensitive match, or Unknown. With caching it fills the
        /// cache only while the cache is null, then looks the name up ignoring case. A name missing
        /// when the cache was filled therefore reports Unknown for the rest of this object's life.
        /// </summary>
        private RegistryValueKind GetValueType(RegistryHive regHive, string regKey, string valueName, bool caching = false)
        {
            if (string.IsNullOrEmpty(valueName))
            {
                return RegistryValueKind.String;
            }
            if (_valuesCache == null || !caching)
            {
                if (caching)
                {
                    _valuesCache = new Dictionary<string, RegistryValueKind>(StringComparer.OrdinalIgnoreCase);
                }
                var inParams = _regWmiClass.GetMethodParameters("EnumValues");
                inParams["hDefKey"] = GetHiveIdByHiveName(regHive);
                inParams["sSubKeyName"] = regKey;
                var outParams = _regWmiClass.InvokeMethod("EnumValues", inParams, null);
                if ((outParams != null) && ((uint)outParams["ReturnValue"] == 0))
                {
                    var names = (string[])outParams["sNames"];
                    var types = (int[])outParams["Types"];
                    if (names != null)
                    {
                        for (var i = 0; i < names.Length; i++)
                        {
                            if (caching)
                            {
                                _valuesCache.Add(names[i], (RegistryValueKind)types[i]);
                            }
                            else if (names[i] == valueName)
                            {
                                return (RegistryValueKind)types[i];

                            }
                        }
                    }
                }
            }
            if (!caching)
            {
                return RegistryValueKind.Unknown;
            }
            if (_valuesCache != null && _valuesCache.TryGetValue(valueName, out var type))
            {
                return type;
            }
            return RegistryValueKind.Unknown;
        }

        #endregion Private methods
    }
}
