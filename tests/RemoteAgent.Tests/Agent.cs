/*
 * Gives each test an agent of its own in a fresh temporary folder. The constructor copies the
 * built files in, WriteFile and WritePackage put inputs there, Run starts the agent under mono and
 * keeps what it printed, Results reads the results file it wrote, and Dispose deletes the folder.
 * Run can also pass a repository file through WMI_REPOSITORY, the variable the stub WmiRepository
 * reads, and a locale through LANG and LC_ALL.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Xml.Linq;

namespace RemoteAgent.Tests
{
    /// <summary>
    /// A copy of the built agent in a folder of its own, started as a user starts it, with that
    /// folder as the current directory.
    /// </summary>
    internal sealed class Agent : IDisposable
    {
        public Agent()
        {
            // A GUID in N form is 32 hex digits, so tests running side by side never share a
            // folder.
            Folder = Path.Combine(Path.GetTempPath(), "RemoteAgentTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            var builtFolder = AppDomain.CurrentDomain.BaseDirectory;
            // A file missing from the build folder is skipped without error, so the agent folder
            // may lack it.
            foreach (var file in new[] { "RemoteAgent.exe", "System.Management.dll" })
            {
                if (File.Exists(Path.Combine(builtFolder, file)))
                {
                    File.Copy(Path.Combine(builtFolder, file), Path.Combine(Folder, file));
                }
            }
        }

        public string Folder { get; }

        public string Output { get; private set; }

        public string Error { get; private set; }

        /// <summary>
        /// The file is loaded anew on each read, and reading throws if the agent wrote no results
        /// file, as happens for failed lists.
        /// </summary>
        public XElement Results => XElement.Load(Path.Combine(Folder, "Output", "commands-results.xml"));

        public string WriteFile(string relativePath, string text)
        {
            var path = Path.Combine(Folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Writes the list as a package with the part commands-list.xml.
        /// </summary>
        public void WritePackage(string relativePath, string commandsList)
        {
            // The writer is disposed before the package, so the part's text is flushed before the
            // package is saved; FileMode.Create replaces any existing file.
            using (var package = Package.Open(Path.Combine(Folder, relativePath), FileMode.Create))
            using (var writer = new StreamWriter(package.CreatePart(new Uri("/commands-list.xml", UriKind.Relative), "text/xml").GetStream()))
            {
                writer.Write(commandsList);
            }
        }

        public int Run(string arguments, string wmiRepository = null, string culture = null)
        {
            var startInfo = new ProcessStartInfo("mono", "RemoteAgent.exe " + arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (wmiRepository != null)
            {
                startInfo.EnvironmentVariables["WMI_REPOSITORY"] = wmiRepository;
            }
            if (culture != null)
            {
                startInfo.EnvironmentVariables["LANG"] = culture;
                startInfo.EnvironmentVariables["LC_ALL"] = culture;
            }
            using (var process = Process.Start(startInfo))
            {
                // Stderr is drained in the background while stdout is read, so a child that fills
                // either pipe cannot block both processes.
                var error = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd();
                Error = error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, recursive: true);
        }
    }
}
