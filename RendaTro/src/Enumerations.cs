/*
 * Defines the enumerations the program shares for grouping, connection kinds, comparison status
 * and filters, migration actions and results, object types and context menus. No member has an
 * explicit value, so each is numbered from zero in declaration order. Inserting or reordering a
 * member changes the numeric value of every member after it, which matters wherever those numbers
 * are stored or compared.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace RendaTro
{
    public enum GroupType
    {
        NotApplicable,
        Cube,
        Dimension,
        Hierarchy,
        Parent,
    }

    public enum MigrateActionSetterType
    {
        None,
        MigrationPackage,
        InitialSettings,
        Migrate,
        ContextMenuMigrate,
    }

    public enum ConnectionFrameworkType
    {
        Any,
        None,
        TM1,
        ES,
        Snapshot,
        MigrationPackage,
    }

    public enum TM1ConnectionType
    {
        /// <summary>
        /// As the first member, None is value 0, the value an unassigned field of this type holds;
        /// the first member of every enum here plays the same role.
        /// </summary>
        None,

        CAMNamespaceIntegrated,
        CAMNamespacePredefined,
        CAMNamespaceUserPrompted,

        CAMPassportIntegrated,
        CAMPassportPredefined,
        CAMPassportUserPrompted,

        TM1Integrated,
        TM1Predefined,
        TM1UserPrompted,

        // Legacy
        [EnumMember(Value = "TM1Integrated"), Obsolete()]
        Integrated,
        /// <summary>
        /// These legacy members are marked obsolete so the compiler warns on use. Under data
        /// contract serialization each is written with its TM1-prefixed counterpart's name, so
        /// Predefined is written as TM1Predefined.
        /// </summary>
        [EnumMember(Value = "TM1Predefined"), Obsolete()]
        Predefined,
        [EnumMember(Value = "TM1UserPrompted"), Obsolete()]
        UserPrompted
    }

    public enum RelationshipType
    {
        None,
        Child,
        Dependent,
        Precedent,
        Parent,
    }

    public enum SelectionType
    {
        None,
        All,
        Highlighted,
        Checked,
        Custom,
        Selected,
    }

    public enum StatusFilterType
    {
        None,
        OnBothConnections,
        OnSourceConnection,
        OnDestinationConnection
    }

    public enum StatusType
    {
        None,
        OnBoth,
        Unmatched,
        Inconsistent,
        Ignore,
        Warning,
        Updated
    }

    public enum MigrateActionType
    {
        /// <summary>
        /// None alone lacks a Description. Only CopyValues and OverwriteValues have description
        /// text that differs from the member name, by an added space.
        /// </summary>
        None,
        [Description("Ignore")]
        Ignore,
        [Description("Copy")]
        Copy,
        [Description("Copy Values")]
        CopyValues,
        [Description("Delete")]
        Delete,
        [Description("Varies")]
        Varies,
        [Description("Overwrite")]
        Overwrite,
        [Description("Overwrite Values")]
        OverwriteValues
    }

    public enum MigrateResultType
    {
        None,
        Success,
        Error,
        Warning
    }

    public enum MigrationDiscoveryType
    {
        None,
        Warning,
        Error
    }

    public enum ObjectType
    {
        None,
        AllObjects,
        Applications,
        Application,
        Folder,
        Chores,
        Chore,
        Processes,
        Process,
        Cubes,
        Cube,
        Rule,
        Views,
        View,
        PrivateView,
        Dimensions,
        Dimension,
        Attributes,
        Attribute,
        Members,
        Subsets,
        Subset,
        PrivateSubset,
        ESSubset,
        ESProcess,
        ESView,
        ViewData,
        ViewDatas,
        Hierarchies,
        Hierarchy,
        PrivateViews
    }

    public enum ContextMenuType
    {
        None,
        All,
        Alternate1,
        Alternate2,
        Alternate3,
        Individual,
        Options,
        Checked
    }
}
