using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace BelriTia.RemoteAgent.Dependencies.Crawlers.SystemInfoLib
{
    public static class XElementExtensions
    {
        /// <summary>
        /// This extension method does not retrieve the name of the Element, it only
        /// returns the value of the Attribute.
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string TryAttribute(this XElement xElement, string name)
        {
            // Returns null for an empty name, a null element, or an element with neither
            // attributes nor child elements. An element with children but no attributes still goes
            // on to the lookup.
            if (string.IsNullOrEmpty(name) || xElement == null || (!xElement.HasElements && !xElement.HasAttributes))
            {
                /// There is no point to attempt to find an attribute if we don't have an element, 
                /// no element has no attributes to begin with.
                return null;
            }

            // The string converts to an XName, so "{ns}local" selects a namespaced attribute and a
            // plain name matches only an attribute with no namespace.
            return xElement.Attribute(name)?.Value;
        }

        /// <summary>
        /// This extension method will remove any namespaces that may exist in 
        /// the source element and its children.
        /// </summary>
        /// <param name="xElement"></param>
        /// <returns></returns>
        public static XElement RemoveNamespace(this XElement xElement)
        {
            // Builds a new copy and leaves the source unchanged. Only child elements are carried
            // over, so text mixed among them, comments and processing instructions are dropped,
            // while a leaf keeps its Value as text. Attribute names are kept as they are,
            // including any namespace; only xmlns declarations are removed.
            XName name = xElement.Name.LocalName; // Strip the element's namespace.
            object content = xElement.HasElements ? xElement.Elements().Select(RemoveNamespace) : (object)xElement.Value;
            XElement returnElement = new XElement(name, content);
               returnElement.ReplaceAttributes(xElement.Attributes().Where(attr => !attr.IsNamespaceDeclaration));

            return returnElement;
        }

        /// <summary>
        /// Matches the local name only, case-sensitive, among direct children. The Descendants
        /// variant below searches the whole subtree in document order.
        /// </summary>
        public static IEnumerable<XElement> ElementsAnyNs(this XElement source, string localName)
        {
            return source.Elements().Where(e => e.Name.LocalName == localName);
        }
        public static IEnumerable<XElement> DescendantsAnyNs(this XElement source, string localName)
        {
            return source.Descendants().Where(e => e.Name.LocalName == localName);
        }

        /// <summary>
        /// Sanitize edits source in place before writing, so the caller's tree is changed even if
        /// Save then fails. An empty path also throws ArgumentNullException.
        /// </summary>
        public static void SanitizeAndSave(this XElement source, string path)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            Sanitize(source);
            source.Save(path); // The operation will fail if the previous Sanitize is not successful.
        }
        /// <summary>
        /// This extension method works on the XElement and all its child and leaf nodes
        /// to sanatize the document from illegal characters. Call this method prior to calling
        /// any save operations, or call it as part of your save operations, especially data
        /// whose origins reside outside of your control AKA `read from non-reliable sources`.
        /// </summary>
        /// <param name="source"></param>
        public static void Sanitize(this XElement source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Only attribute values and leaf values are rewritten, never elements, so the lazy
            // DescendantsAndSelf walk is not disturbed. Setting Value on a parent would replace
            // its child elements, hence the leaf-only rule.
            foreach (XElement element in source.DescendantsAndSelf())
            {
                // Check each Attribute in an element and remove illegal XML characters from it.
                foreach (XAttribute attribute in element.Attributes())
                {
                    var hasIllegal = false;
                    StringBuilder str = new StringBuilder(attribute.Value);

                    for (int i = 0; i < str.Length; i++)
                    {
                        // A valid surrogate pair is one character above U+FFFF, which XML allows.
                        if (i + 1 < str.Length && char.IsSurrogatePair(str[i], str[i + 1]))
                        {
                            i++;
                        }
                        else if (!IsLegalXmlChar(str[i]))
                        {
                            str.Remove(i, 1);
                            i--;
                            hasIllegal = true;
                        }
                    }

                    // Replace the attribute value with the sanatized value.
                    if (hasIllegal)
                        attribute.Value = str.ToString();
                }

                // Check and remove a character inside a TextBlock/LeafNode
                // If an element hash sibling elements (sub-elements), the `Value` 
                // property would have the tendency to join all sub element strings.
                if (!element.HasElements && !string.IsNullOrEmpty(element.Value))
                {
                    var hasIllegalChars = false;
                    StringBuilder str = new StringBuilder(element.Value);

                    for (int i = 0; i < str.Length; i++)
                    {
                        if (i + 1 < str.Length && char.IsSurrogatePair(str[i], str[i + 1]))
                        {
                            i++;
                        }
                        else if (!IsLegalXmlChar(str[i]))
                        {
                            // Same step back as for attributes.
                            str.Remove(i, 1);
                            i--;
                            hasIllegalChars = true;
                        }
                    }

                    // Replace the element value with the sanatized value.
                    if (hasIllegalChars)
                        element.Value = str.ToString();
                }
            }
        }

        /// <summary>
        /// Receives single UTF-16 chars; the callers pass over valid surrogate pairs, so a
        /// surrogate code unit 0xD800–0xDFFF that reaches here is a lone one, outside every range,
        /// and is removed. Other removed values: 0x0–0x8, 0xB, 0xC, 0xE–0x1F, 0xFFFE, 0xFFFF.
        /// </summary>
        private static bool IsLegalXmlChar(int character)
        {
            return
            (
                 character == 0x9 /* == '\t' == 9   */          ||
                 character == 0xA /* == '\n' == 10  */          ||
                 character == 0xD /* == '\r' == 13  */          ||
                (character >= 0x20 /* == ' '  == 32  */   && 
                 character <= 0xD7FF)         ||
                (character >= 0xE000    &&
                 character <= 0xFFFD)         ||
                (character >= 0x10000     && 
                 character <= 0x10FFFF)
            );

            /*
            #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]
            */
        }
    }
}
