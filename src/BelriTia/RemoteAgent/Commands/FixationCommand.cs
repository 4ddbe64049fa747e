/*
 * Turns a Fixation element into FixationParameters when the command list is loaded. On Run it
 * hands those parameters to the file-system and registry fixation executor and writes what comes
 * back as a Fixation element. For each FileSystem or Registry child it finds, the constructor sets
 * the matching FixationType flag and fills that part's parameter block, so every flag that is set
 * has its block. Include and Exclude children become sources in document order.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using BelriTia.RemoteAgent.Dependencies.Crawlers;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix;
using BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib;

namespace BelriTia.RemoteAgent.Commands
{
    /// <summary>
    /// Takes a baseline of the files and registry values that its FileSystem and Registry
    /// elements name:
    /// &lt;Fixation EnableDetailedLogging="true"&gt;
    ///   &lt;FileSystem HashType="Sha256"&gt;
    ///     &lt;Include Folder="data" FolderMask="" FileMask="*.txt" Recursive="true" /&gt;
    ///     &lt;Exclude Folder="data/tmp" /&gt;
    ///   &lt;/FileSystem&gt;
    ///   &lt;Registry&gt;
    ///     &lt;Include Key="HKEY_CURRENT_USER\Software\Demo" Recursive="true" /&gt;
    ///     &lt;Exclude Key="HKEY_CURRENT_USER\Software\Demo\Cache" /&gt;
    ///   &lt;/Registry&gt;
    /// &lt;/Fixation&gt;
    /// </summary>
    public class FixationCommand : IRunnableCommand
    {
        private readonly FixationParameters _fixationParameters;

        public FixationCommand(XElement element)
        {
            _fixationParameters = new FixationParameters { EnableDetailedLogging = ReadFlag(element, "EnableDetailedLogging") };

            // Only the first FileSystem child is used; any further ones are ignored.
            var fileSystem = element.ElementsAnyNs("FileSystem").FirstOrDefault();
            if (fileSystem != null)
            {
                // The |= keeps the other part's flag, so a Fixation with both children ends with
                // FileSystem | Registry, value 3.
                _fixationParameters.FixationType |= FixationType.FileSystem;
                // Enum.Parse ignores case, so HashType="sha256" gives Sha256. A value that names
                // no member throws while the command list loads, before any command runs.
                _fixationParameters.FileSystem = new FileSystemFixationParameters
                {
                    FixationHashType = (FixationHashType)Enum.Parse(typeof(FixationHashType), fileSystem.TryAttribute("HashType"), ignoreCase: true)
                };
                // Each Include or Exclude child becomes one source. With no such children the
                // lists stay empty, as the parameters' constructor made them.
                _fixationParameters.FileSystem.InclusionSources.AddRange(fileSystem.ElementsAnyNs("Include").Select(ToFileSystemSource));
                _fixationParameters.FileSystem.ExclusionSources.AddRange(fileSystem.ElementsAnyNs("Exclude").Select(ToFileSystemSource));
            }

            var registry = element.ElementsAnyNs("Registry").FirstOrDefault();
            if (registry != null)
            {
                _fixationParameters.FixationType |= FixationType.Registry;
                _fixationParameters.Registry = new RegistryFixationParameters();
                _fixationParameters.Registry.InclusionSources.AddRange(registry.ElementsAnyNs("Include").Select(ToRegistrySource));
                _fixationParameters.Registry.ExclusionSources.AddRange(registry.ElementsAnyNs("Exclude").Select(ToRegistrySource));
            }
        }

        public XElement Run()
        {
            // No token is passed, so the default token applies, which can never be cancelled.
            var fixationResult = FileSystemAndRegistryFixationExecutor.New.Fixate(_fixationParameters);

            var result = new XElement("Fixation");
            var fileSystemFixation = fixationResult.FileSystemFixation;
            // A null part was not requested, so its element is left out of the result.
            if (fileSystemFixation != null)
            {
                // HashType is written through the TypeConverter that FixationHashType names, so it
                // may be display text rather than the enum name that Enum.Parse read.
                result.Add(new XElement("FileSystem",
                    new XAttribute("HashType", ResourceEnumConverterCrawlers.ConvertToString(fileSystemFixation.FixationParameters.FixationHashType)),
                    new XAttribute("StartTime", fileSystemFixation.StartTime),
                    new XAttribute("FinishTime", fileSystemFixation.FinishTime),
                    fileSystemFixation.FileFixationEntries.Select(entry => new XElement("File",
                        new XAttribute("Path", entry.Path),
                        new XAttribute("Hash", entry.Hash)))));
            }
            var registryFixation = fixationResult.RegistryFixation;
            if (registryFixation != null)
            {
                // Kind is written as the RegistryValueKind name, for example String or DWord.
                result.Add(new XElement("Registry",
                    new XAttribute("StartTime", registryFixation.StartTime),
                    new XAttribute("FinishTime", registryFixation.FinishTime),
                    registryFixation.RegistryEntries.Select(entry => new XElement("Value",
                        new XAttribute("Key", entry.Key),
                        new XAttribute("Name", entry.Name),
                        new XAttribute("Kind", entry.Kind),
                        new XAttribute("Data", entry.Data)))));
            }
            return result;
        }

        private static FileSystemFixationSource ToFileSystemSource(XElement element)
        {
            // Recursive goes through ReadFlag, so a source without it is not recursive.
            return new FileSystemFixationSource(element.TryAttribute("Folder"), element.TryAttribute("FolderMask"),
                element.TryAttribute("FileMask"), ReadFlag(element, "Recursive"));
        }

        private static RegistryFixationSource ToRegistrySource(XElement element)
        {
            return new RegistryFixationSource(element.TryAttribute("Key"), ReadFlag(element, "Recursive"));
        }

        private static bool ReadFlag(XElement element, string name)
        {
            // bool.TryParse ignores case and surrounding spaces, so "True" gives true. A null,
            // empty or malformed value gives false.
            return bool.TryParse(element.TryAttribute(name), out var flag) && flag;
        }
    }
}
