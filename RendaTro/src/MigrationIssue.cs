namespace RendaTro
{
    // This class is intended to track migration issues which do not prevent the migration, but alert the user of possible drawbacks
    // For example, if a cube or a view refers to another cube or subset, this could cause a dependency that either does not 
    // exist in TM1, or is the incorrect version for the current cube or view.
    public class MigrationIssue
    {
        /// <summary>
        /// Set when the issue blocks migration of its item; when false the issue is only a warning
        /// shown to the user.
        /// </summary>
        public bool IsError { get; set; } // if this is true, it indicates an issue that will definately prevent the migration of the MigrationItem.  Otherwise, this could just be a warning.
        public string ObjectDescription { get; set; }
        public string ObjectName { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Flags issues where going ahead would lose data on the destination, kept apart from
        /// IsError.
        /// </summary>
        public bool WillCauseDataLoss { get; set; }
    }
}
