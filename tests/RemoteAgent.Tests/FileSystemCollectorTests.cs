/*
 * Checks FileSystemCollector against a five-file tree under a temporary root, where each file
 * holds its own relative path as text. One theory feeds include and exclude rules written as short
 * strings, then compares the hashed paths, made relative and sorted, with the expected list.
 * Another theory checks each hasher's digest of "abc".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix.Hashing;
using Xunit;

namespace RemoteAgent.Tests
{
    public class FileSystemCollectorTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test builds and deletes its own tree.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "RemoteAgentTests", Guid.NewGuid().ToString("N"));

        public FileSystemCollectorTests()
        {
            foreach (var file in new[] { "a.txt", "b.log", "sub/c.txt", "sub/deep/d.txt", "other/sx/e.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(_root, file)));
                File.WriteAllText(Path.Combine(_root, file), file);
            }
        }

        public void Dispose()
        {
            Directory.Delete(_root, recursive: true);
        }

        /// <summary>
        /// A rule is written "folder|folder mask|file mask|recursive", its folder relative to the
        /// tree, "." for the tree itself; an empty folder stays empty.
        /// </summary>
        private FileSystemFixationSource Source(string rule)
        {
            var parts = rule.Split('|');
            var folder = parts[0] == "" ? "" : parts[0] == "." ? _root : Path.Combine(_root, parts[0]);
            return new FileSystemFixationSource(folder, parts[1], parts[2], parts[3] == "r");
        }

        [Theory]
        [InlineData("|||r;.|||r", "sub|||", "a.txt b.log other/sx/e.txt sub/deep/d.txt")]
        [InlineData(".|||", ".||a*.txt|", "b.log")]
        [InlineData(".||*.log|", ".||*.LOG|", "")]
        [InlineData(".|s*||r", "", "other/sx/e.txt sub/c.txt")]
        public void IncludesAndExcludesSelectFiles(string includes, string excludes, string expectedFiles)
        {
            // Rules are split on ';' with empty entries dropped, so "" means no rules. Traced
            // expectations: a non-recursive exclude of sub drops sub/c.txt but keeps
            // sub/deep/d.txt; the masks *.log and *.LOG cancel out; and folder mask s* keeps the
            // files of sub and other/sx but not those of sub/deep.
            List<FileSystemFixationSource> Sources(string rules) => rules.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Source).ToList();

            var fileHashes = new FileSystemCollector(HasherFactory.Create("Md5")).GetFileHashes(Sources(includes), Sources(excludes), CancellationToken.None);

            var files = fileHashes.Keys.Select(path => path.Substring(_root.Length + 1)).OrderBy(path => path, StringComparer.Ordinal);
            Assert.Equal(expectedFiles, string.Join(" ", files));
        }

        [Theory]
        [InlineData("Md5", "900150983CD24FB0D6963F7D28E17F72")]
        [InlineData("Sha1", "A9993E364706816ABA3E25717850C26C9CD0D89D")]
        [InlineData("Sha256", "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD")]
        public void HasherGivesUpperCaseHexDigest(string hashType, string digest)
        {
            var path = Path.Combine(_root, "abc.txt");
            // File.WriteAllText writes UTF-8 without a byte order mark, so the file holds exactly
            // the three bytes the expected digests are for.
            File.WriteAllText(path, "abc");

            Assert.Equal(digest, HasherFactory.Create(hashType).GetHashString(path));
        }
    }
}
