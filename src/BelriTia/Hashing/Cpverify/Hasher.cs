using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using NLog;

namespace BelriTia.RemoteAgent.Dependencies.BelriTia.Hashing.Cpverify
{
    /// <summary>
    /// Hash implementation wrapper class for BelriTia checksum verifier (cpverify.exe). 
    /// Requires cpverify.exe version not lower than 1.0.55!
    /// </summary>
    public class Hasher
    {
        // ReSharper disable MemberCanBePrivate.Global
        public const string ExecutableSha256 = "953F002627D706041125D958BAECC6F69BB7E481142EE6ED6F6E96D8C5432F5B";  // cpverify v1.0.56 (2017/10/13)
        public const string ExecutableName = "cpverify.exe";
        // ReSharper restore MemberCanBePrivate.Global

        /// <summary>
        /// Constructor which validates that executable file "cpverify.exe" exists and has a specified SHA-256 hash.
        /// </summary>
        /// <exception cref="Exception">Throws exceptions.</exception>
        public Hasher()
        {
            // The executable is checked against a fixed SHA-256 before any use; a missing file or
            // any mismatch makes construction throw.
            using (var sha256 = SHA256.Create())
            {
                // BitConverter gives "AB-CD-..."; removing hyphens yields the 64-character hex
                // form, compared ignoring case.
                var actualSha256 = BitConverter.ToString(sha256.ComputeHash(File.ReadAllBytes(ExecutableName))).Replace("-", "");
                if (!string.Equals(ExecutableSha256, actualSha256, StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception($"Executable file \"{ExecutableName}\" hash isn't valid.");
                }
            }
        }

        /// <summary>
        /// Gets a string representation of the file hash value computed using the specified hashAlgorithm.
        /// </summary>
        /// <param name="filePath">Full path to specified file.</param>
        /// <param name="hashAlgorithm">Specific hash algorithm.</param>
        /// <returns>String representation of the specified hash value.</returns>
        /// <exception cref="Exception">Throws exceptions.</exception>
        public string GetHashString(string filePath, HashAlgorithm hashAlgorithm)
        {
            // Double quotes are removed so the path cannot end the quoted argument early and
            // inject further switches.
            var safeFilePath = filePath?.Replace("\"", string.Empty);
            var retVal = RunCpverify(ExecutableName, $"-mk \"{safeFilePath}\" -alg {hashAlgorithm}", out var exitCode, out var errorOutput);
            // A nonzero exit code turns the tool's error output into the exception message.
            if (exitCode != 0)
            {
                throw new Exception(errorOutput);
            }
            return retVal;
        }

        private static string RunCpverify(string cpverifyPath, string args, out int exitCode, out string errorOutput)
        {
            using (var process = new Process() { StartInfo = { FileName = cpverifyPath, Arguments = args, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Directory.GetCurrentDirectory() } })
            {
                process.Start();

                // Only trailing newline characters are trimmed, so the returned hash has no line
                // ending.
                var trimChars = Environment.NewLine.ToCharArray();
                // Both streams are read to the end before waiting for exit; waiting first could block
                // if the tool fills a pipe buffer.
                var output = process.StandardOutput.ReadToEnd()?.TrimEnd(trimChars);
                errorOutput = process.StandardError.ReadToEnd()?.TrimEnd(trimChars);

                process.WaitForExit();

                exitCode = process.ExitCode;

                return output;
            }
        }
    }
}
