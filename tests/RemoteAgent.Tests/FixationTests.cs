/*
 * Runs the built agent end to end through Agent, covering fixation lists written as files or
 * packages, the assembly-info key, another culture, and failing lists. Each test gets its own
 * agent folder and a GUID-named key under HKEY_CURRENT_USER, which FixationList puts into the
 * registry rules. Dispose removes the key with throwOnMissingSubKey false, so tests that never
 * create it dispose without error.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace RemoteAgent.Tests
{
    public class FixationTests : IDisposable
    {
        private const string AbcSha256 = "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD";

        private readonly Agent _agent = new Agent();
        private readonly string _registryKey = @"Software\RemoteAgentTests\" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            _agent.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(_registryKey, throwOnMissingSubKey: false);
        }

        /// <summary>
        /// Folders in the list are relative, and Run makes the agent's folder the working
        /// directory, so "data" is the folder WriteFixationInput fills.
        /// </summary>
        private string FixationList(string hashType)
        {
            return $@"<CommandsList>
  <Fixation EnableDetailedLogging=""true"">
    <FileSystem HashType=""{hashType}"">
      <Include Folder=""data"" FolderMask="""" FileMask=""*.txt"" Recursive=""true"" />
      <Exclude Folder=""data/tmp"" />
    </FileSystem>
    <Registry>
      <Include Key=""HKEY_CURRENT_USER\{_registryKey}"" Recursive=""true"" />
      <Exclude Key=""HKEY_CURRENT_USER\{_registryKey}\Cache"" />
    </Registry>
  </Fixation>
</CommandsList>";
        }

        /// <summary>
        /// Each rule removes one input: b.log fails the *.txt mask, data/tmp/c.txt falls under the
        /// excluded folder, and Tmp sits under the excluded Cache key. That leaves data/a.txt plus
        /// the values Version and, through the recursive include, Level under Sub\Deep.
        /// </summary>
        private void WriteFixationInput()
        {
            _agent.WriteFile("data/a.txt", "abc");
            _agent.WriteFile("data/b.log", "abc");
            _agent.WriteFile("data/tmp/c.txt", "abc");
            using (var key = Registry.CurrentUser.CreateSubKey(_registryKey))
            using (var cache = key.CreateSubKey("Cache"))
            using (var deep = key.CreateSubKey(@"Sub\Deep"))
            {
                key.SetValue("Version", "1.2");
                cache.SetValue("Tmp", "dropped");
                // An int is stored as REG_DWORD, which the results report as Kind DWord.
                deep.SetValue("Level", 2);
            }
        }

        [Fact]
        public void FixationListSavesFileHashesAndRegistryValues()
        {
            WriteFixationInput();
            _agent.WriteFile("commands-list.xml", FixationList("Sha256"));

            Assert.Equal(0, _agent.Run("commands-list.xml"));

            var fixation = _agent.Results.Element("Fixation");
            var file = Assert.Single(fixation.Element("FileSystem").Elements("File"));
            Assert.Equal("data/a.txt", (string)file.Attribute("Path"));
            Assert.Equal(AbcSha256, (string)file.Attribute("Hash"));
            // The list's Sha256 must be reported under the name SHA-256.
            Assert.Equal("SHA-256", (string)fixation.Element("FileSystem").Attribute("HashType"));
            // An XAttribute prints as Name="value", and a missing one as empty text. The values
            // are sorted so that their order in the results does not matter.
            var values = fixation.Element("Registry").Elements("Value").Select(value => $"{value.Attribute("Name")} {value.Attribute("Kind")} {value.Attribute("Data")}");
            Assert.Equal(new[] { "Name=\"Level\" Kind=\"DWord\" Data=\"2\"", "Name=\"Version\" Kind=\"String\" Data=\"1.2\"" }, values.OrderBy(value => value));
            Assert.Contains("Running command list", File.ReadAllText(Path.Combine(_agent.Folder, "Output", "results.log")));
        }

        [Fact]
        public void PackagedListWithZipKeyLeavesOutputZip()
        {
            WriteFixationInput();
            _agent.WritePackage("LIST.ZIP", FixationList("Md5"));
            var listPath = Path.Combine(_agent.Folder, "LIST.ZIP");
            // A fixed, older write time makes any rewrite of the package by the agent visible in
            // the check after the run.
            var written = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(listPath, written);

            Assert.Equal(0, _agent.Run("LIST.ZIP /zip"));
            // The list is only read, so the package is left as it was.
            Assert.Equal(written, File.GetLastWriteTimeUtc(listPath));

            // This is the MD5 digest of "abc". With /zip the results file is still read from the
            // Output folder, and Output.zip must hold exactly two parts, the results file and the
            // log.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", (string)_agent.Results.Descendants("File").Single().Attribute("Hash"));
            using (var package = Package.Open(Path.Combine(_agent.Folder, "Output.zip"), FileMode.Open, FileAccess.Read))
            {
                var parts = package.GetParts().Select(part => part.Uri.ToString()).OrderBy(uri => uri);
                Assert.Equal(new[] { "/commands-results.xml", "/results.log" }, parts);
            }
        }

        [Fact]
        public void AssemblyInfoListsEmbeddedNLog()
        {
            Assert.Equal(0, _agent.Run("/assminfo"));

            Assert.Contains("NLog, Version=4.0.0.0", _agent.Output);
            Assert.Contains("FileVersion=4.7.15", _agent.Output);
            Assert.Contains("Build type: Release", _agent.Output);
        }

        [Fact]
        public void ListRunsUnderAnotherCulture()
        {
            _agent.WriteFile("data/a.txt", "abc");
            _agent.WriteFile("commands-list.xml", "<CommandsList><Fixation><FileSystem HashType=\"Sha256\"><Include Folder=\"data\" FileMask=\"a.txt\" /></FileSystem></Fixation></CommandsList>");

            // LANG and LC_ALL switch the agent's locale, and the hash type's output name must come
            // out unchanged.
            Assert.Equal(0, _agent.Run("commands-list.xml", culture: "ru_RU.UTF-8"));

            Assert.Equal("SHA-256", (string)_agent.Results.Element("Fixation").Element("FileSystem").Attribute("HashType"));
        }

        /// <summary>
        /// With no list written, the message names the default list and the exit code is 1. An
        /// unknown command, an unknown hash type, and a hash type needing cpverify.exe each give 3.
        /// In every case no results file may be left.
        /// </summary>
        [Theory]
        [InlineData(null, 1, "The specified command list \"commands-list.xml\" does not exist!")]
        [InlineData("<CommandsList><Fixation /><Inventory /></CommandsList>", 3, "Unknown command \"Inventory\".")]
        [InlineData("<CommandsList><Fixation><FileSystem HashType=\"Level3\"><Include Folder=\"data\" /></FileSystem></Fixation></CommandsList>", 3, "Checksum method 'Level 3' is not supported.")]
        [InlineData("<CommandsList><Fixation><FileSystem HashType=\"Gost\"><Include Folder=\"data\" /></FileSystem></Fixation></CommandsList>", 3, "cpverify.exe")]
        public void FailedListGivesExitCodeAndReason(string commandsList, int exitCode, string reason)
        {
            if (commandsList != null)
            {
                _agent.WriteFile("commands-list.xml", commandsList);
            }

            // Empty arguments give the agent no list path, so it falls back to commands-list.xml.
            Assert.Equal(exitCode, _agent.Run(""));

            Assert.Contains(reason, _agent.Output);
            Assert.False(File.Exists(Path.Combine(_agent.Folder, "Output", "commands-results.xml")));
        }

        [Fact]
        public void ThrowFailKeyThrowsOnMissingList()
        {
            // No list exists and the exit code is not checked; with /throw-fail the missing-list
            // failure must surface as exception text on stderr.
            _agent.Run("/throw-fail");

            Assert.Contains("System.Exception: The specified command list", _agent.Error);
        }
    }
}
