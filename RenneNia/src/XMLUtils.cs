using System;
using System.Linq;
using System.Xml;

namespace RenneNia
{
    /// <summary>
    /// Helpers for reading XML documents.
    /// </summary>
    public static class XMLUtils
    {
        /// <summary>
        /// Drops the characters that XML 1.0 does not allow, so the string can be loaded.
        /// </summary>
        public static string GetLegalXMLString(string xml)
        {
            if (String.IsNullOrEmpty(xml))
                return xml;

            return new string(xml.Where(c => XmlConvert.IsXmlChar(c) || Char.IsSurrogate(c)).ToArray());
        }

        /// <summary>
        /// Returns the node's attribute of that name, or null when it has none.
        /// </summary>
        public static XmlAttribute XmlGetAttribute(XmlNode node, string attributeName)
        {
            if (node == null || node.Attributes == null)
                return null;

            return node.Attributes[attributeName];
        }
    }
}
