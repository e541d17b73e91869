/*
 * Holds twelve boolean settings, each false until set, with no logic of its own; what each one
 * changes is decided by the code that reads them.
 */
namespace RenneNia
{
    /// <summary>
    /// Options for extracting a view's data.
    /// </summary>
    public class XMLViewOptions
    {
        public bool bNumericOnly { get; set; }
        public bool bSkipConsolidatedValues { get; set; }
        public bool bSkipRuleValues { get; set; }
        public bool bSkipZeros { get; set; }
        public bool bSuppressColZeros { get; set; }
        public bool bSuppressRowZeros { get; set; }
        public bool bSpreadConsolidations { get; set; }
        public bool bSandboxesEnabled { get; set; }
        public bool bDrillToDetail { get; set; }
        public bool bUseLabels { get; set; }
        public bool bUseRowNames { get; set; }
        public bool bWriteUpdatesOnly { get; set; }
    }
}
