using System.Linq;
using ESObjects;
using RenneNia;
using RendaTro.Properties;

namespace RendaTro
{
    /// <summary>
    /// The outcome of comparing an item; None means not compared.
    /// </summary>
    public enum CompareResultType
    {
        None,
        Identical,
        Different,
        Inconsistent,
        Warning,
        Error
    }

    /// <summary>
    /// The compare result as the result filters read it.
    /// </summary>
    public enum CompareResultsFilterType
    {
        None,
        NotCompared,
        Identical,
        Different
    }

    /// <summary>
    /// The side of a view data compare whose view definition is read.
    /// </summary>
    public enum CompareTableType
    {
        SourceTable,
        DestinationTable
    }

    /// <summary>
    /// An item's status on one connection, under the name the compare code uses.
    /// </summary>
    public static class ComparisonConnectionStatus
    {
        /// <summary>
        /// Not on that connection.
        /// </summary>
        public const StatusType None = StatusType.None;
    }

    /// <summary>
    /// An item's status on one connection, under the name the export code uses.
    /// </summary>
    public static class TreeItemStatus
    {
        /// <summary>
        /// Not on that connection.
        /// </summary>
        public const StatusType None = StatusType.None;
    }

    /// <summary>
    /// An item's status on one connection, under the name the migrate window uses.
    /// </summary>
    public static class Status
    {
        /// <summary>
        /// Not yet on that connection, so a copy creates it.
        /// </summary>
        public const StatusType New = StatusType.None;
    }

    /// <summary>
    /// The data read through a view for one side of a view data compare.
    /// </summary>
    public class DataProvider
    {
        public DataProvider(ESView view, TreeItem treeItem)
        {
            View = view;
        }

        public ESView View { get; private set; }

        /// <summary>
        /// The data as compared text; null when nothing was read. Unless isExtract is set, a
        /// cleaned copy is used, so reads that differ only in lineage or layout compare equal and
        /// stored data stays as it is.
        /// </summary>
        public string GetContent(bool isExtract)
        {
            if (View == null)
            {
                return null;
            }
            ESView view = View;
            if (!isExtract)
            {
                view = View.Clone();
                Utils.CleanESView(view);
            }
            return Utils.ESObjectToString(view, OutputFormat.Json);
        }
    }

    public partial class CompareViewDataDefn
    {
        /// <summary>
        /// The view definition to read for a side (the view to clear for the destination when it
        /// has one), in a copy that suppresses zero rows and columns as ViewExtractOptions asks
        /// when there are any, and the data stored with this definition, if any.
        /// </summary>
        public void GetViewDefn(CompareTableType tableType, out CompareTM1ViewDefn viewDefn, out ESView esView)
        {
            viewDefn = tableType == CompareTableType.DestinationTable && ViewToClearDefn != null ? ViewToClearDefn : ViewDefn;
            if (ViewExtractOptions != null)
            {
                viewDefn = viewDefn.Clone();
                viewDefn.SuppressZerosOnRows = ViewExtractOptions.bSuppressRowZeros;
                viewDefn.SuppressZerosOnColumns = ViewExtractOptions.bSuppressColZeros;
            }
            esView = Results != null ? Results.Results as ESView : null;
        }
    }

    public partial class TreeItem
    {
        /// <summary>
        /// Stores the source side's definition and its text, as GetSourceContent does: the visual
        /// form when there is one, with process code markers in one fixed form. Attribute items
        /// and empty definitions leave the text as it is.
        /// </summary>
        public void UpdateSourceTableContent(CompareDefn compareDefn)
        {
            SourceCompareDefn = compareDefn;
            string content = GetCompareContent(compareDefn);
            if (content != null)
            {
                SourceContent = content;
            }
        }

        /// <summary>
        /// The destination side's counterpart of UpdateSourceTableContent.
        /// </summary>
        public void UpdateDestinationTableContent(CompareDefn compareDefn)
        {
            DestinationCompareDefn = compareDefn;
            string content = GetCompareContent(compareDefn);
            if (content != null)
            {
                DestinationContent = content;
            }
        }

