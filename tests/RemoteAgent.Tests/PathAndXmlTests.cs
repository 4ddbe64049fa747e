/*
 * Unit tests for two extension methods: Sanitize on an XElement tree, and GetUniquePaths on a set
 * of paths.
 */
using System.IO;
using System.Xml.Linq;
using BelriTia.RemoteAgent.Dependencies.Crawlers.Fix;
using BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib;
using Xunit;

namespace RemoteAgent.Tests
{
    public class PathAndXmlTests
    {
        [Fact]
        public void SanitizeKeepsSurrogatePairsAndDropsLoneSurrogates()
        {
            var element = new XElement("Results", new XElement("File", new XAttribute("Path", "a\U0001F600b\uD800c\uDC00"), "x\U0001F600\u0001"));

            element.Sanitize();

            Assert.Equal("a\U0001F600bc", element.Element("File").Attribute("Path").Value);
            Assert.Equal("x\U0001F600", element.Element("File").Value);
        }

        [Fact]
        public void UniquePathsDropOnlyPathsUnderAnother()
        {
            var a = Path.Combine(Path.GetTempPath(), "a");
            var ab = Path.Combine(Path.GetTempPath(), "ab", "c");

            // "ab/c" stays even though "a" is a string prefix of "ab". Only the path inside a is
            // dropped, and the input order is kept.
            var uniquePaths = new[] { a, ab, Path.Combine(a, "b") }.GetUniquePaths();

            Assert.Equal(new[] { a, ab }, uniquePaths);
        }
    }
}
