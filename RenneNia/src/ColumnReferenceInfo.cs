/*
 * Describes one column reference by an original reference string, a fixed path, a data type and
 * two flags; as a struct it is copied on every assignment, so changing a copy leaves the original
 * untouched.
 */
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.XPath;
namespace RenneNia
{
    public struct ColumnReferenceInfo
    {

        public bool GetFromOriginalSource { get; set; }
        public string OriginalReferenceString { get; set; }
        public string FixedPath { get; set; }
        public string DataType { get; set; }
        public bool ResolveFromRow { get; set; }
    }
}
