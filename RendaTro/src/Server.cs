namespace RendaTro
{
    using System.Collections.Generic;
    using System.Linq;

    public class MigrationPackageServer : SnapshotServer
    {
        /// <summary>
        /// A migration package server is handled as a snapshot server opened from the package's
        /// connection.
        /// </summary>
        public MigrationPackageServer(MigrationPackageConnection connection) : base(connection)
        { }
    }

    /// <summary>
    /// Represents preview window contents
    /// </summary>
    public class PreviewDocumentContent
    {
        public string Header
        {
            get;
            set;
        }

        public string TableHeader
        {
            get;
            set;
        }

        public List<string> ReportLineItems
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PreviewDocumentContent()
        {
            // The list starts out empty rather than null, so callers can add line items straight
            // away.
            ReportLineItems = new List<string>();
        }
    }

    public abstract class Server
    {
        /// <summary>
        /// The parameterless constructor leaves this null, so Name returns null unless a subclass
        /// sets it.
        /// </summary>
        protected string _name;

        /// <summary>
        /// Which connection type this server is for
        /// </summary>
        public abstract Connection Connection { get; }

        /// <summary>
        /// The user-defined name
        /// </summary>
        public string Name { get { return _name; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public Server() 
        {}

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection"></param>
        public Server(Connection connection)
        {
            // The name is copied once. Renaming the connection later does not change this server's
            // Name, and a null connection throws here.
            _name = connection.Name;
        }

        /// <summary>
        /// Connect to the source for the server
        /// </summary>
        public abstract bool Connect();

        /// <summary>
        /// Disconnect from the source for the server
        /// </summary>
        public abstract void Disconnect();

        public abstract CompareDefn GetCompareDefn(TreeItem treeItem, Args args);

        public  abstract void MigrateCompareDefn(CompareDefn CompareDefn, ref RenneNia.Error errorInfo, ref string warningInfo);
    }
}
