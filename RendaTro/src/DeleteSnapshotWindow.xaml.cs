/*
 * Lets the user pick one local snapshot or migration package by name and delete it. The
 * constructor's flag decides which index file under the user's application data folder is read,
 * which name attribute supplies the entries and which wording the window shows. The click handler
 * then calls the matching Delete method with the selected name. After a deletion it clears the
 * main window's object tree when the deleted item is the current source or destination connection,
 * so the tree no longer lists objects from a file that is gone.
 */
namespace RendaTro
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Windows;
    using System.Windows.Controls;
    using Telerik.Windows.Controls;
    using Microsoft.Win32;
    using RenneNia;

    /// <summary>
    /// Window for deleting local snapshots.
    /// </summary>
    public partial class DeleteSnapshotWindow : Window
    {
        /// <summary>
        /// The owning main window; its source and destination connections and its object tree are
        /// checked after a deletion.
        /// </summary>
        MainWindow _mainWindow;
        /// <summary>
        /// Names offered for selection, in the order their elements appear in the index file;
        /// entries with a missing or empty name attribute are left out.
        /// </summary>
        private List<string> _connectionNames;
        public List<string> ConnectionNames { get { return _connectionNames; } set { _connectionNames = value; } }

        /// <summary>
        /// Name picked by the user; Delete_Click will not go on while it is null or empty.
        /// </summary>
        string _selectedConnection;
        public string SelectedConnection { get { return _selectedConnection; } set { _selectedConnection = value; } }

        string _snapshotsXMLFilePath = Connections.GetSnapshotsXMLFilePath();
        string _migrationPackagesXMLFilePath = Connections.GetMigrationPackagesXMLFilePath();
        
        /// <summary>
        /// Whichever index document was loaded, snapshots or migration packages; it stays null when
        /// that file does not exist, and the name list then stays empty.
        /// </summary>
        XmlDocument _snapshotsXML;

        /// <summary>
        /// Set only in the constructor; it selects the migration package branch, wording and
        /// connection type checks in Delete_Click.
        /// </summary>
        bool _migrationPackage = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainWindow"></param>
        public DeleteSnapshotWindow(MainWindow mainWindow, bool migrationPackage = false)
        {
            this.InitializeComponent();
            if (migrationPackage)
            {
                _migrationPackage = true;
                this.Title = "Delete Migration Package";
                this.SnapshotTextBlock.Text = "Migration Package to delete";
            }

            // The window is its own binding source, and Owner ties it to the main window.
            this.DataContext = this;
            _mainWindow = mainWindow;
            _connectionNames = new List<string>();
            this.Owner = _mainWindow;


            // Populate the snapshot dropdown
            if (migrationPackage && File.Exists(_migrationPackagesXMLFilePath))
            {
                _snapshotsXML = new XmlDocument();
                // A null XmlResolver stops the document from resolving external resources such as
                // DTDs while loading.
                _snapshotsXML.XmlResolver = null;
                _snapshotsXML.Load(_migrationPackagesXMLFilePath);
                if (_snapshotsXML.DocumentElement != null)
                {
                    foreach (XmlNode migrationPackageNode in _snapshotsXML.DocumentElement.SelectNodes("*"))
                    {
                        // Get the change attribute name
                        string migrationPackageName = string.Empty;
                        XmlAttribute att;


                        att = (XmlAttribute)migrationPackageNode.Attributes.GetNamedItem("MigrationPackageName");
                        if (att != null)
                        {
                            // Get the name 
                            migrationPackageName = att.Value;
                        }


                        if (!string.IsNullOrEmpty(migrationPackageName))
                        {
                            this._connectionNames.Add(migrationPackageName);
                        }
                    }
                }
            }
            else if (!migrationPackage && File.Exists(_snapshotsXMLFilePath))
            {
                _snapshotsXML = new XmlDocument();
                _snapshotsXML.XmlResolver = null;
                _snapshotsXML.Load(_snapshotsXMLFilePath);
                if (_snapshotsXML.DocumentElement != null)
                {
                    foreach (XmlNode connectionNode in _snapshotsXML.DocumentElement.SelectNodes("*"))
                    {
                        // Get the change attribute name
                        string name = string.Empty;
                        XmlAttribute att;

                        
                        att = (XmlAttribute)connectionNode.Attributes.GetNamedItem("SnapshotName");
                        if (att != null)
                        {
                            // Get the name 
                            name = att.Value;
                        }

                       
                        if (!string.IsNullOrEmpty(name))
                        {
                            this._connectionNames.Add(name);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delete the snapshot
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The trial check runs first, so an expired trial blocks deletion before the selection
            // is even looked at.
            if (Utils.IsTrialExpired())
            {
                MessageBox.Show("Snapshot functionality limited in Lite version");
                return;
            }

            if (string.IsNullOrEmpty(_selectedConnection))
            {
                MessageBox.Show("Please select a " + ((_migrationPackage) ? "migration package" : "snapshot"));
                return;
            }

            // Nothing is deleted unless the user answers Yes; any other answer leaves the window
            // open.
            if (MessageBox.Show("Are you sure you want to delete the " + ((_migrationPackage) ? "migration package " : "snapshot ") + _selectedConnection + "?", "Delete",
                MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try{
                    if (_migrationPackage)
                    {
                        // Removes the first index entry whose name matches exactly, case included,
                        // and then deletes the package file that entry points to.
                        MigrationPackage.Delete(_selectedConnection);

                        MessageBox.Show("Migration Package deleted successfully");

                        // && binds tighter than ||, so the tree is cleared when the tree and its
                        // items exist and either the source or the destination connection has the
                        // deleted name, ignoring case, and is a migration package connection. For
                        // example, deleting "Q1" while the source is a package connection named
                        // "q1" clears the tree.
                        if (_mainWindow.AllObjectsTreeItem != null && _mainWindow.AllObjectsTreeItem.TreeItems != null &&
                            (_mainWindow.SourceConnection != null && _mainWindow.SourceConnection.Name.ToLower() == _selectedConnection.ToLower() && _mainWindow.SourceConnection is MigrationPackageConnection ||
                            _mainWindow.DestinationConnection != null && _mainWindow.DestinationConnection.Name.ToLower() == _selectedConnection.ToLower() && _mainWindow.DestinationConnection is MigrationPackageConnection))
                        {
                            _mainWindow.AllObjectsTreeItem.TreeItems.Clear();
                        }
                    }
                    else if (!_migrationPackage)
                    {
                        Snapshot.Delete(_selectedConnection);

                        MessageBox.Show("Snapshot deleted successfully");

                        // Same test as for packages, but only snapshot connections count, so a
                        // package connection with the same name leaves the tree alone.
                        if (_mainWindow.AllObjectsTreeItem != null && _mainWindow.AllObjectsTreeItem.TreeItems != null && 
                            (_mainWindow.SourceConnection != null &&  _mainWindow.SourceConnection.Name.ToLower() == _selectedConnection.ToLower() && _mainWindow.SourceConnection is SnapshotConnection ||
                            _mainWindow.DestinationConnection != null && _mainWindow.DestinationConnection.Name.ToLower() == _selectedConnection.ToLower() && _mainWindow.DestinationConnection is SnapshotConnection))
                        {
                            _mainWindow.AllObjectsTreeItem.TreeItems.Clear();
                        }
                    }

                    // Reached only when the deletion and the tree check did not throw; true
                    // reports success to the code that showed the dialog.
                    this.DialogResult = true;
                    this.Close();
                }
                catch (Exception exception)
                {
                    // Any failure is logged and shown, and the window stays open so another
                    // attempt or another item can be chosen.
                    Log.WriteToErrorLog(exception);
                    MessageBox.Show(exception.Message);
                }
            }
        }
    }
}
