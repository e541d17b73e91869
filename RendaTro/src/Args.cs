using RenneNia;

namespace RendaTro
{
    /// <summary>
    /// Base for tree selection options; each subclass decides whether trivial properties are
    /// omitted.
    /// </summary>
    public abstract class Args
    {
        /// <summary> Gets or sets the root tree item. </summary>
        public TreeItem RootTreeItem { get; set; }

        /// <summary> Gets or sets the type of selection. </summary>
        public SelectionType TreeItemSelection { get; set; }
        public bool IncludePrivateObjects { get; set; }
        public bool IncludeApplicationContent { get; set; }
        /// <summary>
        /// Nullable, so "not set" stays distinct from true and false.
        /// </summary>
        public bool? IncludeAttributeValues { get; set; }

        protected Args() { }

        public abstract bool OmitTrivialProperties { get; }
    }
}
