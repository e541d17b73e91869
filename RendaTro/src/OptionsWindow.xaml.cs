/*
 * Loads the application settings into this options dialog's controls when it opens and writes them
 * back from the controls when the save button is clicked, persisting them with Settings.Save.
 * SetControls is the read side: the Loaded handler calls it, and so does the reset handler after
 * Options.SetDefaults. Button_Click is the write side, and it also applies the minimum worker
 * thread count to the process thread pool at once. The dialog result is true only when one of the
 * two display-count selections changed. The folder browse handlers only update text boxes, so
 * nothing they pick is stored until the save button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Forms;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : Window
    {
        public OptionsWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only the snapshot and migration package display selections set this flag; every
            // other setting is saved without marking the dialog dirty, and the flag becomes the
            // DialogResult the caller sees.
            bool bIsDirty = false;

            Properties.Settings.Default.DisplayControlObjects = DisplayCntrlObjsCheckBox.IsChecked.Value;
            Properties.Settings.Default.DisplayPrivateObjects = DisplayPrivateObjsCheckBox.IsChecked.Value;

            //  Set the Maximum Number of Members to Retrieve at Once
            // This method of retrieving the value of the ComboBoxControl avoids a conversion of the 
            // ContentControl object that is returned.  The Content Control 
            //      doesn't play nice with indirection, i.e. it doesn't like .ToString().Substring(1)
            // or any of its other methods and members.
            string strMaxMembersToProcess = "" + ((ContentControl)this.MaxMembersToProcess.SelectedValue).Name + "";
            // Each combo item is named with an underscore and then digits, so Substring(1) drops
            // the underscore: an item named "_500" gives "500", which parses to 500. Int32.Parse
            // throws FormatException if the remaining name is not a number.
            Properties.Settings.Default.MaxMembersToProcess = Int32.Parse(strMaxMembersToProcess.Substring(1));

            // The setting holds the combo box's selected index, not a count, so it is compared
            // index to index.
            if (Properties.Settings.Default.NumSnapshotsToDisplay != this.NumSnapshotsToDisplay.SelectedIndex)
            {
                Properties.Settings.Default.NumSnapshotsToDisplay = this.NumSnapshotsToDisplay.SelectedIndex;
                bIsDirty = true;
            }

            string strSnapshotDir = SnapshotDirTextBox.Text;
            if (String.IsNullOrEmpty(strSnapshotDir))
            {
                // An empty box falls back to the user's Personal (Documents) folder; SetControls
                // applies the same fallback, so the stored and displayed values match.
                strSnapshotDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            Properties.Settings.Default.DefaultSnapshotDirectory = strSnapshotDir;

            Properties.Settings.Default.ApplicationAction = AppsCombo.Text;
            // ApplicationContent and SaveOnProcessCheckError are set to true on every save; no
            // control is read for them.
            Properties.Settings.Default.ApplicationContent = true;
            Properties.Settings.Default.ProcessAction = ProcessesCombo.Text;
            Properties.Settings.Default.SaveOnProcessCheckError = true;
            Properties.Settings.Default.ChoreAction = ChoresCombo.Text;
            Properties.Settings.Default.CubeAction = CubesCombo.Text;
            Properties.Settings.Default.ViewAction = ViewsCombo.Text;
            Properties.Settings.Default.DimensionAction = DimensionsCombo.Text;
            Properties.Settings.Default.ViewDataAction = ViewDataCombo.Text;
            Properties.Settings.Default.RuleAction = RulesCombo.Text;
            Properties.Settings.Default.AttributesAction = AttrsCombo.Text;
            Properties.Settings.Default.MembersAction = MembersCombo.Text;
            Properties.Settings.Default.SubsetAction = SubsetsCombo.Text;

            // Migration tab selections
            Properties.Settings.Default.RunServersParallel = this.RunServersParallelCheckBox.IsChecked.Value;
            Properties.Settings.Default.MigrateObjectsAsync = this.MigrateObjectsAsyncCheckBox.IsChecked.Value;
            Properties.Settings.Default.CompareObjectsAsync = this.CompareObjectsAsyncCheckBox.IsChecked.Value;
            Properties.Settings.Default.MigrationLoggingEnabled = MigrationLoggingEnabledCheckBox.IsChecked.Value;

            // Set the ThreadPool Thread Count
            int minWorkerThreads = 0, minIocpThreads = 0;
            // The current minimums are read so the IOCP minimum can be passed back unchanged and
            // the worker minimum can serve as the fallback.
            System.Threading.ThreadPool.GetMinThreads(out minWorkerThreads, out minIocpThreads);
            // Value is nullable, and a lifted comparison with null is false, so the separate null
            // test catches that case. For example, null or 0 keeps the current pool minimum, while
            // 8 stores 8.
            if (MinThreadsTextBox.Value <= 0 || MinThreadsTextBox.Value==null)
                {
                    Properties.Settings.Default.MinThreads = minWorkerThreads; // no valid value has been given
                }
            else
                {
                    Properties.Settings.Default.MinThreads = (int)MinThreadsTextBox.Value;
                }
            // This changes the running process's thread pool right away. SetMinThreads returns
            // false and changes nothing if the value is above the pool maximum, but the setting is
            // saved either way.
            System.Threading.ThreadPool.SetMinThreads(Properties.Settings.Default.MinThreads, minIocpThreads);


            if (Properties.Settings.Default.NumMigrationPackagesToDisplay != this.NumMigrationPackagesToDisplay.SelectedIndex)
            {
                Properties.Settings.Default.NumMigrationPackagesToDisplay = this.NumMigrationPackagesToDisplay.SelectedIndex;
                bIsDirty = true;
            }

            Properties.Settings.Default.OutputToMigrationPackageFile = this.MigrationPackageCheckBox.IsChecked.Value;

            string strMigrationPackageDir = MigrationPackageDirTextBox.Text;
            if (String.IsNullOrEmpty(strMigrationPackageDir))
            {
                strMigrationPackageDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            Properties.Settings.Default.DefaultMigrationPackageDirectory = strMigrationPackageDir;

            //  Required to Save Data to the config file
            Properties.Settings.Default.Save();

            // Setting DialogResult closes a window opened with ShowDialog, and it throws
            // InvalidOperationException if the window was opened with Show instead.
            this.DialogResult = bIsDirty;

            //  Close the dialog
            this.Close();
        }

        private void wndOptions_Loaded(object sender, RoutedEventArgs e)
        {
            SetControls();
        }


        /// <summary>
        /// Copies each stored setting into its control. Empty directories fall back to the Personal
        /// folder, and non-positive thread counts fall back to the pool's current minimum. Calling
        /// it again overwrites any edits not yet saved.
        /// </summary>
        private void SetControls()
        {
            // Display Comparision Options
            DisplayCntrlObjsCheckBox.IsChecked = Properties.Settings.Default.DisplayControlObjects;
            DisplayPrivateObjsCheckBox.IsChecked = Properties.Settings.Default.DisplayPrivateObjects;

            // The label changes only here, so a change made in the utility dialog shows up only
            // after SetControls runs again.
            lbFileComparisonUtility.Content = Properties.Settings.Default.FileComparisonUtility;

            // The custom format "#" prints nothing for zero, so 0 would become "_" rather than
            // "_0" and must be handled on its own.
            if (Properties.Settings.Default.MaxMembersToProcess == 0)
            {
                this.MaxMembersToProcess.SelectedItem = this.MaxMembersToProcess.FindName("_0");
            }
            else
            {
                // For example, 500 formats as "_500", which matches the naming that Button_Click
                // parses. FindName returns null when no element has that name, which leaves
                // nothing selected.
                this.MaxMembersToProcess.SelectedItem = this.MaxMembersToProcess.FindName(Properties.Settings.Default.MaxMembersToProcess.ToString("_#######"));
            }

            // Comparision Snapshot Options
            this.NumSnapshotsToDisplay.SelectedIndex = Properties.Settings.Default.NumSnapshotsToDisplay;
            // A stored index of -1 means no selection, so the first entry is used instead.
            if (this.NumSnapshotsToDisplay.SelectedIndex == -1) { this.NumSnapshotsToDisplay.SelectedIndex = 0; }
            String strSnapshotDir = Properties.Settings.Default.DefaultSnapshotDirectory;
            if (String.IsNullOrEmpty(strSnapshotDir))
            {
                strSnapshotDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            SnapshotDirTextBox.Text = strSnapshotDir;

            // Migration Options - Objects
            AppsCombo.Text = Properties.Settings.Default.ApplicationAction;
            ProcessesCombo.Text = Properties.Settings.Default.ProcessAction;
            ChoresCombo.Text = Properties.Settings.Default.ChoreAction;
            CubesCombo.Text = Properties.Settings.Default.CubeAction;
            ViewsCombo.Text = Properties.Settings.Default.ViewAction;
            DimensionsCombo.Text = Properties.Settings.Default.DimensionAction;
            ViewDataCombo.Text = Properties.Settings.Default.ViewDataAction;
            RulesCombo.Text = Properties.Settings.Default.RuleAction;
            AttrsCombo.Text = Properties.Settings.Default.AttributesAction;
            MembersCombo.Text = Properties.Settings.Default.MembersAction;
            SubsetsCombo.Text = Properties.Settings.Default.SubsetAction;

            // Migration Tab Options
            this.RunServersParallelCheckBox.IsChecked = Properties.Settings.Default.RunServersParallel;
            this.MigrateObjectsAsyncCheckBox.IsChecked = Properties.Settings.Default.MigrateObjectsAsync;
            this.CompareObjectsAsyncCheckBox.IsChecked = Properties.Settings.Default.CompareObjectsAsync;
            this.MigrationLoggingEnabledCheckBox.IsChecked = Properties.Settings.Default.MigrationLoggingEnabled;

            //  Set the Min Threads the RendaTro App can create when using Asych. migrate/compare methods.
            if (Properties.Settings.Default.MinThreads <= 0)
            {
                int minIocpThreads = 0, minWorkerThreads = 0;
                System.Threading.ThreadPool.GetMinThreads(out minWorkerThreads, out minIocpThreads);
                // With no positive value stored, the box shows the pool's current minimum, which
                // Button_Click then saves unchanged.
                MinThreadsTextBox.Value = minWorkerThreads;
            }
            else
            {
                MinThreadsTextBox.Value = Properties.Settings.Default.MinThreads;
            }

            // Migration Package Options
            this.NumMigrationPackagesToDisplay.SelectedIndex = Properties.Settings.Default.NumMigrationPackagesToDisplay;
            if (this.NumMigrationPackagesToDisplay.SelectedIndex == -1) { this.NumMigrationPackagesToDisplay.SelectedIndex = 0; }
        
            this.MigrationPackageCheckBox.IsChecked = Properties.Settings.Default.OutputToMigrationPackageFile;
        
        
            String strMigrationPackageDir = Properties.Settings.Default.DefaultMigrationPackageDirectory;
            if (String.IsNullOrEmpty(strMigrationPackageDir))
            {
                strMigrationPackageDir = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            this.MigrationPackageDirTextBox.Text = strMigrationPackageDir;
        }

        /// <summary>
        /// DialogResult here names the Windows Forms enum brought in by the using directive, not
        /// the window's bool property. The text box is updated only when OK is chosen.
        /// </summary>
        public void BrowseSnapshotDirectory_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderBrowserDlg = new FolderBrowserDialog();
            folderBrowserDlg.SelectedPath = this.SnapshotDirTextBox.Text;

            DialogResult result = folderBrowserDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.SnapshotDirTextBox.Text = folderBrowserDlg.SelectedPath;
            }
        }

        /// <summary>
        /// Asks for confirmation first. After Options.SetDefaults, SetControls reloads the controls
        /// so they show the reset values.
        /// </summary>
        private void ResetDefaults_Click(object sender, RoutedEventArgs e)
        {
            if (System.Windows.MessageBox.Show("Are you sure you want to reset all options to their default settings? This action cannot be undone.", "Replace Defaults", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                Options.SetDefaults();
                this.SetControls();
            }
        }


        /// <summary>
        /// Opens the Windows Forms utility dialog modally. Its result is not read, and the utility
        /// label here is not refreshed.
        /// </summary>
        private void UtilityButton_Click(object sender, RoutedEventArgs e)
        {
            FileComparisonUtilityConfigDialog flConfigDlg = new FileComparisonUtilityConfigDialog();

            // Position the window relative to the parent window.
            flConfigDlg.StartPosition = FormStartPosition.CenterParent;

            flConfigDlg.ShowDialog();
        }

        /// <summary>
        /// Works like the snapshot browse handler: it starts at the current text and replaces it
        /// only on OK.
        /// </summary>
        private void BrowseMigrationPackageDirectory_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderBrowserDlg = new FolderBrowserDialog();
            folderBrowserDlg.SelectedPath = this.MigrationPackageDirTextBox.Text;

            DialogResult result = folderBrowserDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.MigrationPackageDirTextBox.Text = folderBrowserDlg.SelectedPath;
            }
        }
    }

}
