/*
 * Runs the agent on commands answered from WMI and from the registry. The first test feeds WMI
 * classes through a repository file, which the stub reads through WMI_REPOSITORY. The second
 * writes uninstall keys under HKEY_LOCAL_MACHINE and HKEY_USERS and checks which products come
 * out. Key names carry a GUID, and Dispose removes them whether or not they were made.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib.Registry;
using Microsoft.Win32;
using Xunit;

namespace RemoteAgent.Tests
{
    public class SystemInfoTests : IDisposable
    {
        /// <summary>
        /// The trailing backslash lets the GUID and a letter be appended directly as the key name.
        /// </summary>
        private const string UninstallKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        private readonly Agent _agent = new Agent();
        private readonly string _id = Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            _agent.Dispose();
            foreach (var name in new[] { "a", "b", "c" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKeyName + _id + name, throwOnMissingSubKey: false);
            }
            Registry.Users.DeleteSubKeyTree("S-" + _id, throwOnMissingSubKey: false);
        }

        [Fact]
        public void WmiCommandsGiveInstancesOfTheRepository()
        {
            // Results keep the file's order of instances. KB4589212 has no InstalledOn, yet the
            // test reads that attribute's Value, so the results must carry it empty; that is where
            // the trailing space in "KB4589212 Update " comes from.
            var repository = _agent.WriteFile("wmi.xml", @"<Repository>
  <Win32_ComputerSystemProduct UUID=""4C4C4544-0042-3010-8052-B2C04F4A4E31"" />
  <Win32_ComputerSystemProduct UUID=""11111111-2222-3333-4444-555555555555"" />
  <Win32_QuickFixEngineering HotFixID=""KB5001330"" Description=""Security Update"" InstalledOn=""4/14/2021"" />
  <Win32_QuickFixEngineering HotFixID=""KB4589212"" Description=""Update"" />
  <Win32_ServerFeature ID=""2"" Name=""Web Server (IIS)"" ParentId=""0"" />
  <Win32_ServerFeature ID=""141"" Name=""Web Server"" ParentId=""2"" />
</Repository>");
            _agent.WriteFile("commands-list.xml", "<CommandsList><ComputerSystemProduct /><QuickFixEngineering /><ServerFeatures /></CommandsList>");

            Assert.Equal(0, _agent.Run("commands-list.xml", repository));

            var results = _agent.Results;
            Assert.Equal(new[] { "4C4C4544-0042-3010-8052-B2C04F4A4E31", "11111111-2222-3333-4444-555555555555" },
                results.Element("ComputerSystemProduct").Elements("Product").Select(product => (string)product.Attribute("Uuid")));
            Assert.Equal(new[] { "KB5001330 Security Update 4/14/2021", "KB4589212 Update " },
                results.Element("QuickFixEngineering").Elements("HotFix").Select(fix => $"{fix.Attribute("HotFixId").Value} {fix.Attribute("Description").Value} {fix.Attribute("InstalledOn").Value}"));
            Assert.Equal(new[] { "2 Web Server (IIS) 0", "141 Web Server 2" },
                results.Element("ServerFeatures").Elements("Feature").Select(feature => $"{feature.Attribute("Id").Value} {feature.Attribute("Name").Value} {feature.Attribute("ParentId").Value}"));
        }

        [Fact]
        public void InstalledProductsComeOutOnce()
        {
            // Keys a and b describe the same product, and only one of them must come out. SetValue
            // with 1 writes a DWORD, which is reported as SystemComponent=1.
            foreach (var name in new[] { "a", "b" })
            {
                using (var key = Registry.LocalMachine.CreateSubKey(UninstallKeyName + _id + name))
                {
                    key.SetValue("DisplayName", "Demo " + _id);
                    key.SetValue("DisplayVersion", "1.0");
                    key.SetValue("Publisher", "Demo Inc");
                    key.SetValue("SystemComponent", 1);
                }
            }
            // Key c has no DisplayName, so it cannot pass the Caption filter below. A product
            // element with no Caption attribute at all would make that filter throw.
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKeyName + _id + "c"))
            {
                key.SetValue("Publisher", "Demo Inc");
            }
            // This is a per-user product. The expected line shows its IdentifyingNumber and its
            // User, the hive's key name, both lower-cased, and no Version or Vendor attribute,
            // since it has no such values.
            using (var key = Registry.Users.CreateSubKey(@"S-" + _id + @"\" + UninstallKeyName + "Tool"))
            {
                key.SetValue("DisplayName", "Tool " + _id);
                key.SetValue("InstallLocation", "/opt/tool");
            }
            _agent.WriteFile("commands-list.xml", "<CommandsList><InstalledProducts /></CommandsList>");

            Assert.Equal(0, _agent.Run("commands-list.xml"));

            // Attributes are joined in their own order, so the expected strings also fix attribute
            // order. Below, Regex.Replace turns "{id}a " or "{id}b " into the literal "{id}[ab] ",
            // because brackets are not special in a replacement, so either key passes. The
            // caption's "{id} " is left untouched because no a or b follows it.
            var products = _agent.Results.Element("InstalledProducts").Elements("Product")
                .Where(product => product.Attribute("Caption").Value.EndsWith(_id))
                .Select(product => string.Join(" ", product.Attributes().Select(attribute => $"{attribute.Name}={attribute.Value}")));
            // Which of the two equal keys comes out is the registry's order.
            Assert.Equal(new[]
            {
                $"IdentifyingNumber={_id}[ab] Caption=Demo {_id} Version=1.0 Vendor=Demo Inc SystemComponent=1",
                $"IdentifyingNumber=tool Caption=Tool {_id} InstallLocation=/opt/tool User=s-{_id}"
            }, products.Select(product => Regex.Replace(product, _id + "[ab] ", _id + "[ab] ")));
            // A DWORD keeps its own type, so a caller may unbox it as uint.
            var machineKey = new WmiRegKey(null, RegistryHive.LocalMachine, "HKEY_LOCAL_MACHINE", RegistryView.Default);
            // Unboxing needs the exact type, so if the value came back as a boxed int this cast
            // would throw InvalidCastException.
            Assert.Equal(1u, (uint)machineKey.OpenSubKey(UninstallKeyName + _id + "a").GetValue("SystemComponent"));
        }
    }
}
