/*
 * Holds connections that read comparison definitions from a file on disk, plus serializable
 * containers for dimension attribute, attribute value and member definitions and for export option
 * flags. A SnapshotConnection or MigrationPackageConnection is given a file path, and EnsureLoaded
 * then picks a reader by the connection's exact runtime type. A snapshot is read as JSON through
 * DataContractJsonSerializer, and a migration package as XML through DataContractSerializer. Both
 * readers append the file's CompareDefns to the connection's list and mark it loaded, so later
 * calls do nothing. The containers rely on DataMember attributes: only marked members are written,
 * in the Order given, and most false or null values are left out.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.Security.Permissions;
using ESObjects;
using RenneNia;
using Telerik.Windows.Controls;
using Newtonsoft.Json;
using Application = System.Windows.Application;

namespace RendaTro {
    [DataContract(Namespace = "")]
    public class MigrationPackageConnection : SnapshotConnection {
        /// <summary>
        /// A plain `new MigrationPackageConnection()` binds to this parameterless constructor
        /// rather than to the optional-parameter overload, so it reaches the base parameterless
        /// constructor and the isSourceConnection default of true is not applied.
        /// </summary>
        public MigrationPackageConnection() {
        }
        /// <summary>
        /// Defaults to a source connection, whereas SnapshotConnection's optional parameter
        /// defaults to false.
        /// </summary>
        public MigrationPackageConnection(bool isSourceConnection = true) : base(isSourceConnection) {
        }
        /// <summary>
        /// EnsureLoaded chooses the XML reader from the runtime type itself, not from this value.
        /// </summary>
        public override ConnectionFrameworkType ConnectionFramework {
            get {
                return ConnectionFrameworkType.MigrationPackage;
            }
        }
    }

    /// <summary>
    /// The definitions come from a file on disk rather than a live server, and the file is read
    /// only when EnsureLoaded runs.
    /// </summary>
    [DataContract(Namespace = "")]
    public class SnapshotConnection : Connection {
        public SnapshotConnection() {
        }
        public SnapshotConnection(bool isSourceConnection = false) : base(isSourceConnection) {
        }

        /// <summary>
        /// Not marked DataMember, so data-contract serialization of the connection does not carry
        /// it; a null or empty path makes EnsureLoaded do nothing.
        /// </summary>
        public string SnapshotPath { get; set; }
        /// <summary>
        /// Loading appends to this list rather than replacing it, so anything already in it is
        /// kept.
        /// </summary>
        public List<CompareDefn> CompareDefns = new List<CompareDefn>();
        /// <summary>
        /// Set only after a successful read; a failed read leaves it false, so the next
        /// EnsureLoaded call tries again.
        /// </summary>
        private bool _isLoaded = false;
        public void EnsureLoaded() {
            if (!_isLoaded && !string.IsNullOrEmpty(SnapshotPath)) {
                // Compares exact runtime types, so a further subclass of either connection matches
                // neither branch and loads nothing.
                if (GetType() == typeof(MigrationPackageConnection)) {
                    // Load from a Migration package, which is XML.
                    LoadMigrationPackage();
                }
                else if (GetType() == typeof(SnapshotConnection)) {
                    // Load from a Snapshot, which is JSON.
                    LoadSnapshot();
                }
            }
        }
        void LoadSnapshot() {
            Snapshot snapshot = null;
            // Opens the file read-only, and a missing or unreadable file throws from File.Open
            // before any deserializing. The using block closes the stream on every exit, including
            // the throw below.
            using (FileStream zipStream = File.Open(SnapshotPath, FileMode.Open, FileAccess.Read)) {
                var deserializer = new DataContractJsonSerializer(typeof(Snapshot));
                // Reads the whole stream as one JSON Snapshot object; malformed content throws
                // from ReadObject and propagates to the EnsureLoaded caller.
                snapshot = (Snapshot)deserializer.ReadObject(zipStream);
                // A snapshot with no CompareDefns list counts as a failure, but an empty list
                // succeeds and marks the connection loaded with nothing added.
                if (snapshot != null && snapshot.CompareDefns != null) {
                    CompareDefns.AddRange(snapshot.CompareDefns);
                    _isLoaded = true;
                }
                else {
                    throw new Exception("Unable to load snapshot from \"" + SnapshotPath + "\"");
                }
            }
        }
        void LoadMigrationPackage() {
            MigrationPackage package = null;
            using (FileStream zipStream = File.Open(SnapshotPath, FileMode.Open, FileAccess.Read)) {
                // XML counterpart of LoadSnapshot, with the same null checks, the same append and
                // the same failure message shape.
                var dataContractSerializer = new DataContractSerializer(typeof(MigrationPackage));
                package = (MigrationPackage)dataContractSerializer.ReadObject(zipStream);
                if (package != null && package.CompareDefns != null) {
                    CompareDefns.AddRange(package.CompareDefns);
                    _isLoaded = true;
                }
                else {
                    throw new Exception("Unable to load migration package from \"" + SnapshotPath + "\"");
                }
            }
        }

        public override ConnectionFrameworkType ConnectionFramework {
            get {
                return ConnectionFrameworkType.Snapshot;
            }
        }
    }

    /// <summary>
    /// Groups the attribute definitions of one dimension hierarchy; the parameterless constructor
    /// sets both names to empty strings, and the list starts empty.
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1AttributeDefns : ESBase {
        public CompareTM1AttributeDefns() : this("", "") {
        }
        public CompareTM1AttributeDefns(string dimName, string hierarchyName) {
            DimName = dimName;
            HierarchyName = hierarchyName;
            AttributeDefinitions = new List<CompareTM1AttributeDefn>();
        }
        
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string DimName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string HierarchyName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public List<CompareTM1AttributeDefn> AttributeDefinitions { get; set; }

        /// <summary>
        /// XORs the type name's hash with both names. The suffixes keep equal names from
        /// cancelling: if DimName and HierarchyName were both "Sales", XORing two hashes of "Sales"
        /// would give zero, but "Salesdim" and "Saleshier" differ. A null name adds nothing, and
        /// AttributeDefinitions does not affect the hash.
        /// </summary>
        public override int GetHashCode() {
            int hashCode = GetType().Name.GetHashCode();
            if (DimName != null) hashCode ^= (DimName + "dim").GetHashCode();
            if (HierarchyName != null) hashCode ^= (HierarchyName + "hier").GetHashCode();
            return hashCode;
        }

    }
    [DataContract(Namespace = "")]
    public class CompareTM1AttributeValueDefns : ESBase {
        public CompareTM1AttributeValueDefns() : this(null) {
        }
        /// <summary>
        /// Stores the owning object in RefParent, which MemberID below reads back.
        /// </summary>
        public CompareTM1AttributeValueDefns(ESBase refParent) {
            AttributeValueDefinitions = new List<CompareTM1AttributeValueDefn>();
            base.RefParent = refParent;
        }
        /// <summary>
        /// Yields an ID only when the parent passed to the constructor is a CompareTM1MemberDefn.
        /// It is not a DataMember, so it is worked out from the parent each time rather than
        /// stored.
        /// </summary>
        public string MemberID { get { return (RefParent as CompareTM1MemberDefn).ID; } }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string DimName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public List<CompareTM1AttributeValueDefn> AttributeValueDefinitions { get; set; }
    }
    [DataContract(Namespace = "")]
    public class CompareTM1AttributeValueDefn : ESBase {
        public CompareTM1AttributeValueDefn() : this(null, "", null) {
        }
        public CompareTM1AttributeValueDefn(ESAttributeType? attributeType, string attributeName, object attributeValue) {
            Name = attributeName;
            Value = attributeValue;
        }
        /// <summary>
        /// MemberID, DimName and HierarchyName have no Order, so the data-contract serializer
        /// writes them first, alphabetically, before Name (Order 1) and Value (Order 2).
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string MemberID { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string DimName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public string HierarchyName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string Name { get; set; }
        /// <summary>
        /// Typed as object, so the serializer records the runtime type of whatever is stored, and
        /// that type must be one the serializer can handle.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public object Value { get; set; }
    }

    /// <summary>
    /// Base class for export settings, holding which object kinds an export covers.
    /// </summary>
    [DataContract(Namespace = "")]
    public abstract class ExportJob {
        /// <summary>
        /// Nullable and not DataMembers, so they are never serialized, and null stays distinct from
        /// an explicit false.
        /// </summary>
        protected bool? _suppressLargeViewMessages;
        protected bool? _processLargeView;
        /// <summary>
        /// EmitDefaultValue is true only here, so this flag is written even when false, while every
        /// other flag is omitted when false. On reading, an absent flag keeps the default false
        /// because none is required.
        /// </summary>
        [DataMember(IsRequired = false, EmitDefaultValue = true)]
        public bool IncludeApplicationContent { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeControlObjects { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludePrivateObjects { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeAttributeValues { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeApplications { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeCubes { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeViews { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeViewData { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeRules { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeDimensions { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeMembers { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeAttributes { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeSubsets { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeProcesses { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false)]
        public bool IncludeChores { get; set; }
    }

    /// <summary>
    /// Holds the members of one dimension hierarchy, plus lookup tables that stay out of serialized
    /// output.
    /// </summary>
    [DataContract(Namespace = "")]
    public class CompareTM1MemberDefns : ESBase {
        public CompareTM1MemberDefns() : this("", "") {
        }
        /// <summary>
        /// A non-generic table that is not a DataMember, so it exists only in memory and is never
        /// written out.
        /// </summary>
        public Hashtable AttributeValueDefnsQueue = new Hashtable();
        /// <summary>
        /// Starts with an empty Members list; MemberLookup and AttrDefns are left unset.
        /// </summary>
        public CompareTM1MemberDefns(string dimensionName, string hierarchyName, bool publishToTM1 = true) {
            DimName = dimensionName;
            HierarchyName = hierarchyName;
            Members = new List<ESMember>();
        }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 1)]
        public string DimName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 2)]
        public string HierarchyName { get; set; }
        [DataMember(IsRequired = false, EmitDefaultValue = false, Order = 3)]
        public List<ESMember> Members { get; set; }
        /// <summary>
        /// Excluded from both XmlSerializer and data-contract output, so a deserialized instance
        /// has it null.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public Hashtable MemberLookup { get; set; }
        /// <summary>
        /// Not a DataMember, so attribute definitions are not carried when this object is
        /// serialized.
        /// </summary>
        public CompareTM1AttributeDefns AttrDefns { get; set; }
    }
}
