/*
 * Exercises the desktop program's classes directly: loading the saved connections file, TreeItem
 * status and compare rules, round-tripping a selections tree, Settings with Options, and the file
 * comparison dialog. SavedFiles takes a snapshot of files on disk before a test writes them and
 * puts it back on dispose; tests that change Settings.Default also restore its properties in a
 * finally block. Trees are built with Add, and the two static servers decide which side an item is
 * on. The Desktop collection keeps these tests from running in parallel with one another, which
 * the shared files and Settings.Default need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using RendaTro;
using RendaTro.Properties;
using Xunit;
using TM1Connection = RendaTro.TM1Connection;

namespace Backend.Tests.RendaTro
{
    /// <summary>
    /// The desktop program's saved connections, the tree rules the compare rests on, selections
    /// files and options, through the classes its handlers join. The files live in the user's
    /// application data folder; each test puts back what was there.
    /// </summary>
    [Collection("Desktop")]
    public class ConnectionAndTreeTests
    {
        /// <summary>
        /// Source is flagged as the source connection and Destination is not; items get one or both
        /// of them through Add.
        /// </summary>
        private static readonly TM1Server Source = new TM1Server(new TM1Connection { Name = "Sales", IsSourceConnection = true });
        private static readonly TM1Server Destination = new TM1Server(new TM1Connection { Name = "Sales copy", IsSourceConnection = false });

        /// <summary>
        /// Puts back, when disposed, the files as they were when it was made.
        /// </summary>
        private sealed class SavedFiles : IDisposable
        {
            /// <summary>
            /// A null value marks a file that did not exist when the snapshot was taken.
            /// </summary>
            private readonly Dictionary<string, byte[]> _files;

            public SavedFiles(params string[] paths)
            {
                // The snapshot is taken in the constructor, so SavedFiles must be made before the
                // test writes the files.
                _files = paths.ToDictionary(x => x, x => File.Exists(x) ? File.ReadAllBytes(x) : null);
            }

            public void Dispose()
            {
                foreach (KeyValuePair<string, byte[]> file in _files)
                {
                    if (file.Value != null)
                    {
                        File.WriteAllBytes(file.Key, file.Value);
                    }
                    else
                    {
                        // A file that was absent before is deleted, removing whatever the test
                        // created.
                        File.Delete(file.Key);
                    }
                }
            }
        }

        private static TreeItem Add(TreeItem parent, string name, GroupType groupType, ObjectType objectType, Server source = null, Server destination = null)
        {
            // When a source server is given, the item's source flag is true; otherwise it is null.
            // DestinationServer is set only when one is passed.
            var treeItem = new TreeItem(parent, name, groupType, objectType, source, source == null ? (bool?)null : true) { DestinationServer = destination };
            // Children are added in call order; the serialization test expects a different order
            // after reading back.
            parent.TreeItems.Add(treeItem);
            return treeItem;
        }

        /// <summary>
        /// SaveConnections reads the program's version from the main window and reports failures in
        /// a message box, so Mono cannot compile it; the file is written here as it writes it (the
        /// version stamped, passwords encrypted with CryptoUtils) and read by the program's loader.
        /// </summary>
        [Fact]
        public void ConnectionsAreLoadedBackWithTheirPasswordsDecrypted()
        {
            // Built with the same backslash-joined form that the program's loader reads.
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EvviTix\\RendaTro\\Connections.cfg";
            using (new SavedFiles(filename))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                var saved = new Connections { Version = "4.5" };
                // The password is stored encrypted, and the loader is expected to give back
                // "apple".
                saved.Items.Add(new TM1Connection { Name = "Sales", ODataURI = "https://127.0.0.1:8010/api/v1", Username = "Admin", Password = global::RenneNia.CryptoUtils.Encrypt("apple"), ViewDataDefns = { new CompareViewDataDefn { Name = "Europe Q1 View Data", CubeName = "Sales", ViewName = "Europe Q1" } } });
                using (FileStream stream = File.Create(filename))
                {
                    new DataContractSerializer(typeof(Connections)).WriteObject(stream, saved);
                }

                var loaded = (TM1Connection)Connections.GetServerConnections().Items.Single();

                // The four fields are compared as one array, so a mismatch shows all of them.
                Assert.Equal(new[] { "Sales", "Admin", "apple", "Europe Q1" }, new[] { loaded.Name, loaded.Username, loaded.Password, loaded.ViewDataDefns.Single().ViewName });
            }
        }

        [Fact]
        public void AnUnreadableConnectionsFileIsKept()
        {
            string filename = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EvviTix\\RendaTro\\Connections.cfg";
            using (new SavedFiles(filename))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filename));
                File.WriteAllText(filename, "not a connections file");

                // An unreadable file gives an empty list, and the file is left as it was.
                Assert.Empty(Connections.GetServerConnections().Items);
                Assert.Equal("not a connections file", File.ReadAllText(filename));
            }
        }

        [Fact]
        public void CompareResultFollowsTheSidesAnItemIsOn()
        {
            var root = new TreeItem(null, "All Objects", GroupType.Parent, ObjectType.AllObjects);
            TreeItem processes = Add(root, "Processes", GroupType.Parent, ObjectType.Processes);
            TreeItem sourceOnly = Add(processes, "Load Sales", GroupType.NotApplicable, ObjectType.Process, Source);
            TreeItem same = Add(processes, "Load Plan", GroupType.NotApplicable, ObjectType.Process, Source, Destination);
            TreeItem changed = Add(processes, "Load Actuals", GroupType.NotApplicable, ObjectType.Process, Source, Destination);
            // Three items share the same content; only changed differs on the destination side.
            sourceOnly.SourceContent = same.SourceContent = same.DestinationContent = changed.SourceContent = "{\"Prolog\": \"\"}";
            changed.DestinationContent = "{\"Prolog\": \"ProcessQuit;\"}";

            root.UpdateConnectionObjectStatuses(false);
            root.UpdateCompareResultsRecursive(SelectionType.All);

            // An item only on the source is Unmatched there and None on the destination, and
            // compares as a Warning.
            Assert.Equal(new[] { StatusType.Unmatched, StatusType.None }, new[] { sourceOnly.SourceStatus, sourceOnly.DestinationStatus });
            Assert.Equal(CompareResultType.Warning, sourceOnly.CompareResult);
            Assert.Equal(new[] { StatusType.OnBoth, StatusType.OnBoth }, new[] { same.SourceStatus, same.DestinationStatus });
            Assert.Equal(CompareResultType.Identical, same.CompareResult);
            Assert.Equal(CompareResultType.Different, changed.CompareResult);
            // The group's status and result are rolled up from its children: a source-only child
            // makes it Unmatched, mixed destination presence makes it Inconsistent, and one
            // different child makes it Different.
            Assert.Equal(new[] { StatusType.Unmatched, StatusType.Inconsistent }, new[] { processes.SourceStatus, processes.DestinationStatus });
            Assert.Equal(CompareResultType.Different, processes.CompareResult);
        }

        /// <summary>
        /// A selections file is the tree from All Objects written with DataContractSerializer, as
        /// Save Selections writes it and Load Selections reads it.
        /// </summary>
        [Fact]
        public void SelectionsFileKeepsTheCheckedItems()
        {
            var root = new TreeItem(null, "All Objects", GroupType.Parent, ObjectType.AllObjects);
            TreeItem processes = Add(root, "Processes", GroupType.Parent, ObjectType.Processes);
            Add(processes, "Load Sales", GroupType.NotApplicable, ObjectType.Process, Source, Destination).Checked = true;
            Add(processes, "Load Plan", GroupType.NotApplicable, ObjectType.Process, Source);
            TreeItem cubes = Add(root, "Cubes", GroupType.Parent, ObjectType.Cubes);
            Add(cubes, "Sales", GroupType.Cube, ObjectType.Cube, Source, Destination).Checked = true;
            // The serializer writes the whole subtree from the root, with checked flags.
            var serializer = new DataContractSerializer(typeof(TreeItem));
            var stream = new MemoryStream();

            serializer.WriteObject(stream, root);
            stream.Position = 0;
            var loaded = (TreeItem)serializer.ReadObject(stream);

            // Children come back in name order (Cubes before Processes), not in the order they
            // were added.
            Assert.Equal(new[] { "Cubes", "Processes" }, loaded.TreeItems.Select(x => x.Name));
            Assert.Equal(new[] { "Sales" }, loaded.FindChildTreeItemsByObjectType(ObjectType.Cube).Where(x => x.Checked == true).Select(x => x.Name));
            Assert.Equal(new[] { "Load Sales" }, loaded.FindChildTreeItemsByObjectType(ObjectType.Process).Where(x => x.Checked == true).Select(x => x.Name));
        }

        /// <summary>
        /// Reset saves the defaults and OK saves the window's choices; the settings are read back as
        /// at the next start, and the initial migrate actions of a loaded tree come from them.
        /// </summary>
        [Fact]
        public void OptionsAreSavedAndReadBack()
        {
            // Every writable setting is saved first so that the finally block can restore
            // Settings.Default; SavedFiles restores Settings.xml on disk.
            Dictionary<PropertyInfo, object> before = typeof(Settings).GetProperties().Where(x => x.CanWrite).ToDictionary(x => x, x => x.GetValue(Settings.Default));
            using (new SavedFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvviTix", "RendaTro", "Settings.xml")))
            {
                try
                {
                    Options.SetDefaults();
                    Settings.Default.ProcessAction = "Copy";
                    Settings.Default.Save();
                    // The private static Load is invoked by reflection to read the saved file
                    // fresh instead of the in-memory Settings.Default.
                    var readBack = (Settings)typeof(Settings).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

                    var root = new TreeItem(null, "All Objects", GroupType.Parent, ObjectType.AllObjects);
                    TreeItem process = Add(Add(root, "Processes", GroupType.Parent, ObjectType.Processes), "Load Sales", GroupType.NotApplicable, ObjectType.Process, Source);
                    TreeItem hierarchy = Add(Add(Add(root, "Dimensions", GroupType.Parent, ObjectType.Dimensions), "Region", GroupType.Dimension, ObjectType.Dimension, Source), "Region", GroupType.Hierarchy, ObjectType.Hierarchy, Source);
                    TreeItem attribute = Add(Add(hierarchy, "Attributes", GroupType.Parent, ObjectType.Attributes, Source), "Currency", GroupType.NotApplicable, ObjectType.Attribute, Source);
                    root.UpdateConnectionObjectStatuses(false);
                    root.SetMigrateActionPermissions(Source.Connection, Destination.Connection, true);
                    root.SetInitialMigrateActionsRecursive();

                    // ProcessAction reads back the changed value, and CubeAction keeps its
                    // default.
                    Assert.Equal(new[] { "Copy", "Ignore" }, new[] { readBack.ProcessAction, readBack.CubeAction });
                    Assert.Equal(Settings.Default.AttributesAction, readBack.AttributesAction);
                    // The process takes Copy from the saved ProcessAction; the attribute, found by
                    // walking the hierarchy path, takes OverwriteValues.
                    Assert.Equal(new[] { MigrateActionType.Copy, MigrateActionType.OverwriteValues }, new[] { process.MigrateAction, attribute.MigrateAction });
                }
                finally
                {
                    // Runs even if an assertion fails, so later tests see the original settings.
                    foreach (KeyValuePair<PropertyInfo, object> setting in before)
                    {
                        setting.Key.SetValue(Settings.Default, setting.Value);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog opens with the saved parameters of a known utility, not that utility's defaults.
        /// </summary>
        [Fact]
        public void UtilityDialogShowsTheSavedParameters()
        {
            string[] before = { Settings.Default.FileComparisonUtility, Settings.Default.FileComparisonUtilityParameters };
            try
            {
                // WinMerge is a known utility, and the dialog must show the saved parameters
                // rather than that utility's own.
                Settings.Default.FileComparisonUtility = "WinMerge";
                Settings.Default.FileComparisonUtilityParameters = "/e /x";

                using (var dialog = new FileComparisonUtilityConfigDialog())
                {
                    Assert.Equal("/e /x", dialog.CommandLineParametersTextbox.Text);
                }
            }
            finally
            {
                // Both values are put back even if the dialog or the assertion throws.
                Settings.Default.FileComparisonUtility = before[0];
                Settings.Default.FileComparisonUtilityParameters = before[1];
            }
        }
    }
}
