/*
 * Collects uninstall entries from the registry: first from the machine hive in both the 64-bit and
 * 32-bit views, then from each sub-key of HKEY_USERS. Entries therefore come out machine first,
 * then per user. ReadProducts turns each readable sub-key with a non-empty DisplayName into a
 * RegistryProduct, and per-user products carry the user sub-key name. Run then drops the entries
 * that ProductComparer treats as duplicates and writes one Product element for each that remains.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib.Registry;
using Microsoft.Win32;

namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// &lt;InstalledProducts /&gt;: the products of the uninstall keys, read through WMI, of the
    /// machine in its 64- and 32-bit views and of each user in HKEY_USERS; a product that two
    /// keys hold comes out once.
    /// </summary>
    public class InstalledProductsCommand : IRunnableCommand
    {
        private const string UninstallKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public XElement Run()
        {
            var products = new List<RegistryProduct>();
            // Both views are read because on 64-bit Windows the uninstall entries of 32-bit
            // programs sit in a separate registry view.
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                var machineKey = new WmiRegKey(null, RegistryHive.LocalMachine, "HKEY_LOCAL_MACHINE", view);
                products.AddRange(ReadProducts(machineKey.OpenSubKey(UninstallKeyName), user: null));
            }
            var usersKey = new WmiRegKey(null, RegistryHive.Users, "HKEY_USERS", RegistryView.Default);
            // Each HKEY_USERS sub-key name becomes the User of the products found under it. A user
            // whose OpenSubKey gives null adds nothing, because ReadProducts handles a null key.
            foreach (var user in usersKey.GetSubKeyNames())
            {
                products.AddRange(ReadProducts(usersKey.OpenSubKey(user + "\\" + UninstallKeyName), user));
            }

            // Distinct keeps the first item of each group the comparer treats as equal, so an
            // entry read from the 64-bit machine view wins over any later copy. Null fields drop
            // their attribute.
            return new XElement("InstalledProducts", products.Distinct<RegistryProduct>(new ProductComparer()).Select(product => new XElement("Product",
                SystemInfo.Attribute("IdentifyingNumber", product.IdentifyingNumber),
                SystemInfo.Attribute("Caption", product.Caption),
                SystemInfo.Attribute("Version", product.Version),
                SystemInfo.Attribute("Vendor", product.Vendor),
                SystemInfo.Attribute("InstallLocation", product.InstallLocation),
                SystemInfo.Attribute("InstallDate", product.InstallDate),
                SystemInfo.Attribute("UninstallString", product.UninstallString),
                SystemInfo.Attribute("SystemComponent", product.SystemComponent),
                SystemInfo.Attribute("WindowsInstaller", product.WindowsInstaller),
                SystemInfo.Attribute("ParentKeyName", product.ParentKeyName),
                SystemInfo.Attribute("ReleaseType", product.ReleaseType),
                SystemInfo.Attribute("User", product.User))));
        }

        /// <summary>
        /// A product for each sub-key with a DisplayName; none where the uninstall key is missing.
        /// </summary>
        private static IEnumerable<RegistryProduct> ReadProducts(WmiRegKey uninstallKey, string user)
        {
            // This is a lazy iterator, so the keys are only read when AddRange in Run enumerates
            // it.
            foreach (var name in uninstallKey?.GetSubKeyNames() ?? new string[0])
            {
                // If OpenSubKey gives null here, Text returns null for every value, so the
                // DisplayName check skips the entry.
                var key = uninstallKey.OpenSubKey(name);
                var caption = Text(key, "DisplayName");
                if (string.IsNullOrEmpty(caption))
                {
                    continue;
                }
                // IdentifyingNumber is the sub-key name itself, not a value read from the key.
                yield return new RegistryProduct
                {
                    IdentifyingNumber = name,
                    Caption = caption,
                    Version = Text(key, "DisplayVersion"),
                    Vendor = Text(key, "Publisher"),
                    InstallLocation = Text(key, "InstallLocation"),
                    InstallDate = Text(key, "InstallDate"),
                    UninstallString = Text(key, "UninstallString"),
                    SystemComponent = Text(key, "SystemComponent"),
                    WindowsInstaller = Text(key, "WindowsInstaller"),
                    ParentKeyName = Text(key, "ParentKeyName"),
                    ReleaseType = Text(key, "ReleaseType"),
                    User = user
                };
            }
        }

        private static string Text(WmiRegKey key, string valueName)
        {
            var value = key?.GetValue(valueName);
            // Non-string data is turned into text with the invariant culture, so a DWORD value of
            // 1 becomes "1" under every locale.
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
