using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Newtonsoft.Json;
using RenneNia;

namespace ESObjects
{
    /// <summary>
    /// Root of the object model. Every class is [Serializable] for binary cloning and a data
    /// contract for the XML and JSON files; derived classes add their own data members.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESBase
    {
        /// <summary>
        /// The object this one belongs to, such as the view of a row. It is not written by any
        /// serializer, so a loaded object has no parent until one is set.
        /// </summary>
        [XmlIgnore]
        [ScriptIgnore]
        [JsonIgnore]
        [IgnoreDataMember]
        public ESBase RefParent { get; set; }
    }

    /// <summary>
    /// An error thrown as an object rather than an exception; callers catch it wrapped in a
    /// RuntimeWrappedException.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class ESError
    {
        [DataMember(EmitDefaultValue = false)]
        public string Message { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Details { get; set; }
    }

    /// <summary>
    /// Errors gathered by a call that goes on after a failure.
    /// </summary>
    [Serializable]
    public class ErrorList
    {
        public List<Error> List { get; set; } = new List<Error>();
    }

    /// <summary>
    /// The answer to a request; Results holds the object returned, such as an ESView.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    [KnownType(typeof(ESView))]
    public class ESResponse
    {
        [DataMember(EmitDefaultValue = false)]
        public object Results { get; set; }
    }

    /// <summary>
    /// Filters for the lists of server objects. NameFilters, when given, keeps only the named
    /// objects.
    /// </summary>
    [Serializable]
    public class QueryFilters
    {
        public bool PublishedOnly { get; set; }
        public bool IncludeControlObjects { get; set; }
        public bool IncludeViews { get; set; }
        public bool IncludeDimensions { get; set; }
        public List<string> NameFilters { get; set; }
    }

    /// <summary>
    /// Filters for reading a process definition.
    /// </summary>
    [Serializable]
    public class ProcessDefnQueryFilters
    {
        public bool IncludeParameters { get; set; }
        public bool IncludeProlog { get; set; }
        public bool IncludeMetadata { get; set; }
        public bool IncludeData { get; set; }
        public bool IncludeEpilog { get; set; }
        public bool IncludeDatasource { get; set; }
        public bool IncludeVariables { get; set; }
    }

    /// <summary>
    /// Settings of one engine instance: the server connection, where the language files are,
    /// and where and whether to log.
    /// </summary>
    public class ESConfig
    {
        public TM1Connection TM1Connection { get; set; } = new TM1Connection();
        public string LanguagePath { get; set; }
        public bool EnableLogging { get; set; }
        public string LogFormat { get; set; }
        public string ConfigVersion { get; set; }
        public string Proxy { get; set; }
        /// <summary>
        /// File for Trace and Debug entries; none are written while it is empty.
        /// </summary>
        public string TraceFile { get; set; }
        /// <summary>
        /// File for entries from Log to Info; none are written while it is empty or
        /// EnableLogging is false.
        /// </summary>
        public string LogFile { get; set; }
    }

    /// <summary>
    /// What the server reports about itself.
    /// </summary>
    [Serializable]
    public class TM1ServerInformation
    {
        public string ClientCAMURI { get; set; }
        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
    }

    /// <summary>
    /// A name and value pair that the serializers can write, unlike Tuple.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "")]
    public class SerializableTuple
    {
        public SerializableTuple()
        {
        }

        public SerializableTuple(string item1, string item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        [DataMember(EmitDefaultValue = false)]
        public string Item1 { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public string Item2 { get; set; }
    }
}
