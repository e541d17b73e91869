/*
 * Loads one side of a view comparison and stores it as JSON text on the compared tree item, using
 * the loader's shared viewDefn, esView and compareViewDataDefn fields. When that side's server is
 * a TM1Server, the view is looked up under the cube's Views folder. If it exists on the server, a
 * fresh definition is fetched. Otherwise the stored definition is used, provided none of its
 * dimensions are missing. The definition is then prepared and run on the server. Any other side
 * reuses the ESView already held in compareViewDataDefn.Results, cleaning a clone of it once and
 * caching that in ObjectDefnVisual for both methods to reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using RenneNia;
using ESObjects;

namespace RendaTro
{
    public partial class MainWindow : Window
    {
        private sealed partial class ViewContentLoader
        {
            /// <summary>
            /// Fills treeItem.SourceContent, or sets treeItem.CompareError when dimensions are
            /// missing; otherwise leaves both untouched.
            /// </summary>
            internal void LoadSourceView()
            {
                viewLoad.compare.worker.ReportProgress(1, viewLoad.progressMessage);
                TreeItem treeItem = viewLoad.compare.treeItem;
                if (viewLoad.compare.compareArgs.SourceServer is TM1Server)
                {
                    TM1Server tM1Server = viewLoad.compare.compareArgs.SourceServer as TM1Server;
                    bool viewFound = false;
                    // Views are found through the enclosing cube, not the view item itself; if
                    // there is no cube ancestor, the stored definition is used instead.
                    TreeItem cubeTreeItem = treeItem.FirstParentOfType(ObjectType.Cube);
                    if (cubeTreeItem != null)
                    {
                        List<TreeItem> list = cubeTreeItem.FindChildTreeItemsByObjectType(ObjectType.Views, false);
                        if (list != null && list.Count > 0)
                        {
                            // Only the first Views folder under the cube is searched, and the name
                            // lookup is not recursive.
                            TreeItem viewTreeItem = Enumerable.First<TreeItem>(list).FindChildTreeItemByName(compareViewDataDefn.ViewName, false);
                            // A view must exist both in the tree and on the server before a fresh
                            // definition is requested; either failure falls through to the stored
                            // definition.
                            if (viewTreeItem != null && tM1Server.ObjectExistsOnServer(viewTreeItem))
                            {
                                viewDefn = tM1Server.GetViewDefn(compareViewDataDefn, viewLoad.compare.compareArgs, true);
                                viewFound = true;
                            }
                        }
                    }
                    bool hasError = false;
                    if (!viewFound)
                    {
                        // The fallback definition comes from compareViewDataDefn and is checked
                        // against the dimensions currently known on this server and in
                        // AllObjectsTreeItem.
                        viewDefn = compareViewDataDefn.ViewDefn;
                        List<string> missingDimensionNames = Utils.GetMissingDimensionNames(viewDefn, tM1Server, viewLoad.compare.mainWindow.AllObjectsTreeItem);
                        if (missingDimensionNames.Count > 0)
                        {
                            // With missing dimensions A and B, the text ends in "\n  A\n  B", one
                            // indented line per name.
                            string text = "Following dimensions referenced by the view no longer exist on connection [" + tM1Server.Name + "]:";
                            foreach (string current in missingDimensionNames)
                            {
                                text = text + "\n  " + current;
                            }
                            // The message reads "Error occurred while comparing <Object> [<Name>]:
                            // " followed by the list; hasError then stops the view from being run.
                            treeItem.CompareError = string.Concat(new object[]
                            {
                                "Error occurred while comparing ",
                                treeItem.Object,
                                " [",
                                treeItem.Name,
                                "]: ",
                                text
                            });
                            hasError = true;
                        }
                    }
                    // A null definition, whether fetched or stored, means no content is produced
                    // and no error is recorded.
                    if (viewDefn != null && !hasError)
                    {
                        // The window's two large-view flags are passed by ref so PrepareViewDefn
                        // can update them on the window itself, carrying their values into later
                        // loads.
                        Utils.PrepareViewDefn(viewDefn, treeItem.Name, tM1Server, compareViewDataDefn.DrillToDetailOnCompare, ref viewLoad.compare.mainWindow._suppressLargeViewMessages, ref viewLoad.compare.mainWindow._processLargeView);
                        Dispatcher dispatcher = viewLoad.compare.mainWindow.Dispatcher;
                        // Invoke runs on the window's UI thread and waits for it, so Cancel is
                        // already disabled before the server query below begins.
                        dispatcher.Invoke(new Action(() =>
                        {
                            viewLoad.compare.mainWindow._progressWindow.SetCancelEnabled(false);
                        }));
                        viewDefn.IsExtract = false;
                        // The prepared definition is converted to the ES form and run with the
                        // view's private flag; a null result leaves SourceContent unset.
                        esView = tM1Server.TM1APINetManager.TM1ViewByDefn(TM1Server.ConvertToESViewDefn(viewDefn), compareViewDataDefn.ViewIsPrivate);
                        if (esView != null)
                        {
                            // The view is cleaned in place before serialising, so the esView field
                            // afterwards holds the cleaned view.
                            Utils.CleanESView(esView);
                            treeItem.SourceContent = Utils.ESObjectToString(esView, OutputFormat.Json);
                        }
                    }
                }
                else if (compareViewDataDefn.Results != null && compareViewDataDefn.Results.Results != null && compareViewDataDefn.Results.Results is ESView)
                {
                    // A visual copy cached by an earlier call, from either method, is serialised
                    // directly, skipping the clone and clean steps.
                    if (compareViewDataDefn.ObjectDefnVisual != null)
                    {
                        treeItem.SourceContent = Utils.ESObjectToString(compareViewDataDefn.ObjectDefnVisual, OutputFormat.Json);
                        return;
                    }
                    esView = compareViewDataDefn.Results.Results as ESView;
                    // Cleaning is applied to the clone returned by Clone rather than to esView
                    // itself.
                    ESView visualView = JavaScriptSerializerExtensions.Clone<ESView>(esView);
                    Utils.CleanESView(visualView);
                    // Caching the cleaned clone lets the next call for this comparison take the
                    // early-return path above.
                    compareViewDataDefn.ObjectDefnVisual = visualView;
                    treeItem.SourceContent = Utils.ESObjectToString(visualView, OutputFormat.Json);
                }
            }

            /// <summary>
            /// Mirrors LoadSourceView step for step but writes treeItem.DestinationContent and
            /// reads the destination server.
            /// </summary>
            internal void LoadDestinationView()
            {
                // Progress is reported with 0 here and 1 in LoadSourceView; esView is cleared so a
                // failed or skipped load leaves null rather than a view from an earlier call.
                viewLoad.compare.worker.ReportProgress(0, viewLoad.progressMessage);
                esView = null;
                TreeItem treeItem = viewLoad.compare.treeItem;
                if (viewLoad.compare.compareArgs.DestinationServer is TM1Server)
                {
                    TM1Server tM1Server = viewLoad.compare.compareArgs.DestinationServer as TM1Server;
                    bool viewFound = false;
                    // As for the source, a tree item with no cube ancestor goes straight to the
                    // stored definition.
                    TreeItem cubeTreeItem = treeItem.FirstParentOfType(ObjectType.Cube);
                    if (cubeTreeItem != null)
                    {
                        List<TreeItem> list = cubeTreeItem.FindChildTreeItemsByObjectType(ObjectType.Views, false);
                        if (list != null && list.Count > 0)
                        {
                            TreeItem viewTreeItem = Enumerable.First<TreeItem>(list).FindChildTreeItemByName(compareViewDataDefn.ViewName, false);
                            // A view missing from the destination tree or server falls back to the
                            // stored definition rather than failing.
                            if (viewTreeItem != null && tM1Server.ObjectExistsOnServer(viewTreeItem))
                            {
                                viewDefn = tM1Server.GetViewDefn(compareViewDataDefn, viewLoad.compare.compareArgs, true);
                                viewFound = true;
                            }
                        }
                    }
                    bool hasError = false;
                    if (!viewFound)
                    {
                        // The destination fallback uses the same stored definition as the source
                        // fallback, checked against this server's dimensions.
                        viewDefn = compareViewDataDefn.ViewDefn;
                        List<string> missingDimensionNames = Utils.GetMissingDimensionNames(viewDefn, tM1Server, viewLoad.compare.mainWindow.AllObjectsTreeItem);
                        if (missingDimensionNames.Count > 0)
                        {
                            string text = "Following dimensions referenced by the view no longer exist on connection [" + tM1Server.Name + "]:";
                            foreach (string current in missingDimensionNames)
                            {
                                text = text + "\n  " + current;
                            }
                            // Only DestinationContent is skipped on error; CompareError overwrites
                            // any message set by LoadSourceView for the same item.
                            treeItem.CompareError = string.Concat(new object[]
                            {
                                "Error occurred while comparing ",
                                treeItem.Object,
                                " [",
                                treeItem.Name,
                                "]: ",
                                text
                            });
                            hasError = true;
                        }
                    }
                    if (viewDefn != null && !hasError)
                    {
                        Utils.PrepareViewDefn(viewDefn, treeItem.Name, tM1Server, compareViewDataDefn.DrillToDetailOnCompare, ref viewLoad.compare.mainWindow._suppressLargeViewMessages, ref viewLoad.compare.mainWindow._processLargeView);
                        Dispatcher dispatcher = viewLoad.compare.mainWindow.Dispatcher;
                        // Disabling Cancel on the UI thread again keeps it off while the
                        // destination query runs.
                        dispatcher.Invoke(new Action(() =>
                        {
                            viewLoad.compare.mainWindow._progressWindow.SetCancelEnabled(false);
                        }));
                        viewDefn.IsExtract = false;
                        // A null result leaves DestinationContent unset, and esView stays null.
                        esView = tM1Server.TM1APINetManager.TM1ViewByDefn(TM1Server.ConvertToESViewDefn(viewDefn), compareViewDataDefn.ViewIsPrivate);
                        if (esView != null)
                        {
                            Utils.CleanESView(esView);
                            treeItem.DestinationContent = Utils.ESObjectToString(esView, OutputFormat.Json);
                        }
                    }
                }
                else if (compareViewDataDefn.Results != null && compareViewDataDefn.Results.Results != null && compareViewDataDefn.Results.Results is ESView)
                {
                    // When LoadSourceView has already cached the visual copy, the destination gets
                    // the same serialised object.
                    if (compareViewDataDefn.ObjectDefnVisual != null)
                    {
                        treeItem.DestinationContent = Utils.ESObjectToString(compareViewDataDefn.ObjectDefnVisual, OutputFormat.Json);
                        return;
                    }
                    esView = compareViewDataDefn.Results.Results as ESView;
                    // The first non-TM1 load for this comparison clones, cleans and caches here.
                    ESView visualView = JavaScriptSerializerExtensions.Clone<ESView>(esView);
                    Utils.CleanESView(visualView);
                    compareViewDataDefn.ObjectDefnVisual = visualView;
                    treeItem.DestinationContent = Utils.ESObjectToString(visualView, OutputFormat.Json);
                }
            }
        }
    }
}
