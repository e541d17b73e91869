/*
 * XML serialization that ignores namespaces. When reading, NamespaceIgnorantXmlTextReader reports
 * no namespace for any node, so XML whose elements carry a namespace still binds to types that
 * declare none. Serializers built with a root override are cached per type and root name and
 * reused across threads. When writing, output has no XML declaration and no xmlns attributes and
 * is returned in a MemoryStream moved back to the start.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RenneNia
{
    public class NamespaceIgnorantXmlTextReader : XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(System.IO.TextReader reader) : base(reader)
        {
            // With no resolver, external DTDs and entities are not fetched while reading.
            XmlResolver = null;
        }

        /// <summary>
        /// Every element and attribute reports an empty namespace, so XmlSerializer matches nodes
        /// by local name alone.
        /// </summary>
        public override string NamespaceURI
        {
            get { return ""; }
        }
    }

    public class XTWFND : XmlTextWriter
    {
        public XTWFND(TextWriter w) : base(w)
        {
            // Indents output, and the empty WriteStartDocument below stops the XML declaration
            // from being written.
            Formatting = System.Xml.Formatting.Indented;
        }

        public override void WriteStartDocument()
        {
        }
    }

    public static class NamespacelessXmlSerializer
    {
        //Cache the empty namespaces. 
        private static readonly XmlSerializerNamespaces _customNamespace;
        private static readonly XmlWriterSettings _xmlSettings;
        /// <summary>
        /// The framework does not reuse serializers built with an XmlRootAttribute, so one is kept
        /// here per type and root name.
        /// </summary>
        private static readonly ConcurrentDictionary<System.Tuple<System.Type, string>, XmlSerializer> _serializers =
            new ConcurrentDictionary<System.Tuple<System.Type, string>, XmlSerializer>();

        private static XmlSerializer GetSerializer(System.Type type, string root, XmlRootAttribute xRoot)
        {
            // A null root is stored under "", sharing the entry made for an empty root; the
            // factory runs only when the key is new.
            return _serializers.GetOrAdd(System.Tuple.Create(type, root ?? ""), k => new XmlSerializer(type, xRoot));
        }

        static NamespacelessXmlSerializer()
        {
            _customNamespace = new XmlSerializerNamespaces();
            _xmlSettings = new XmlWriterSettings { OmitXmlDeclaration = true };
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd namespace declarations.
            _customNamespace.Add(string.Empty, string.Empty);
        }

        //deserialize the XML to the type provided while ignoring the namespace. 
        public static T Deserialize<T>(Stream stream)
        {
            return (T)Deserialize(stream, typeof(T));
        }

        public static object Deserialize(Stream stream, System.Type type)
        {
            return Deserialize(stream, type, "");
        }

        public static object Deserialize(Stream stream, System.Type type, string root)
        {
            XmlRootAttribute xRoot = null;
            
            if (!string.IsNullOrEmpty(root))
                xRoot = new XmlRootAttribute(root);

            var serializer = GetSerializer(type, root, xRoot);

            // The stream is read through the namespace-ignoring reader; an empty root uses the
            // type's own root name.
            return serializer.Deserialize(new NamespaceIgnorantXmlTextReader(new StreamReader(stream)));
        }

        public static object Deserialize(XmlReader xmlReader, System.Type type, string root)
        {
            XmlRootAttribute xRoot = null;

            if (!string.IsNullOrEmpty(root))
                xRoot = new XmlRootAttribute(root);

            var serializer = GetSerializer(type, root, xRoot);

            return serializer.Deserialize(xmlReader);
        }

        public static object Deserialize(XmlDictionaryReader xmlReader, System.Type type)
        {
            // This overload creates a new serializer on every call and reads namespaces as they
            // appear.
            var serializer = new XmlSerializer(type);

            return serializer.Deserialize(xmlReader);
        }

        //Serialize the type provided to XML while ignoring the namespace.
        public static Stream Serialize<T>(T objectToSerialize)
        {
            return Serialize(objectToSerialize, typeof(T));
        }

        public static Stream Serialize(object objectToSerialize, System.Type type)
        {
            var returnStream = new MemoryStream();
            var writer = XmlWriter.Create(returnStream, _xmlSettings);
            var serializer = new XmlSerializer(type);
            serializer.Serialize(writer, objectToSerialize, _customNamespace);
            // The stream is rewound so callers can read it from the start; the caller owns and
            // must dispose it.
            returnStream.Position = 0;
            return returnStream;
        }
    }
}
