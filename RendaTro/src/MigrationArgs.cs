/*
 * Holds the options for one migration run, from the source and target servers to preview output
 * and what to include, and can copy them into a new instance.
 */
namespace RendaTro
{
    public class MigrationArgs : Args
    {
        /// <summary>
        /// Returns a shallow copy of the MigrationArgs
        /// </summary>
        /// <returns></returns>
        public MigrationArgs Clone()
        {
            // Flags are copied by value, while ToServer, FromServer and PreviewDocumentContent are
            // classes, so the copy shares those objects with the original.
            MigrationArgs args = new MigrationArgs();
            args.MigrateAction = this.MigrateAction;
            args.ToServer = this.ToServer;
            args.FromServer = this.FromServer;
            args.Preview = this.Preview;
            args.PreviewDocumentContent = this.PreviewDocumentContent;

            args.UpdateDependencyDefns = this.UpdateDependencyDefns;
            args.RootTreeItem = this.RootTreeItem;
            args.TreeItemSelection = this.TreeItemSelection;

            args.IncludePrivateObjects = this.IncludePrivateObjects;
            args.IncludeApplicationContent = this.IncludeApplicationContent;

            args.IncludeAttributeValues = this.IncludeAttributeValues;

            return args;
        }
        public MigrateActionType MigrateAction{get; set;}
        public Server ToServer { get; set; }
        public Server FromServer { get; set; }
        public bool Preview { get; set; }
        public PreviewDocumentContent PreviewDocumentContent { get; set; }
        /// <summary>
        /// Always false for this type, whatever the base default is.
        /// </summary>
        public override bool OmitTrivialProperties { get { return false; } }

        /// <summary>
        /// Defaults to true, so dependency definitions are updated unless a caller turns this off.
        /// </summary>
        bool _updateDependencyDefns = true;
        public bool UpdateDependencyDefns { get { return _updateDependencyDefns; }      set { _updateDependencyDefns = value; }        }
        
    }
}
