/*
 * Runs the migration dialog, which edits the main window's shared MigrationProfile and then
 * migrates the selected tree items to the target connection, either directly or into a migration
 * package file. When the window loads, GetProfileSettings copies profile values from the user
 * settings into the controls. SetProfileSettings writes the controls back to the profile before
 * each migration, preview or settings save. Migrate checks the selection and the trial, asks about
 * View Data warnings, gathers cube dimensionality warnings and asks for confirmation. It then runs
 * the profile's Migrate and either loads the produced package or refreshes object statuses. Saved
 * settings are the profile serialized with DataContractSerializer to a .cms file, whose location
 * is remembered for the next plain Save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.Serialization;
using Microsoft.Win32;
using System.Windows.Forms;
using CbtHook;

// ENH 369687 - All Timestamps 
namespace RendaTro
{
    /// <summary>
    /// Interaction logic for MigrateWindow.xaml
    /// </summary>
    public partial class MigrateWindow : Window, INotifyPropertyChanged
    {
        #region Private Variables
        /// <summary>
        /// Owner of MigrationProfile, the object tree and the connections, all of which this dialog
        /// reads and changes.
        /// </summary>
        MainWindow _mainWindow;
        /// <summary>
        /// Root of the items to migrate; SetProfileSettings replaces it with the whole tree unless
        /// the selection is Highlighted or Selected.
        /// </summary>
        TreeItem _rootTreeItem;
        /// <summary>
        /// Target connection; its name labels the target radio and seeds the package name, and a
        /// SnapshotConnection target blocks direct migration.
        /// </summary>
        Connection _toConnection;
        /// <summary>
        /// Optional source connection, null unless the caller passes one, handed unchanged to
        /// MigrationProfile.Migrate.
        /// </summary>
        Connection _fromConnection;
        /// <summary>
        /// Last loaded or saved settings file name; empty or null makes Save open the file dialog.
        /// </summary>
        string _lastFilename;
        /// <summary>
        /// Folder of the last loaded or saved settings file, paired with _lastFilename.
        /// </summary>
        string _lastDirectory;
        #endregion

        #region Event Handling
        /// <summary>
        /// Raised only through NotifyPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor for the Migrate window.
        /// </summary>
        /// <param name="mainWindow">The MainWindow object.</param>
        /// <param name="rootTreeItem">The current TreeItem object.</param>
        /// <param name="toConnection">The connection to migrate to.</param>
        /// <param name="fromConnection">The connection to migrate from.</param>
        public MigrateWindow(MainWindow mainWindow, TreeItem rootTreeItem, Connection toConnection, Connection fromConnection=null)
        {
            _mainWindow = mainWindow;
            _toConnection = toConnection;
            _fromConnection = fromConnection;
            _rootTreeItem = rootTreeItem;
            this.Owner = mainWindow;
            // Bindings in the XAML resolve against the main window, not this dialog.
            this.DataContext = _mainWindow;
            // Subscribed before InitializeComponent; the handler runs once the controls exist, so
            // GetProfileSettings can set them.
            Loaded += MigrateWindow_Loaded;

            InitializeComponent();
        }
        #endregion

        #region Main Events
        private void MigrateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // ENH 369521 - Copy Applications from one server to another
            _mainWindow.MigrationProfile.IncludeApplicationContent = Properties.Settings.Default.ApplicationContent;
            // Forced on each load whatever the user setting holds.
            _mainWindow.MigrationProfile.IncludeAttributeValues = true; //migration always needs to create alias dims - only setting is saved locally 
            _mainWindow.MigrationProfile.IncludeControlObjects = Properties.Settings.Default.DisplayControlObjects;
            _mainWindow.MigrationProfile.OutputToMigrationPackageFile = Properties.Settings.Default.OutputToMigrationPackageFile;
            // For a target named "Prod" this gives "Prod Migration Package".
            _mainWindow.MigrationProfile.MigrationPackageName = _toConnection.Name + " Migration Package";
            _mainWindow.MigrationProfile.MigrationPackageDirectory = Properties.Settings.Default.DefaultMigrationPackageDirectory; 
            // Must follow the assignments above so the controls show the values just taken from
            // the user settings.
            GetProfileSettings();
        }

        /// <summary>
        /// Invoker for PropertyChanged event.
        /// </summary>
        /// <param name="info">The property name.</param>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Cancel button has been clicked so we set up the return value for the dialog and close.
        /// </summary>
        /// <param name="sender">The HE object that sent this event.</param>
        /// <param name="e">Information associated with the mouse button event.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on the modal window closes it with a false result.
            this.DialogResult = false;
        }

        /// <summary>
        /// Ok button has been clicked so we set up the return value for the dialog and close.
        /// </summary>
        /// <param name="sender">The HE object that sent this event.</param>
        /// <param name="e">Information associated with the mouse button event.</param>
        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            Migrate();
        }

        /// <summary>
        /// With preview set, passes true to the profile's Migrate and skips the View Data prompts,
        /// the confirmation, package loading and closing, so the window stays open. Without it, the
        /// method confirms, migrates, post-processes and then closes the window whatever the
        /// outcome.
        /// </summary>
        public void Migrate(bool preview = false)
        {
            // don't allow migration with no export objects selected 
            if ((bool)!AllRB.IsChecked && (bool)!CheckedRB.IsChecked && (bool)!CustomRB.IsChecked && (bool)!HighlightedRB.IsChecked)
            {
                // Returns before anything is written to the profile.
                System.Windows.MessageBox.Show("You must select one or more objects to include in the migration.", "Information");
                return;
            }

            // Runs before any migration work, so MigrateSelection and the include flags read by
            // IsIncludedInExport below match the controls.
            SetProfileSettings();
            if(Utils.IsTrialExpired())
            {
                System.Windows.MessageBox.Show("Feature not available in lite version", "Information");
                // Ends the dialog without migrating; the window is also closed at the end of the
                // method when this is not a preview.
                this.DialogResult = false;
            }
            else {
                try
                {
                    if(preview)
                        _mainWindow.MigrationProfile.Migrate(_rootTreeItem, _toConnection == _mainWindow.SourceConnection, _toConnection, _fromConnection, true);
                    else
                    {
                        // Suppress warnings for dimensionality migration, confirm instead at start of process.
                        var suppressWarnings = false;
                        // Visits every View Data item under the full tree that the current
                        // selection includes in the export, not only items under _rootTreeItem.
                        foreach (var viewDataTreeItem in _mainWindow.AllObjectsTreeItem.FindChildTreeItemsByObjectType(ObjectType.ViewData, true).Where(p => p.IsIncludedInExport(_mainWindow.MigrationProfile.MigrateSelection, _mainWindow.MigrationProfile)))
                        {
                            // Ticking "Apply to all" sets suppressWarnings through the out
                            // parameter, so the remaining items are still looped over but never
                            // prompt.
                            if (!suppressWarnings)
                            {
                                string warningMessage = viewDataTreeItem.SourceStatusWarning;
                                // Adds a newline only when a source warning exists: source "A" and
                                // destination "B" give "A", newline, "B"; an empty source gives
                                // just "B".
                                warningMessage += !string.IsNullOrEmpty(warningMessage) ? Environment.NewLine : string.Empty;
                                warningMessage += viewDataTreeItem.DestinationStatusWarning;

                                if (!string.IsNullOrEmpty(warningMessage))
                                {
                                    if (new MessageBoxEx().Show(System.Windows.Forms.DialogResult.OK, "Apply to all View Data objects", warningMessage, "View Data Migrate", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, out suppressWarnings) == System.Windows.Forms.DialogResult.Cancel)
                                    {
                                        // A Cancel on any prompt stops the loop; the false result
                                        // also skips the confirmation and migration below.
                                        this.DialogResult = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (this.DialogResult != false)
                        {
                            List<string> migrateWarnings = new List<string>();
                            // Recursive migrate to get decendants warnings
                            _mainWindow.MigrationProfile.PopulateCompareDefnsRecursive(_rootTreeItem, _mainWindow.MigrationProfile.MigrateSelection);
                            migrateWarnings = GetMigrateWarningsRecursive(_rootTreeItem);

                            // No is the default button, so pressing Enter does not start the
                            // migration.
                            if (System.Windows.MessageBox.Show(BuildConfirmationMessage(migrateWarnings), "Migrate", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                            {
                                // The second argument is true when the target is the main window's
                                // source connection.
                                _mainWindow.MigrationProfile.Migrate(_rootTreeItem, _toConnection == _mainWindow.SourceConnection, _toConnection, _fromConnection, false);
                            }
                            else
                                this.DialogResult = false;
                        }
                    }

                    // Only a real migration that was neither cancelled nor refused reaches this
                    // post-processing.
                    if (!preview && this.DialogResult != false)
                    {
                        if (_mainWindow.MigrationProfile.OutputToMigrationPackageFile)
                        {
                            try
                            {
                                // The success message appears only when LoadMigrationPackage
                                // returns true; a false return shows nothing but still sets the
                                // true result below.
                                if (_mainWindow.LoadMigrationPackage(_mainWindow.MigrationProfile.MigrationPackageFilename, unpackFiles: true, removeExisting: true))
                                    System.Windows.MessageBox.Show("Migration Package saved and loaded", "Migration Package");
                            }
                            catch (Exception ex)
                            {
                                Log.WriteToErrorLog(ex);
                                // The wrapped exception reaches the outer catch, which logs it
                                // again and shows "Migration failed" with its message.
                                throw new Exception("Migration Package creation failed", ex);
                            }
                        }
                        else
                        {
                            // UpdateConnectionObjectStatuses returns a set of tree items, and each
                            // one is removed from its parent's children.
                            var newTreeItems = _mainWindow.AllObjectsTreeItem.UpdateConnectionObjectStatuses(true);
                            foreach (var treeItem in newTreeItems)
                                treeItem.ParentTreeItem.TreeItems.Remove(treeItem);
                        }

                        this.DialogResult = true;
                    }
                }
                catch(Exception ex)
                {
                    // Handles any failure here, including the package error. DialogResult keeps
                    // whatever value it had, and the window still closes below unless this is a
                    // preview.
                    Log.WriteToErrorLog(ex);
                    System.Windows.MessageBox.Show("Migration failed." + Environment.NewLine + Utils.GetExceptionMessage(ex), "Migration" );
                }

            }
            if(!preview)
                Close();
        }

        /// <summary>
        /// Walks depth first, adding a node's own warnings before those of its children. Children
        /// are visited even when their parent is excluded, and exceptions reach Migrate's catch.
        /// Returns an empty list when no item qualifies.
        /// </summary>
        private List<string> GetMigrateWarningsRecursive(TreeItem treeItem)
        {
            List<string> migrateWarnings = new List<string>();
            try
            {
                if (treeItem.IsIncludedInExport(_mainWindow.MigrationProfile.MigrateSelection, _mainWindow.MigrationProfile))
                {

                    // Only included cubes with Copy action whose destination already exists on a
                    // TM1Server produce dimensionality warnings.
                    if (treeItem.Object == ObjectType.Cube && treeItem.MigrateAction == MigrateActionType.Copy && treeItem.DestinationStatus != Status.New && treeItem.DestinationServer != null && treeItem.DestinationServer is TM1Server)
                    {
                        //Get dimensionality changes for warning if required
                        migrateWarnings.AddRange(treeItem.GetDimensionalityMigrateWarnings(false));
                    }
                }
                if (treeItem.TreeItems != null)
                {
                    foreach (var childTreeItem in treeItem.TreeItems)
                        migrateWarnings.AddRange(GetMigrateWarningsRecursive(childTreeItem));
                }
            }
            catch (Exception)
            {
                throw;
            }
            return migrateWarnings;
        }

        /// <summary>
        /// Two warnings "W1" and "W2" give "Warning:", "W1", "W2", a blank line and then the
        /// question, each on its own line. A null or empty list gives the question alone.
        /// </summary>
        private string BuildConfirmationMessage(List<string>migrateWarnings)
        {
            string warnings = string.Empty;
            if (migrateWarnings != null && migrateWarnings.Count > 0)
            {
                warnings = "Warning:" + Environment.NewLine;
                foreach (var warning in migrateWarnings)
                    warnings += warning + Environment.NewLine;
                warnings += Environment.NewLine; 
            }
            warnings += "Are you sure you want to migrate the selected object(s)?";
            return warnings;
        }

        private string GetProcessMigrationWarning()
        {
            // Fixed text: one sentence, a blank line, then two suggested workarounds on separate
            // lines.
            return "This version of TM1 does not support migration of TI process parameter types and may cause scripts to fail upon execution. Possible workarounds: " + Environment.NewLine + Environment.NewLine +
                    "Update TI processes manually after migration." + Environment.NewLine +
                    "Migrate processes using the TM1 Native API connection method.";
        }


            /// <summary>
            /// Loads the migration.
            /// </summary>
            /// <param name="sender">The HE object that sent this event.</param>
            /// <param name="e">Information associated with the mouse button event.</param>
        private void LoadSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // The returned path is split and remembered so a later plain Save writes to the same
            // file. GetProfileSettings then refreshes the controls from MigrationProfile.
            var filename = _mainWindow.LoadMigrationSettings();
            _lastDirectory = Path.GetDirectoryName(filename);
            _lastFilename = Path.GetFileName(filename);
            GetProfileSettings();
        }

        /// <summary>
        /// Get profile settings
        /// </summary>
        private void GetProfileSettings()
        {
            // Labels the target radio with the target connection's name.
            ConnectionRadio.Content = new TextBlock(new Run(_toConnection.Name));
            // Maps MigrateSelection onto the radios. None and any unlisted value check no radio
            // here.
            if(_mainWindow.MigrationProfile.MigrateSelection == SelectionType.All)
                AllRB.IsChecked = true;
            else if (_mainWindow.MigrationProfile.MigrateSelection == SelectionType.Checked)
            {
                // A stored Checked or Highlighted selection whose radio is disabled falls back to
                // None, so Migrate refuses to run until the user picks another option.
                if (CheckedRB.IsEnabled)
                    CheckedRB.IsChecked = true;
                else
                    _mainWindow.MigrationProfile.MigrateSelection = SelectionType.None;
            }
            else if (_mainWindow.MigrationProfile.MigrateSelection == SelectionType.Custom)
                CustomRB.IsChecked = true;
            else if (_mainWindow.MigrationProfile.MigrateSelection == SelectionType.Highlighted)
            {
                if (HighlightedRB.IsEnabled)
                    HighlightedRB.IsChecked = true;
                else
                    _mainWindow.MigrationProfile.MigrateSelection = SelectionType.None;
            }
            // The object type boxes are loaded only for Custom; otherwise they keep their current
            // state.
            if (_mainWindow.MigrationProfile.MigrateSelection == SelectionType.Custom)
            {
                IncludeApplications.IsChecked = _mainWindow.MigrationProfile.IncludeApplications;
                IncludeAttributes.IsChecked = _mainWindow.MigrationProfile.IncludeAttributes;
                IncludeChores.IsChecked = _mainWindow.MigrationProfile.IncludeChores;
                IncludeCubes.IsChecked = _mainWindow.MigrationProfile.IncludeCubes;
                IncludeDimensions.IsChecked = _mainWindow.MigrationProfile.IncludeDimensions;
                IncludeMembers.IsChecked = _mainWindow.MigrationProfile.IncludeMembers;
                IncludeProcesses.IsChecked = _mainWindow.MigrationProfile.IncludeProcesses;
                IncludeRules.IsChecked = _mainWindow.MigrationProfile.IncludeRules;
                IncludeSubsets.IsChecked = _mainWindow.MigrationProfile.IncludeSubsets;
                IncludeViews.IsChecked = _mainWindow.MigrationProfile.IncludeViews;
                IncludeViewData.IsChecked = _mainWindow.MigrationProfile.IncludeViewData;
            }

            // Checking this radio fires MigrationPackageRadio_Checked, which shows the package tab
            // and re-enables Finish.
            MigrationPackageRadio.IsChecked = _mainWindow.MigrationProfile.OutputToMigrationPackageFile;
            MigrationPackageNameTextBox.Text = _mainWindow.MigrationProfile.MigrationPackageName; 
            MigrationPackageDirectoryTextBox.Text = _mainWindow.MigrationProfile.MigrationPackageDirectory;
            AppendDateTime.IsChecked = _mainWindow.MigrationProfile.AppendDateTime;

            // Finish is disabled here for a direct migration to a snapshot target. Choosing package
            // output re-enables it.
            if(!_mainWindow.MigrationProfile.OutputToMigrationPackageFile && _toConnection is SnapshotConnection)
            {
                FinishButton.IsEnabled = false;
                FinishButton.ToolTip = "Cannot migrate to a snapshot connection"; 
            }

        }
        #endregion

        #region Command Events

        /// <summary>
        /// Save the migration.
        /// </summary>
        /// <param name="sender">The HE object that sent this event.</param>
        /// <param name="e">Information associated with the mouse button event.</param>
        private void SaveSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // On first use both values are null, so this behaves like Save As.
            SaveMigrationSettings(_lastDirectory, _lastFilename);
        }

        /// <summary>
        /// Save As the migration
        /// </summary>
        /// <param name="sender">The HE object that sent this event.</param>
        /// <param name="e">Information associated with the mouse button event.</param>
        private void SaveSettingsAsButton_Click(object sender, RoutedEventArgs e)
        {
            // Null location forces the save dialog.
            SaveMigrationSettings( null, null);
        }

        private void SaveMigrationSettings(string directory, string filename)
        {
            if(Utils.IsTrialExpired())
            {
                System.Windows.MessageBox.Show("Migration features not available in Lite version");
                return;
            }
            // If either the folder or the name is empty, the user picks a file starting in
            // Documents; cancelling saves nothing and keeps the remembered location.
            if(String.IsNullOrEmpty(directory) || String.IsNullOrEmpty(filename))
            {
                // get filename to save package to 
                var fd = new Microsoft.Win32.SaveFileDialog();
                fd.Title = "Save Migration Settings";
                // Added when the user types a name without an extension.
                fd.DefaultExt = ".cms";
                fd.Filter = "RendaTro Migration Settings (*.cms)|*.cms|All Files (*.*)|(*.*)";
                fd.CheckFileExists = false;
                fd.CheckPathExists = true;
                fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (fd.ShowDialog() == false)
                    return;
                filename = fd.FileName;
            }
            else
                filename = Path.Combine(directory, filename);
            // Any failure below ends up here and is shown to the user rather than rethrown.
            try { 
            // set any changed options to profile 
            SetProfileSettings();

            try
            {
                // Removes any earlier file with that name before creating the new one.
                if (File.Exists(filename))
                    File.Delete(filename);
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                        try
                        {
                            // Prepared before serializing, as Migrate does before migrating.
                            _mainWindow.MigrationProfile.PopulateCompareDefnsRecursive(_rootTreeItem, _mainWindow.MigrationProfile.MigrateSelection);
                            // The profile is written as the Migration data contract type.
                            var serializer = new DataContractSerializer(typeof(Migration));
                            serializer.WriteObject(fs, _mainWindow.MigrationProfile);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteToErrorLog(ex);
                            // This message becomes the inner exception of the one raised just
                            // below, so the user sees both.
                            throw new Exception("Error occurred while saving migration settings.", ex);
                        }
                }
            }
            catch(Exception ex)
            {
                Log.WriteToErrorLog(ex);
                // Wraps every failure in this block, including the one above. The outer catch then
                // shows this message, then "Error occurred while saving migration settings.", then
                // the underlying error's message.
                throw new Exception("Unable to create migration settings. Check filename or directory and try again.", ex);
            }
            // Updated only after a successful write, so the next Save overwrites this same file.
            _lastDirectory = Path.GetDirectoryName(filename);
            _lastFilename = Path.GetFileName(filename);
        }
        catch (Exception ex)
        {
            Log.WriteToErrorLog(ex);
            string message = ex.Message;
            // Shows at most two inner levels; deeper exceptions appear only in the error log.
            if (ex.InnerException != null)
            {
                message += "\n\nError Details:\n   " + ex.InnerException.Message;
                if (ex.InnerException.InnerException != null)
                    message += "\n   " + ex.InnerException.InnerException.Message;
            }
            System.Windows.MessageBox.Show(message, "Error");
        }
        }

        /// <summary>
        /// Update migration profile from window 
        /// </summary>
        private void SetProfileSettings()
        {
            // The first checked radio wins. With none checked, MigrateSelection keeps its previous
            // value.
            if ((bool)AllRB.IsChecked)
                _mainWindow.MigrationProfile.MigrateSelection = SelectionType.All;
            else if ((bool)CheckedRB.IsChecked)
                _mainWindow.MigrationProfile.MigrateSelection = SelectionType.Checked;
            else if ((bool)CustomRB.IsChecked)
                _mainWindow.MigrationProfile.MigrateSelection = SelectionType.Custom;
            else if ((bool)HighlightedRB.IsChecked)
                _mainWindow.MigrationProfile.MigrateSelection = SelectionType.Highlighted;
            // For every other selection the whole tree becomes the root, and that lasts for the
            // rest of this dialog's life.
            if (_mainWindow.MigrationProfile.MigrateSelection != SelectionType.Highlighted && _mainWindow.MigrationProfile.MigrateSelection != SelectionType.Selected)
                _rootTreeItem = _mainWindow.AllObjectsTreeItem;

            // Include flags are written only for Custom; other selections leave the stored flags
            // untouched.
            if (_mainWindow.MigrationProfile.MigrateSelection == SelectionType.Custom)
            {
                _mainWindow.MigrationProfile.IncludeApplications = (bool)IncludeApplications.IsChecked;
                _mainWindow.MigrationProfile.IncludeAttributes = (bool)IncludeAttributes.IsChecked;
                _mainWindow.MigrationProfile.IncludeChores = (bool)IncludeChores.IsChecked;
                _mainWindow.MigrationProfile.IncludeCubes = (bool)IncludeCubes.IsChecked;
                _mainWindow.MigrationProfile.IncludeDimensions = (bool)IncludeDimensions.IsChecked;
                _mainWindow.MigrationProfile.IncludeMembers = (bool)IncludeMembers.IsChecked;
                _mainWindow.MigrationProfile.IncludeProcesses = (bool)IncludeProcesses.IsChecked;
                _mainWindow.MigrationProfile.IncludeRules = (bool)IncludeRules.IsChecked;
                _mainWindow.MigrationProfile.IncludeSubsets = (bool)IncludeSubsets.IsChecked;
                _mainWindow.MigrationProfile.IncludeViews = (bool)IncludeViews.IsChecked;
                _mainWindow.MigrationProfile.IncludeViewData = (bool)IncludeViewData.IsChecked;
            }

            // Only the package radio updates the folder, name and timestamp option. Otherwise just
            // the output flag is cleared and the old package values stay in the profile.
            if ((bool)MigrationPackageRadio.IsChecked)
            {
                _mainWindow.MigrationProfile.OutputToMigrationPackageFile = true;
                _mainWindow.MigrationProfile.MigrationPackageDirectory = MigrationPackageDirectoryTextBox.Text;
                _mainWindow.MigrationProfile.MigrationPackageName = MigrationPackageNameTextBox.Text;
                _mainWindow.MigrationProfile.AppendDateTime = (bool)AppendDateTime.IsChecked;
            }
            else
                _mainWindow.MigrationProfile.OutputToMigrationPackageFile = false;

        }

        private void PreviewButton_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open after a preview, so settings can be changed and previewed
            // again.
            Migrate(preview: true);
        }

        private void BrowseSnapshotDirectoryButton_Click(object sender, RoutedEventArgs e)
        {
            var fileDialog = new FolderBrowserDialog();
            // Opens at the profile's current package folder.
            fileDialog.SelectedPath = _mainWindow.MigrationProfile.MigrationPackageDirectory;
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                MigrationPackageDirectoryTextBox.Text = _mainWindow.MigrationProfile.MigrationPackageDirectory = fileDialog.SelectedPath;
        }
        #endregion

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing on the first tab.
            if (TabControl.SelectedIndex > 0)
                TabControl.SelectedIndex = (TabControl.SelectedIndex - 1);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing on the last tab.
            if (TabControl.SelectedIndex < TabControl.Items.Count - 1)
                TabControl.SelectedIndex = (TabControl.SelectedIndex + 1); 
        }

        private void MigrationPackageCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            MigrationPackageWrapPanel.Visibility = Visibility.Visible;
        }

        private void MigrationPackageCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            MigrationPackageWrapPanel.Visibility = Visibility.Collapsed;
        }

        private void CustomRB_Checked(object sender, RoutedEventArgs e)
        {
            // The object type boxes can be edited only while Custom is selected.
            ObjectTypeGroupBox.IsEnabled = true;
        }

        private void CustomRB_Unchecked(object sender, RoutedEventArgs e)
        {
            ObjectTypeGroupBox.IsEnabled = false; 
        }

        private void MigrationPackageRadio_Checked(object sender, RoutedEventArgs e)
        {
            // Package output adds the package tab and the Back and Next buttons for moving to it.
            MigrationPackageTabItem.Visibility = Visibility.Visible;
            BackButton.Visibility = Visibility.Visible;
            NextButton.Visibility = Visibility.Visible;
            // Clears the snapshot block set by GetProfileSettings or
            // MigrationPackageRadio_Unchecked, since package output to a snapshot target is
            // allowed.
            FinishButton.IsEnabled = true;
            FinishButton.ToolTip = null;
        }

        private void MigrationPackageRadio_Unchecked(object sender, RoutedEventArgs e)
        {
            MigrationPackageTabItem.Visibility = Visibility.Collapsed;
            BackButton.Visibility = Visibility.Collapsed;
            NextButton.Visibility = Visibility.Collapsed;
            // Finish is disabled again only for a snapshot target; for other targets it is left as
            // it was.
            if (_toConnection is SnapshotConnection)
            {
                FinishButton.IsEnabled = false;
                FinishButton.ToolTip = "Cannot migrate to a snapshot connection";
            }
        }
    }
}
