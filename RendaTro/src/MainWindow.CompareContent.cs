/*
 * Fills a tree item's source and destination text for a comparison by turning its compare
 * definition into JSON, reporting progress through a background worker. Both methods take the same
 * path: report progress, then reuse the definition already on the item when that side is a
 * snapshot server, or fetch one from the server in compareArgs and store it on the item. Process
 * definitions get their generated-statement marker lines rewritten. Failures are logged and
 * written to the item's single CompareError field instead of being thrown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using ESObjects;

namespace RendaTro
{
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Reports progress value 1 before any work. With no source server the item's SourceContent
        /// is left as it was and no error is set.
        /// </summary>
        private void GetSourceContent(BackgroundWorker worker, CompareArgs compareArgs, TreeItem treeItem, string progressMessage)
        {
            worker.ReportProgress(1, progressMessage);
            try
            {
                if (treeItem.SourceServer != null)
                {
                    bool isProcessDefn = false;
                    // A snapshot side already carries its definition on the item, so nothing is
                    // fetched here.
                    if (treeItem.SourceServer is SnapshotServer)
                    {
                        // Attributes and missing definitions produce no content, so SourceContent
                        // keeps its earlier value.
                        if (treeItem.SourceCompareDefn != null && treeItem.Object != ObjectType.Attribute)
                        {
                            // The visual definition is preferred over the plain one when both
                            // exist.
                            if (treeItem.SourceCompareDefn.ObjectDefnVisual != null)
                            {
                                treeItem.SourceContent = Utils.ESObjectToString(treeItem.SourceCompareDefn.ObjectDefnVisual, OutputFormat.Json);
                                // Exact type equality is used, so a subclass of
                                // CompareTM1ProcessDefn does not get the marker rewrite below.
                                isProcessDefn = treeItem.SourceCompareDefn.ObjectDefnVisual.GetType() == typeof(CompareTM1ProcessDefn);
                            }
                            else
                            {
                                treeItem.SourceContent = Utils.ESObjectToString(treeItem.SourceCompareDefn.ObjectDefn, OutputFormat.Json);
                                isProcessDefn = treeItem.SourceCompareDefn.ObjectDefn.GetType() == typeof(CompareTM1ProcessDefn);
                            }
                        }
                    }
                    else
                    {
                        // The definition comes from compareArgs.SourceServer, not from
                        // treeItem.SourceServer, and it replaces any definition already stored on
                        // the item.
                        treeItem.SourceCompareDefn = compareArgs.SourceServer.GetCompareDefn(treeItem, compareArgs);
                        if (treeItem.SourceCompareDefn != null && treeItem.Object != ObjectType.Attribute)
                        {
                            if (treeItem.SourceCompareDefn.ObjectDefnVisual != null)
                            {
                                treeItem.SourceContent = Utils.ESObjectToString(treeItem.SourceCompareDefn.ObjectDefnVisual, OutputFormat.Json);
                                isProcessDefn = treeItem.SourceCompareDefn.ObjectDefnVisual.GetType() == typeof(CompareTM1ProcessDefn);
                            }
                            else if (treeItem.SourceCompareDefn.ObjectDefn != null)
                            {
                                treeItem.SourceContent = Utils.ESObjectToString(treeItem.SourceCompareDefn.ObjectDefn, OutputFormat.Json);
                                isProcessDefn = treeItem.SourceCompareDefn.ObjectDefn.GetType() == typeof(CompareTM1ProcessDefn);
                            }
                        }
                    }
                    // This is true only when content was set during this call, so Replace never
                    // runs on content left from an earlier call.
                    if (isProcessDefn)
                    {
                        // Replace is ordinal and case-sensitive, and the new text is not the old
                        // marker. Content that already uses the Begin/End wording is therefore
                        // unchanged, so both sides end up with the same marker text.
                        treeItem.SourceContent = treeItem.SourceContent.Replace("#****GENERATED STATEMENTS START****", "#****Begin: Generated Statements***");
                        treeItem.SourceContent = treeItem.SourceContent.Replace("#****GENERATED STATEMENTS FINISH****", "#****End: Generated Statements****");
                    }
                }
            }
            catch (Exception ex)
            {
                // If GetCompareDefn throws, the item's stored definition keeps its previous value,
                // because the assignment never happens.
                Log.WriteToErrorLog(ex, null, EventLogEntryType.Error, null, 0);
                // Destination failures write the same field, so when both sides fail, the
                // destination message is the one that remains.
                treeItem.CompareError = "Error occurred while comparing " + treeItem.Object + " [" + treeItem.Name + "]: " + Utils.GetExceptionMessage(ex);
            }
        }

        /// <summary>
        /// Mirrors the source method using the destination fields and
        /// compareArgs.DestinationServer, but reports progress value 0.
        /// </summary>
        private void GetDestinationContent(BackgroundWorker worker, CompareArgs compareArgs, TreeItem treeItem, string progressMessage)
        {
            worker.ReportProgress(0, progressMessage);
            try
            {
                if (treeItem.DestinationServer != null)
                {
                    bool isProcessDefn = false;
                    if (treeItem.DestinationServer is SnapshotServer)
                    {
                        // Attributes and missing definitions leave DestinationContent untouched
                        // here too.
                        if (treeItem.DestinationCompareDefn != null && treeItem.Object != ObjectType.Attribute)
                        {
                            if (treeItem.DestinationCompareDefn.ObjectDefnVisual != null)
                            {
                                treeItem.DestinationContent = Utils.ESObjectToString(treeItem.DestinationCompareDefn.ObjectDefnVisual, OutputFormat.Json);
                                isProcessDefn = treeItem.DestinationCompareDefn.ObjectDefnVisual.GetType() == typeof(CompareTM1ProcessDefn);
                            }
                            else
                            {
                                // As on the source side, a null ObjectDefn makes GetType throw,
                                // and the catch handles it.
                                treeItem.DestinationContent = Utils.ESObjectToString(treeItem.DestinationCompareDefn.ObjectDefn, OutputFormat.Json);
                                isProcessDefn = treeItem.DestinationCompareDefn.ObjectDefn.GetType() == typeof(CompareTM1ProcessDefn);
                            }
                        }
                    }
                    else
                    {
                        // The fetched definition overwrites DestinationCompareDefn. A null result
                        // yields no content and no error.
                        treeItem.DestinationCompareDefn = compareArgs.DestinationServer.GetCompareDefn(treeItem, compareArgs);
                        if (treeItem.DestinationCompareDefn != null && treeItem.Object != ObjectType.Attribute)
                        {
                            if (treeItem.DestinationCompareDefn.ObjectDefnVisual != null)
                            {
                                treeItem.DestinationContent = Utils.ESObjectToString(treeItem.DestinationCompareDefn.ObjectDefnVisual, OutputFormat.Json);
                                isProcessDefn = treeItem.DestinationCompareDefn.ObjectDefnVisual.GetType() == typeof(CompareTM1ProcessDefn);
                            }
                            else if (treeItem.DestinationCompareDefn.ObjectDefn != null)
                            {
                                treeItem.DestinationContent = Utils.ESObjectToString(treeItem.DestinationCompareDefn.ObjectDefn, OutputFormat.Json);
                                isProcessDefn = treeItem.DestinationCompareDefn.ObjectDefn.GetType() == typeof(CompareTM1ProcessDefn);
                            }
                        }
                    }
                    // The markers are rewritten as on the source side, so marker text alone never
                    // shows up as a difference.
                    if (isProcessDefn)
                    {
                        treeItem.DestinationContent = treeItem.DestinationContent.Replace("#****GENERATED STATEMENTS START****", "#****Begin: Generated Statements***");
                        treeItem.DestinationContent = treeItem.DestinationContent.Replace("#****GENERATED STATEMENTS FINISH****", "#****End: Generated Statements****");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteToErrorLog(ex, null, EventLogEntryType.Error, null, 0);
                // This overwrites any message already set by the source method for this item.
                treeItem.CompareError = "Error occurred while comparing " + treeItem.Object + " [" + treeItem.Name + "]: " + Utils.GetExceptionMessage(ex);
            }
        }
    }
}
