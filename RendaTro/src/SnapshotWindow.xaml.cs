/*
 * A wizard-style dialog that edits the main window's shared snapshot profile and then saves a
 * snapshot or the profile's settings. All settings live in `_mainWindow.SnapshotProfile`:
 * `GetProfileSettings` copies the profile into the controls, and `SetProfileSettings` copies the
 * controls back into it. On load, a few profile flags are reset from application settings before
 * the controls are filled. Finish validates the inputs, pushes them into the profile and calls its
 * `Save` with a tree root. The settings buttons serialize the same profile to a file and remember
 * its path for the next plain Save.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.Serialization;
using Forms = System.Windows.Forms;
using System.IO;
using static RendaTro.Log;

namespace RendaTro
{
    public partial class SnapshotWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The main window owns the `SnapshotProfile` that every handler here reads and writes, so
        /// changes made in this dialog persist on the main window after it closes.
        /// </summary>
        MainWindow _mainWindow;
        /// <summary>
        /// The tree root passed to `SnapshotProfile.Save`; `SetProfileSettings` replaces it with
        /// the main window's full tree unless the selection is Highlighted.
        /// </summary>
        private TreeItem _rootTreeItem;
        private Connections _connections;
        /// <summary>
        /// Set after a settings load or a successful settings save, and reused by Save Settings to
        /// skip the file dialog; after a save it holds a full path, after a load only a file name.
        /// </summary>
        private string _lastFilename;
        private string _lastDirectory;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// `selectedConnection`, when given, replaces the profile's connection before the controls
        /// are built, so it is the one shown in the combo box.
        /// </summary>
        public SnapshotWindow(MainWindow mainWindow, Connections connections, TreeItem rootTreeItem, Connection selectedConnection = null)
        {
            _mainWindow = mainWindow;
            _connections = connections;
            _rootTreeItem = rootTreeItem;
            Owner = _mainWindow;

            // Any bindings in the window's markup resolve against the main window, not against
            // this dialog.
            DataContext = _mainWindow;
            if (selectedConnection != null) _mainWindow.SnapshotProfile.SelectedConnection = selectedConnection;

            InitializeComponent();

            // Only the connections whose names match the main window's source or destination
            // connection are offered; one not chosen offers none.
            ConnectionsComboBox.ItemsSource = _connections.Items.Where(x => x.Name == _mainWindow.SourceConnection?.Name || x.Name == _mainWindow.DestinationConnection?.Name);
            // The combo box text matters beyond display, because `SetProfileSettings` looks the
            // connection up by this text.
            if (_mainWindow.SnapshotProfile.SelectedConnection != null) ConnectionsComboBox.Text = _mainWindow.SnapshotProfile.SelectedConnection.Name;
        }

        /// <summary>
        /// Runs on each load, overriding these four profile flags before the controls are filled,
        /// so values for them from an earlier profile do not carry over.
        /// </summary>
        private void SnapshotWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _mainWindow.SnapshotProfile.IncludeApplicationContent = Properties.Settings.Default.ApplicationContent;
            _mainWindow.SnapshotProfile.IncludeAttributeValues = true;
            _mainWindow.SnapshotProfile.IncludeControlObjects = Properties.Settings.Default.DisplayControlObjects;
            _mainWindow.SnapshotProfile.AppendDateTime = true;
            GetProfileSettings();
        }

        /// <summary>
        /// Raises `PropertyChanged` only when a handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Each failed check shows a message and returns with the window still open; only after all
        /// three pass are the controls copied into the profile.
        /// </summary>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConnectionsComboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a connection.", "Snapshot");
                return;
            }

            if (string.IsNullOrEmpty(SnapshotDirectory.Text))
            {
                MessageBox.Show("Please provide a directory to save the snapshot to.", "Snapshot");
                return;
            }

            if (string.IsNullOrEmpty(SnapshotName.Text))
            {
                MessageBox.Show("Please provide a snapshot name", "Snapshot");
                return;
            }

            SetProfileSettings();

            // don't run for trial version
            if (Utils.IsTrialExpired())
            {
                MessageBox.Show("Feature not available in lite version", "Information");
                this.DialogResult = false;
            }
            else
            {
                try
                {
                    _mainWindow.SnapshotProfile.Save(_rootTreeItem);
                    // A true result is reported only when the save produced compare definitions
                    // and set no error flag; otherwise the window still closes below without a
                    // true result.
                    if (_mainWindow.SnapshotProfile.CompareDefns != null && !_mainWindow.SnapshotProfile.IsError) this.DialogResult = true;
                }
                catch (Exception ex)
                {
                    // A failed save is logged and shown, and the window still closes at the end.
                    WriteToErrorLog(ex);
                    MessageBox.Show("Snapshot save failed." + Environment.NewLine + Utils.GetExceptionMessage(ex), "Save snapshot");
                }
            }
            Close();
        }

        /// <summary>
        /// Copies the controls into the shared profile; used both before a snapshot save and before
        /// writing the settings file.
        /// </summary>
        private void SetProfileSettings()
        {
            // `First` picks the first connection whose name equals the combo text and throws
            // `InvalidOperationException` when none matches.
            _mainWindow.SnapshotProfile.SelectedConnection = _connections.Items.First(connection => connection.Name == ConnectionsComboBox.Text);
            if (_mainWindow.SnapshotProfile.SelectedConnection == null) throw new Exception("Unable to set snapshot profile connection");

            _mainWindow.SnapshotProfile.Directory = SnapshotDirectory.Text;
            _mainWindow.SnapshotProfile.SnapshotName = SnapshotName.Text;
            // None stays in place when no radio button is checked.
            _mainWindow.SnapshotProfile.SnapshotSelection = SelectionType.None;
            if (AllRB.IsChecked == true) _mainWindow.SnapshotProfile.SnapshotSelection = SelectionType.All;
            else if (CheckedRB.IsChecked == true) _mainWindow.SnapshotProfile.SnapshotSelection = SelectionType.Checked;
            else if (CustomRB.IsChecked == true) _mainWindow.SnapshotProfile.SnapshotSelection = SelectionType.Custom;
            else if (HighlightedRB.IsChecked == true) _mainWindow.SnapshotProfile.SnapshotSelection = SelectionType.Highlighted;

            // Only Highlighted keeps the tree root given to the constructor; every other choice
            // snapshots the main window's full object tree.
            if (_mainWindow.SnapshotProfile.SnapshotSelection != SelectionType.Highlighted) _rootTreeItem = _mainWindow.AllObjectsTreeItem;

            // make sure all tree items have been processed
            if (_mainWindow.SnapshotProfile.SnapshotSelection == SelectionType.All || _mainWindow.SnapshotProfile.SnapshotSelection == SelectionType.Custom)
            {
                // When the main window has not built its tree yet, the profile's connection is
                // selected in its destination list and the tree is requested. The loop then blocks
                // the calling thread, polling once a second until `AllObjectsTreeItem` is set.
                if (_mainWindow.TreeListView.ItemsSource == null)
                {
                    if (_mainWindow.DestinationConnectionList.SelectedItem == null || _mainWindow.DestinationConnectionList.SelectedItem != _mainWindow.SnapshotProfile.SelectedConnection)
                    {
                        _mainWindow.DestinationConnectionList.SelectedItem = _mainWindow.SnapshotProfile.SelectedConnection;
                    }

                    _mainWindow.GetTreeItems(true);
                    while (_mainWindow.AllObjectsTreeItem == null) System.Threading.Thread.Sleep(1000);
                }
                _rootTreeItem = _mainWindow.AllObjectsTreeItem;
            }

            // The eleven object-type checkboxes are read only for Custom; for other selections the
            // profile's Include flags keep their earlier values.
            if (_mainWindow.SnapshotProfile.SnapshotSelection == SelectionType.Custom)
            {
                _mainWindow.SnapshotProfile.IncludeApplications = IncludeApplications.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeAttributes = IncludeAttributes.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeChores = IncludeChores.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeCubes = IncludeCubes.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeDimensions = IncludeDimensions.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeMembers = IncludeMembers.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeProcesses = IncludeProcesses.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeRules = IncludeRules.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeSubsets = IncludeSubsets.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeViews = IncludeViews.IsChecked == true;
                _mainWindow.SnapshotProfile.IncludeViewData = IncludeViewData.IsChecked == true;
            }

            // `IsChecked` is `bool?`, so comparing it with true turns an unset or indeterminate
            // box into false.
            _mainWindow.SnapshotProfile.AppendDateTime = AppendDateTime.IsChecked == true;
        }

        /// <summary>
        /// Copies the profile into the controls, the reverse of `SetProfileSettings`. The
        /// connection is set before the name so that the name-changing `SelectionChanged` handler
        /// cannot overwrite the stored snapshot name.
        /// </summary>
        private void GetProfileSettings()
        {
            if (_mainWindow.SnapshotProfile.SelectedConnection != null) ConnectionsComboBox.Text = _mainWindow.SnapshotProfile.SelectedConnection.Name;
            SnapshotDirectory.Text = _mainWindow.SnapshotProfile.Directory;
            SnapshotName.Text = _mainWindow.SnapshotProfile.SnapshotName;
            if (_mainWindow.SnapshotProfile.SnapshotSelection == SelectionType.All) AllRB.IsChecked = true;
            else if (_mainWindow.SnapshotProfile.SnapshotSelection == SelectionType.Checked)
            {
                // A stored Checked or Highlighted choice is honoured only if its radio button is
                // enabled. Otherwise, for example with Highlighted stored but that button
                // disabled, the profile drops to None and no button is checked.
                if (CheckedRB.IsEnabled)
                {
                    CheckedRB.IsChecked = true;
                }
                else _mainWindow.SnapshotProfile.SnapshotSelection = SelectionType.None;
            }
            else if (_mainWindow.SnapshotProfile.SnapshotSelection == SelectionType.Custom) CustomRB.IsChecked = true;
            else if (_mainWindow.SnapshotProfile.SnapshotSelection == SelectionType.Highlighted)
            {
                if (HighlightedRB.IsEnabled)
                {
                    HighlightedRB.IsChecked = true;
                }
                else _mainWindow.SnapshotProfile.SnapshotSelection = SelectionType.None;
            }

            // Checkbox states are restored only for Custom; for other selections the boxes keep
            // whatever they last showed.
            if (_mainWindow.SnapshotProfile.SnapshotSelection == SelectionType.Custom)
            {
                IncludeApplications.IsChecked = _mainWindow.SnapshotProfile.IncludeApplications;
                IncludeAttributes.IsChecked = _mainWindow.SnapshotProfile.IncludeAttributes;
                IncludeChores.IsChecked = _mainWindow.SnapshotProfile.IncludeChores;
                IncludeCubes.IsChecked = _mainWindow.SnapshotProfile.IncludeCubes;
                IncludeDimensions.IsChecked = _mainWindow.SnapshotProfile.IncludeDimensions;
                IncludeMembers.IsChecked = _mainWindow.SnapshotProfile.IncludeMembers;
                IncludeProcesses.IsChecked = _mainWindow.SnapshotProfile.IncludeProcesses;
                IncludeRules.IsChecked = _mainWindow.SnapshotProfile.IncludeRules;
                IncludeSubsets.IsChecked = _mainWindow.SnapshotProfile.IncludeSubsets;
                IncludeViews.IsChecked = _mainWindow.SnapshotProfile.IncludeViews;
                IncludeViewData.IsChecked = _mainWindow.SnapshotProfile.IncludeViewData;
            }

            AppendDateTime.IsChecked = _mainWindow.SnapshotProfile.AppendDateTime;
        }

        /// <summary>
        /// With a directory and a file name it writes straight there; if either is empty it asks
        /// for a path, starting in the given directory or the user's Personal folder.
        /// </summary>
        private void SaveSnapshotSettings(string directory, string filename)
        {
            if (String.IsNullOrEmpty(directory) || String.IsNullOrEmpty(filename))
            {
                // Open save as dialog
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                dialog.Title = "Save Snapshot Settings";
                dialog.DefaultExt = "csp";
                dialog.Filter = "RendaTro Snapshot Settings (*.csp)|*.csp|All Files (*.*)|*.*";
                dialog.CheckFileExists = false;
                dialog.CheckPathExists = true;

                // Display save settings dialog box
                if (String.IsNullOrEmpty(directory)) directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.InitialDirectory = directory;
                if (dialog.ShowDialog() == false) return;

                // Process save as dialog box results
                filename = dialog.FileName;
            }

            // Save the snapshot settings
            try
            {
                // `Path.Combine(@"C:\Snaps", "daily.csp")` gives `C:\Snaps\daily.csp`; when the
                // file name is already a full path, as from the dialog or an earlier save,
                // `Combine` returns it unchanged.
                filename = Path.Combine(directory, filename);
                SetProfileSettings();

                // Write snapshot settings to a file using data contract serializer
                try
                {
                    if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
                    // Any existing file is removed so the new stream starts empty.
                    if (File.Exists(filename)) File.Delete(filename);

                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                    {
                        // The profile is written as a `Snapshot` data contract, the same form that
                        // loading the settings reads back.
                        DataContractSerializer ser = new DataContractSerializer(typeof(Snapshot));
                        try
                        {
                            ser.WriteObject(fs, _mainWindow.SnapshotProfile);
                        }
                        catch (Exception ex)
                        {
                            WriteToErrorLog(ex);
                            // Wrapped errors reach the outer catch up to two levels deep, which is
                            // why it appends two levels of inner messages. A serializer failure,
                            // for example, shows "Unable to create snapshot settings…", then
                            // "Error occurred while saving…", then the serializer's own message.
                            throw new Exception("Error occurred while saving snapshot settings.", ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteToErrorLog(ex);
                    throw new Exception("Unable to create snapshot settings. Check filename or directory and try again.", ex);
                }
                // The path is remembered only after a successful write, so a failed save leaves
                // the previous one for Save Settings.
                _lastDirectory = directory;
                _lastFilename = filename;
            }
            catch (Exception ex)
            {
                WriteToErrorLog(ex);
                // Errors end here as a message box; nothing is rethrown to the button handler.
                string errorMessage = ex.Message;
                if (ex.InnerException != null)
                {
                    errorMessage += "\n\nError Details:\n   " + ex.InnerException.Message;
                    if (ex.InnerException.InnerException != null) errorMessage += "\n   " + ex.InnerException.InnerException.Message;
                }
                MessageBox.Show(errorMessage, "Error");
            }

        }

        private void ConnectionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Renames the snapshot after the chosen connection, replacing any typed name; choosing
            // "Prod" gives "Prod Snapshot". When no `Connection` is selected, it falls back to the
            // combo text.
            SnapshotName.Text = ((ConnectionsComboBox.SelectedItem as Connection)?.Name ?? ConnectionsComboBox.Text) + " Snapshot";
        }

        private void LoadSettingsButton_Click(object sender, RoutedEventArgs e)
        {       
            // don't run for trial version
            if (Utils.IsTrialExpired())
            {
                MessageBox.Show("Snapshot features not available in Lite version");
                return;
            }

            // The main window does the loading and returns the file's path, or an empty value when
            // nothing was loaded. The path is split here so a later Save Settings writes back to
            // the same file.
            string profilePathName = _mainWindow.LoadSnapshotSettings();
            if (!String.IsNullOrEmpty(profilePathName))
            {
                _lastDirectory = Path.GetDirectoryName(profilePathName);
                _lastFilename = Path.GetFileName(profilePathName);
                GetProfileSettings();
            }
        }

        private void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Before any load or save both values are null, so this acts like Save As and opens
            // the file dialog.
            SaveSnapshotSettings(_lastDirectory, _lastFilename);
        }

        private void SaveSettingsAsButton_Click(object sender, RoutedEventArgs e)
        {
            SaveSnapshotSettings(null, null);
        }

        private void CustomRB_Checked(object sender, RoutedEventArgs e)
        {
            // Object-type checkboxes are editable only while Custom is the chosen selection.
            ObjectTypeGroupBox.IsEnabled = true;
        }

        private void CustomRB_Unchecked(object sender, RoutedEventArgs e)
        {
            ObjectTypeGroupBox.IsEnabled = false;
        }

        private void BrowseSnapshotDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            Forms.FolderBrowserDialog dialog = new Forms.FolderBrowserDialog();

            // Starts browsing at the profile's directory; a chosen folder is written to both the
            // profile and the text box.
            dialog.SelectedPath = _mainWindow.SnapshotProfile.Directory;
            if (dialog.ShowDialog() == Forms.DialogResult.OK) SnapshotDirectory.Text = _mainWindow.SnapshotProfile.Directory = dialog.SelectedPath;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves back one tab, stopping at the first.
            if (TabControl.SelectedIndex > 0)
            {
                TabControl.SelectedIndex = TabControl.SelectedIndex - 1;
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward one tab, stopping at the last.
            if (TabControl.SelectedIndex < TabControl.Items.Count - 1)
            {
                TabControl.SelectedIndex = TabControl.SelectedIndex + 1;
            }
        }
    }
}
