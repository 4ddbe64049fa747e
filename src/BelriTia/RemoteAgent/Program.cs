/*
 * Runs the agent's command list and stores what the commands return. Main first installs a
 * resolver that serves assemblies embedded in this executable, then calls Execute. Execute sets up
 * NLog and reads the command list from an XML file or from a zip package. It runs each command in
 * order and saves the results XML into the Output directory beside the executable. With /zip it
 * also packs Output into a zip. Exit codes are 0 for success, 1 for a missing list and 3 for any
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using BelriTia.RemoteAgent.Commands;
using BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace BelriTia.RemoteAgent
{
    class Program
    {
        public const string RaCommandsListFile = "commands-list.xml";
        public const string RaCommandsResultsFile = "commands-results.xml";
        public const string RaLogFile = "results.log";
        public const string RaOutputDir = "Output";
        public const string RaCompressedOutputFile = "Output.zip";

        static int Main(string[] args)
        {
            // The handler is registered before anything else so that references to embedded
            // assemblies made by Execute can be satisfied.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, resolveArgs) =>
            {
                var specifiedAssmName = new AssemblyName(resolveArgs.Name).Name;
                var assmResourceName = "Check.R.RemoteAgent.Embedded." + specifiedAssmName + ".dll";

                Console.WriteLine("Request for assembly resolve \"" + specifiedAssmName + "\". Requesting assembly: \"" + (resolveArgs.RequestingAssembly?.FullName ?? "<null>") + "\".");

                // A name already loaded into the domain is returned as is, so the same assembly is
                // never loaded twice from its bytes.
                var alreadyLoadedAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assm => new AssemblyName(assm.FullName).Name == specifiedAssmName);
                if (alreadyLoadedAssembly != null)
                {
                    Console.WriteLine("Return already loaded assembly \"" + alreadyLoadedAssembly.FullName + "\".");
                    Console.WriteLine();
                    return alreadyLoadedAssembly;
                }

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assmResourceName))
                {
                    // An assembly that is not embedded (such as a satellite resources assembly)
                    // is left to the runtime, which goes on to the neutral resources.
                    if (stream == null) return null;

                    // The whole resource is copied into one array, because Assembly.Load takes the
                    // image as bytes.
                    var data = new byte[stream.Length];
                    // ReSharper disable once MustUseReturnValue
                    stream.Read(data, 0, data.Length);

                    var assembly = Assembly.Load(data);
                    Console.WriteLine(assembly.FullName + " is loaded.");
                    Console.WriteLine();
                    return assembly;
                }
            };

            // Execute is a separate non-inlined method, so the types it uses, such as NLog's, are
            // resolved only when it is compiled, after the handler above exists.
            return Execute(args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int Execute(string[] args)
        {
            var logger = LogManager.GetCurrentClassLogger();

            ConfigureNLog();

            // Flushing here makes the fatal entry reach the log file before the process ends,
            // which matters when /throw-fail lets an exception escape.
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
            {
                logger.Fatal($"Unhandled exception: {eventArgs.ExceptionObject}");
                LogManager.Flush();
            };

            // Parse input key-args
            var withAssemblyInfo = args.Contains("/assminfo");      // Process `/assminfo` key
            var isDevConsole = args.Contains("/dev-c");             // Process `/dev-c` key
            var isThrowToReport = args.Contains("/throw-fail");     // Process `/throw-fail` key
            var compressResults = args.Contains("/zip");            // Process `/zip` key

            // /assminfo only lists the embedded assemblies and exits with 0 without running any
            // command.
            if (withAssemblyInfo)
            {
                ShowAssembliesInfo();
                Console.WriteLine();

                return GenCode(0, isDevConsole);
            }

            var assembly = Assembly.GetExecutingAssembly();
            var assemblyFileVersion = GetAssemblyFileVersion(assembly);

            Console.WriteLine("\n--------------------------------------------------");
            Console.WriteLine("BelriTia Remote Agent " + assemblyFileVersion);
            Console.WriteLine("--------------------------------------------------\n");

            logger.Info($"Start {assembly.FullName}, FileVersion={assemblyFileVersion}. " +
                             $"Machine: \"{Environment.MachineName}\", OS: \"{Environment.OSVersion}\", OS Bitness: \"{(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}\", " +
                             $"Username: \"{Environment.UserDomainName}\\{Environment.UserName}\", CurrentDirectory: \"{Environment.CurrentDirectory}\".");

            // The first argument is the list path unless it is a key starting with '/' or begins
            // with two backslashes. For example, "list.zip /zip" uses list.zip, while "/zip" alone
            // falls back to commands-list.xml.
            var commandsListFilePath = args.Length != 0 && args[0][0] != '/' && !args[0].StartsWith("\\\\") ? args[0] : RaCommandsListFile;
            if (!File.Exists(commandsListFilePath))
            {
                var error = $"The specified command list \"{commandsListFilePath}\" does not exist!\n";
                logger.Error(error);
                if (isThrowToReport)
                {
                    throw new Exception(error);
                }
                return GenCode(1, isDevConsole);
            }
            // A package is a package whatever the case of its extension.
            bool containerIsZip = string.Equals(Path.GetExtension(commandsListFilePath), ".zip", StringComparison.OrdinalIgnoreCase);

            logger.Info($"Running command list: \"{Path.GetFullPath(commandsListFilePath)}\"...");

            System.Xml.XmlReader xmlReader = null;
            Package zipContainer = null;
            try
            {
                var stopwatch = Stopwatch.StartNew();

                // A zip is opened read-only. The command list inside it must be stored under the
                // name commands-list.xml.
                zipContainer = containerIsZip ? Package.Open(commandsListFilePath, FileMode.Open, FileAccess.Read) : null;
                // CloseInput makes closing the reader also close the part stream taken from the
                // package.
                xmlReader = zipContainer != null ?
                    System.Xml.XmlReader.Create(GetFileFromZip(zipContainer, RaCommandsListFile), new System.Xml.XmlReaderSettings { CloseInput = true }) :
                    System.Xml.XmlReader.Create(commandsListFilePath);
                
                var results = new CommandsResults();

                var commandsForRun = CommandsList.Load(XElement.Load(xmlReader));
                foreach (var command in commandsForRun)
                {
                    // One command that does not implement IRunnableCommand aborts the whole run
                    // through the catch below, and the exit code is 3.
                    if (!(command is IRunnableCommand runCommand))
                    {
                        throw new Exception($"A command in list must be \"{nameof(IRunnableCommand)}\" implemented.");
                    }

                    // Results are added in the order the commands appear in the list.
                    results.Add(runCommand.Run());
                }

                stopwatch.Stop();

                // The duration covers opening the list, loading it and running the commands, but
                // not saving the results.
                results.Duration = stopwatch.Elapsed;

                var commandsResults = results.ToXml();

                // The whole minutes elapsed and the seconds left over, so a run of 1 h 2 min 5 sec is
                // logged as "62 min. 5 sec.".
                logger.Info($"Done. Elapsed time: {(int)stopwatch.Elapsed.TotalMinutes} min. {stopwatch.Elapsed.Seconds} sec. Saving results...");

                // Results go under Output beside the entry assembly, not under the current
                // directory.
                var resultFile = Path.GetFullPath(Path.Combine(GetWorkingDirectory(), RaOutputDir, RaCommandsResultsFile));
                commandsResults.SanitizeAndSave(resultFile);
                logger.Debug($"Results saved to: \"{resultFile}\"");

                if (compressResults)
                {
                    CompressResults(logger);
                }

                return GenCode(0, isDevConsole);
            }
            catch (Exception exception)
            {
                logger.Fatal(exception, $"Agent Fatal Exception.");

                Console.WriteLine($"\n{exception.Message}\n");

                // A bare rethrow keeps the stack trace, and the unhandled-exception handler then
                // logs the exception and flushes the log.
                if (isThrowToReport)
                {
                    throw;
                }

                return GenCode(3, isDevConsole);
            }
            finally
            {
                // The reader is closed before the package, because its stream belongs to that
                // package.
                xmlReader?.Close();
                zipContainer?.Close();
            }
        }

        private static string GetAssemblyFileVersion(Assembly assembly)
        {
            var attrs = Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute), false);
            // "<N/A>" is returned when the assembly has no file version attribute.
            return !(attrs is AssemblyFileVersionAttribute attrFileVersion) ? "<N/A>" : attrFileVersion.Version;
        }

        /// <summary>
        /// In dev-console mode the window waits for Enter. The log is flushed on every exit path
        /// that returns a code.
        /// </summary>
        private static int GenCode(int returnCode, bool showClosePrompt)
        {
            if (showClosePrompt)
            {
                Console.WriteLine("Press <Enter> to close...");
                Console.ReadLine();
            }

            LogManager.Flush();

            return returnCode;
        }

        private static void ConfigureNLog()
        {
            var config = new LoggingConfiguration();

            // Create targets and add them to the configuration

            const string logFilePath = "${basedir}/" + RaOutputDir + "/" + RaLogFile;
            // ${basedir} puts the log into the same Output directory as the results. The exception
            // part of the layout is added only when an exception is logged.
            var fileTarget = new FileTarget()
            {
                Encoding = System.Text.Encoding.UTF8,
                FileName = logFilePath,
                Layout = @"${longdate}|${level:uppercase=true}|${logger}|${message}" +
                         "${onexception:|${exception:format=tostring}" +
                         "}"
            };

            var consoleTarget = new ConsoleTarget()
            {
                Encoding = System.Text.Encoding.UTF8,
                Layout = @"${message}"
            };

            config.AddTarget("fileDetailed", fileTarget);
            config.AddTarget("console", consoleTarget);

            // Create rules and add them to the configuration

            var fileDetailedRule = new LoggingRule("*", LogLevel.Debug, fileTarget);
            // Both rules send messages from all loggers at Debug and above, so the console and the
            // file get the same entries.
            var consoleRule = new LoggingRule("*", LogLevel.Debug, consoleTarget);

            config.LoggingRules.Add(fileDetailedRule);
            config.LoggingRules.Add(consoleRule);

            LogManager.Configuration = config;
        }

        private static string GetWorkingDirectory()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        /// <summary>
        /// Each file directly in Output is added one at a time. Output.zip lies beside Output
        /// rather than inside it, so it never packs itself.
        /// </summary>
        private static void CompressResults(Logger logger)
        {
            var workingDirectory = GetWorkingDirectory();
            var outDir = Path.Combine(workingDirectory, RaOutputDir);
            var outZip = Path.Combine(workingDirectory, RaCompressedOutputFile);

            foreach (var filePath in Directory.EnumerateFiles(outDir))
            {
                AddFileToZip(outZip, filePath);
            }

            logger.Debug($"Compressed results saved to: \"{outZip}\".");
        }

        /// <summary>
        /// Every embedded .dll resource is loaded and printed with its file version and build info.
        /// Unlike the resolver, a missing resource stream here throws.
        /// </summary>
        private static void ShowAssembliesInfo()
        {
            var dllResourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(rn => rn.EndsWith(".dll"));
            foreach (var assmResourceName in dllResourceNames)
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assmResourceName))
                {
                    if (stream == null) throw new Exception("Unable to load resource stream for \"" + assmResourceName + "\".");

                    var data = new byte[stream.Length];
                    // ReSharper disable once MustUseReturnValue
                    stream.Read(data, 0, data.Length);

                    var assembly = Assembly.Load(data);

                    Console.WriteLine($"{assembly.FullName}; FileVersion={GetAssemblyFileVersion(assembly)}; {GetBuildInfo(assembly)}");
                }
            }
        }

        /// <summary>
        /// An assembly without DebuggableAttribute is reported as a Release build with JIT
        /// optimization on. Its debug output stays null and prints as empty.
        /// </summary>
        private static string GetBuildInfo(Assembly assembly)
        {
            bool hasDebuggableAttribute = false, isJitOptimized = false;
            string buildType = null, outputType = null;
            var debuggableAttributes = assembly.GetCustomAttributes(typeof(DebuggableAttribute), false);
            if (debuggableAttributes.Length > 0)
            {
                if (debuggableAttributes[0] is DebuggableAttribute debuggableAttribute)
                {
                    hasDebuggableAttribute = true;
                    isJitOptimized = !debuggableAttribute.IsJITOptimizerDisabled;
                    buildType = debuggableAttribute.IsJITOptimizerDisabled ? "Debug" : "Release";
                    // The Default debugging flag means "Full". For example, a Release assembly
                    // carrying only IgnoreSymbolStoreSequencePoints shows "Pdb-only".
                    outputType = (debuggableAttribute.DebuggingFlags & DebuggableAttribute.DebuggingModes.Default) != 0 ? "Full" : "Pdb-only";
                }
            }
            else
            {
                isJitOptimized = true;
                buildType = "Release";
            }

            return $"Build type: {buildType}; Debug output: {outputType}; " +
                   $"Jit Optimized: {(isJitOptimized ? "Yes" : "No")}; " +
                   $"Debuggable Attribute: {(hasDebuggableAttribute ? "Yes" : "No")}";
        }

        /// <summary>
        /// The package is opened and closed on each call. Every part gets the text/xml content type
        /// by default, the log included.
        /// </summary>
        private static void AddFileToZip(string zipPath, string fileToAdd, CompressionOption compression = CompressionOption.Normal, string contentType = "text/xml")
        {
            using (Package zip = Package.Open(zipPath, FileMode.OpenOrCreate))
            {
                // Only the file name forms the part name, so "C:\app\Output\results.log" becomes
                // "/results.log".
                Uri partUriDocument = PackUriHelper.CreatePartUri(new Uri(Path.GetFileName(fileToAdd), UriKind.Relative));
                // An existing part with the same name is deleted, so a repeated run replaces the
                // entry instead of failing on a duplicate.
                if (zip.PartExists(partUriDocument))
                    zip.DeletePart(partUriDocument);

                PackagePart packagePartDocument = zip.CreatePart(partUriDocument, contentType, compression);
                if (packagePartDocument == null)
                    throw new Exception($"Unable to zip {partUriDocument}.");

                // FileShare.ReadWrite allows reading a file that is still open for writing, such
                // as the log NLog is holding.
                using (FileStream fileStream = new FileStream(fileToAdd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (Stream dest = packagePartDocument.GetStream())
                {
                    fileStream.CopyTo(dest);
                }
            }
        }

        /// <summary>
        /// The part is found by file name only. Null is returned when the package has no such part.
        /// </summary>
        private static Stream GetFileFromZip(Package zip, string file)
        {
            Uri partUriDocument = PackUriHelper.CreatePartUri(new Uri(Path.GetFileName(file), UriKind.Relative));
            return zip.PartExists(partUriDocument) ? zip.GetPart(partUriDocument).GetStream() : null;
        }
    }
}