        public void UpdateSourceTableContent(DataProvider dataProvider, bool isExtract)
        {
            SourceContent = dataProvider.GetContent(isExtract);
        }

        public void UpdateDestinationTableContent(DataProvider dataProvider, bool isExtract)
        {
            DestinationContent = dataProvider.GetContent(isExtract);
        }

        private string GetCompareContent(CompareDefn compareDefn)
        {
            if (compareDefn == null || Object == ObjectType.Attribute)
            {
                return null;
            }
            ESBase defn = compareDefn.ObjectDefnVisual != null ? compareDefn.ObjectDefnVisual : compareDefn.ObjectDefn;
            if (defn == null)
            {
                return null;
            }
            string content = Utils.ESObjectToString(defn, OutputFormat.Json);
            if (defn.GetType() == typeof(CompareTM1ProcessDefn))
            {
                content = content.Replace("#****GENERATED STATEMENTS START****", "#****Begin: Generated Statements***");
                content = content.Replace("#****GENERATED STATEMENTS FINISH****", "#****End: Generated Statements****");
            }
            return content;
        }
    }

    public partial class TM1Server
    {
        /// <summary>
        /// Set for a server over a snapshot, which runs nothing: its objects are the definitions
        /// the snapshot stored.
        /// </summary>
        private SnapshotConnection _snapshotConnection;

        public TM1Server(SnapshotConnection connection) : base(connection)
        {
            _snapshotConnection = connection;
        }

        /// <summary>
        /// The definition of the tree item's object on this server, connecting first when
        /// needed; null when the item is not on this connection's side. Over a snapshot it is the
        /// definition stored on the item for that side.
        /// </summary>
        public CompareDefn GetTM1Object(TreeItem treeItem)
        {
            bool isSource = (_snapshotConnection != null ? _snapshotConnection.IsSourceConnection : _connection.IsSourceConnection) == true;
            if ((isSource ? treeItem.SourceServer : treeItem.DestinationServer) == null)
            {
                return null;
            }
            if (_snapshotConnection != null)
            {
                return isSource ? treeItem.SourceCompareDefn : treeItem.DestinationCompareDefn;
            }
            if (_tm1ApiNetManager == null || !_tm1ApiNetManager.IsConnected())
            {
                Connect();
            }
            var compareArgs = new CompareArgs();
            compareArgs.RootTreeItem = treeItem;
            compareArgs.TreeItemSelection = SelectionType.All;
            compareArgs.IncludeApplicationContent = Settings.Default.ApplicationContent;
            compareArgs.IncludeAttributeValues = true;
            compareArgs.IncludePrivateObjects = Settings.Default.DisplayPrivateObjects;
            return GetCompareDefn(treeItem, compareArgs);
        }

        /// <summary>
        /// Reads the data of a view definition, leaf cells under its rows and columns when it
        /// drills to detail; the definition itself is left as it is. Over a snapshot it is the data
        /// the snapshot stored for that view, or else esView, the data stored with the view data
        /// object.
        /// </summary>
        public ESView TM1CubeView(CompareTM1ViewDefn viewDefn, ESView esView)
        {
            if (_snapshotConnection != null)
            {
                CompareViewDataDefn stored = _snapshotConnection.CompareDefns.OfType<CompareViewDataDefn>().FirstOrDefault(x => x.CubeName == viewDefn.CubeName && x.ViewName == viewDefn.ViewName);
                return stored != null && stored.Results != null && stored.Results.Results is ESView ? stored.Results.Results as ESView : esView;
            }
            if (_tm1ApiNetManager == null || !_tm1ApiNetManager.IsConnected())
            {
                Connect();
            }
            CompareTM1ViewDefn preparedViewDefn = viewDefn.Clone();
            Utils.PrepareDimensionDefns(preparedViewDefn, preparedViewDefn.DrillToDetail);
            return _tm1ApiNetManager.TM1ViewByDefn(ConvertToESViewDefn(preparedViewDefn), preparedViewDefn.Private);
        }
    }
}
