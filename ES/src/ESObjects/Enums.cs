namespace ESObjects
{
    /// <summary>
    /// Kinds of application entry. The first member, unknown, is the value 0 that an entry of an
    /// unlisted type keeps.
    /// </summary>
    public enum ESApplicationType
    {
        unknown,
        Blob,
        BlobExternal,
        Blobs,
        Chore,
        Cube,
        Dimension,
        Document,
        Folder,
        FolderExternal,
        FolderReference,
        Link,
        Process,
        Subset,
        URL,
        URLExternal,
        View,
        TM1BinaryDocument,
        TM1Chore,
        TM1Cube,
        TM1Dimension,
        TM1External,
        TM1ExternalObject,
        TM1Folder,
        TM1FolderLink,
        TM1FolderReference,
        TM1Process,
        TM1Subset,
        TM1URL,
        TM1View
    }

    /// <summary>
    /// What a list item stands for; NotSet is the default.
    /// </summary>
    public enum ESObjectType
    {
        NotSet,
        TM1,
        Process,
        ErroredProcess,
        Subset,
        PublishedSubset,
        PublishedView_Active,
        PublishedView_Inactive,
        PublishedView_Option,
        PublishedView_Unpublished,
        PublishedView_WithError,
        Error,
        PrivateSubset
    }

    /// <summary>
    /// The shape of a list: a flat namespace, a tree, or the views or dimensions of a cube.
    /// </summary>
    public enum ESListType
    {
        NameSpace,
        Tree,
        CubeView,
        ViewDims,
        TM1_SERVER_PROCESS
    }

    /// <summary>
    /// Element types; Unknown is the default.
    /// </summary>
    public enum ESMemberType
    {
        Unknown,
        None,
        Simple,
        Numeric,
        String,
        Consolidated
    }

    /// <summary>
    /// Attribute value types; String is the default.
    /// </summary>
    public enum ESAttributeType
    {
        String,
        Numeric,
        Alias,
        Int
    }

    /// <summary>
    /// The type a cell value has at its source.
    /// </summary>
    public enum ESDataType
    {
        String,
        Number
    }

    /// <summary>
    /// Subset sort order; None, the default, keeps the server's order.
    /// </summary>
    public enum ESSubsetSortDirection
    {
        None,
        ASC,
        DESC
    }

    /// <summary>
    /// Process parameter types.
    /// </summary>
    public enum ESProcessParameterType
    {
        ESPPT_ANY,
        ESPPT_NUMERIC,
        ESProcessParameterString
    }

    /// <summary>
    /// Chore step parameter types; numeric values are sent as reals.
    /// </summary>
    public enum ChoreParamType
    {
        String,
        Numeric
    }

    /// <summary>
    /// How a cell value is shown.
    /// </summary>
    public enum FormattedType
    {
        String,
        Numeric
    }

    /// <summary>
    /// How the members of a dimension definition are chosen: a list of members, an MDX
    /// expression or a named subset.
    /// </summary>
    public enum MemberSelectionMethod
    {
        MEMBERS,
        MDX,
        SUBSET
    }

    /// <summary>
    /// Text formats for writing out an object.
    /// </summary>
    public enum OutputFormat
    {
        Json,
        Xml
    }

    /// <summary>
    /// Process variable types.
    /// </summary>
    public enum ESProcessVarType
    {
        ESProcessVarTypeString
    }

    /// <summary>
    /// Process variable column types.
    /// </summary>
    public enum ESProcessColType
    {
        ESProcessColTypeDefault
    }

    /// <summary>
    /// Process data source types.
    /// </summary>
    public enum ESProcessDatasourceType
    {
        ESProcessDatasourceCubeView,
        ODBC
    }
}
