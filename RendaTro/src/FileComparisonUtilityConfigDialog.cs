/*
 * Lets the user pick an external file comparison program and its command-line parameters, keep
 * them in application settings and try them out. The constructor fills the controls from the saved
 * settings, and the Load event then applies a preset when no path is stored. Picking a preset in
 * the combo box fills in the path, parameters, download link and parameter help. Save and Test
 * both write the settings, and Test then writes two temporary files and passes them to
 * Options.GetFileComparisonUtility. Cancel closes without writing, but a Test click before it has
 * already saved what was on screen.
 */
using RenneNia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RendaTro
{
    public class FileComparisonUtilityConfigDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button CancelButton2;
        private System.Windows.Forms.Button SaveButton;
        protected Button UtilityPathBrowseButton;
        private Button TestButton;
        protected Label ParameterDescriptionLabel;
        public TextBox CommandLineParametersTextbox;
        protected Label CommandLineParametersLabel;
        protected TextBox UtilityPathTextBox;
        private LinkLabel ExplanationLabel;
        private ComboBox DefaultComboBox;
        /// <summary>
        /// Shared by every browse; BrowseFolder sets all its options again each time, so one browse
        /// doesn't depend on settings left by an earlier call.
        /// </summary>
        private OpenFileDialog openFileDialog1;
        private LinkLabel DownloadLinkLabel;
        protected Label label1;
        protected Label label2;
        protected Label label3;
        protected Label DownloadLabel;

        /// <summary>
        /// Loads saved settings only after InitializeComponent, because the controls it fills do
        /// not exist before that.
        /// </summary>
        public FileComparisonUtilityConfigDialog()
        {
            InitializeComponent();

            LoadConfiguration();
        }

        private void LoadConfiguration()
        {
            // Starts empty; the link stays hidden until a preset selection puts a home page in its
            // text and shows it.
            DownloadLinkLabel.Text = string.Empty;
            // Set before the path and parameters. A name that matches an item selects it, and that
            // runs DefaultComboBox_SelectedIndexChanged, which puts that utility's default path
            // and parameters in the boxes; the saved ones then replace them.
            DefaultComboBox.Text = Properties.Settings.Default.FileComparisonUtility;
            UtilityPathTextBox.Text = Properties.Settings.Default.FileComparisonUtilityPath;
            CommandLineParametersTextbox.Text = Properties.Settings.Default.FileComparisonUtilityParameters;
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            // The settings are written before the dialog closes, so a caller that gets OK back
            // from ShowDialog can read them at once.
            SaveConfiguration();

            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void SaveConfiguration()
        {
            Properties.Settings.Default.FileComparisonUtilityPath = UtilityPathTextBox.Text;
            Properties.Settings.Default.FileComparisonUtilityParameters = CommandLineParametersTextbox.Text;
            Properties.Settings.Default.FileComparisonUtility = DefaultComboBox.Text;
            // Until Save runs, the three assignments above change the settings only in memory.
            Properties.Settings.Default.Save();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Nothing is written here, but a Test click made earlier in the same session has
            // already saved the values shown at that time.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

        private void TestButton_Click(object sender, EventArgs e)
        {
            // Saves first, so the stored settings hold the values on screen when the test launches
            // the utility.
            SaveConfiguration();

            TestUtility();
        }

        /// <summary>
        /// Writes two temporary files with different text, so each side of the comparison can be
        /// told apart. Any failure is logged and shown, never thrown.
        /// </summary>
        private void TestUtility()
        {
            try
            {
                string content = "If you see this text on the left side, the utility has been configured correctly. Congratulations!";
                string content2 = "If you see this text on the right side, the utility has been configured correctly. Congratulations!";
                // GetTempFileName creates an empty file on disk, and WriteAllText then overwrites
                // it.
                string leftFileName = Path.GetTempFileName();
                string rightFileName = Path.GetTempFileName();
                string leftDescription = "Left Side Test";
                string rightDescription = "Right Side Test";
                File.WriteAllText(leftFileName, content);
                File.WriteAllText(rightFileName, content2);

                // The paths go in left-then-right order to match their captions; an exception from
                // this call or from the file writes above lands in the catch below.
                Options.GetFileComparisonUtility(leftFileName, rightFileName, leftDescription, rightDescription);
            }
            catch (Exception ex)
            {
                // Logged with null as the second argument, then the exception message is shown
                // after a fixed hint about the path and parameters.
                Log.WriteToErrorLog(ex, null);
                MessageBox.Show("There was a problem launching the file comparison utility. Please review the utility path and command line parameters." + Environment.NewLine + "Error received: " + ex.Message, "File Comparison Utility Configuration");
            }
        }

        /// <summary>
        /// With no path yet, WinMerge is picked, and selecting it fills in its default path and
        /// parameters.
        /// </summary>
        private void FileComparisonUtilityConfigDialog_Load(object sender, EventArgs e)
        {
            // Load fires after the constructor has loaded the settings, so an empty saved path
            // overrides the saved combo choice and parameters; for example, a saved "[Custom]"
            // with no path comes up as the first preset, with its default parameters.
            if (string.IsNullOrEmpty(UtilityPathTextBox.Text) == true)
            {
                DefaultComboBox.Text = "WinMerge";
            }
        }

        private void UtilityPathBrowseButton_Click(object sender, EventArgs e)
        {
            // Passed by ref, so assigning textBox.Text inside BrowseFolder changes this same
            // control.
            BrowseFolder(ref UtilityPathTextBox);
        }

        /// <summary>
        /// Any exception, including GetFullPath rejecting a malformed path, is logged and shown
        /// instead of thrown.
        /// </summary>
        private void BrowseFolder(ref TextBox textBox)
        {
            try
            {
                openFileDialog1.Title = "Select File Comparison Utility Application...";
                openFileDialog1.Multiselect = false;
                // Browsing always starts in the folder from Utils.ProgramFilesx86, whatever was
                // picked last.
                openFileDialog1.InitialDirectory = Utils.ProgramFilesx86;
                openFileDialog1.DefaultExt = ".exe";
                openFileDialog1.CheckPathExists = true;
                // The dialog won't accept a name for a file that does not exist, so only an
                // existing file can reach the text box.
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.AddExtension = true;

                // With empty text, FileName keeps its last value, which at first is the
                // placeholder set in InitializeComponent.
                if (string.IsNullOrEmpty(textBox.Text) == false)
                {
                    // A relative path is resolved against the current directory before it seeds
                    // the dialog.
                    openFileDialog1.FileName = Path.GetFullPath(textBox.Text);
                }

                DialogResult dialogResult = openFileDialog1.ShowDialog();
                // Any other result, such as a cancel, leaves the text box unchanged.
                if (dialogResult == DialogResult.OK)
                {
                    textBox.Text = openFileDialog1.FileName;
                }
            }
            catch (System.Exception ex)
            {
                Log.WriteToErrorLog(ex, null);
                MessageBox.Show(ex.Message, "Browse Folder Exception");
            }
        }

        /// <summary>
        /// "[Custom]" and any typed name that matches no case clear the path and parameters.
        /// </summary>
        private void DefaultComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The match is exact and case-sensitive, so a name typed with different capitals falls
            // to the default case and clears the fields.
            switch ((sender as ComboBox).Text)
            {
                case "WinMerge":
                    SetWinMergeDefaultConfiguration();
                    break;

                case "ExamDiff":
                    SetExamDiffDefaultConfiguration();
                    break;

                case "BeyondCompare":
                    SetBeyondCompareDefaultConfiguration();
                    break;

                case "Notepad++":
                    SetNotepadPPDefaultConfiguration();
                    break;

                default:
                    ClearDefaultConfiguration();
                    break;
            }
        }

        /// <summary>
        /// Hides the download link and parameter help, since no known utility is selected.
        /// </summary>
        private void ClearDefaultConfiguration()
        {
            UtilityPathTextBox.Clear();
            CommandLineParametersTextbox.Clear();
            DownloadLabel.Visible = false;
            DownloadLinkLabel.Visible = false;
            ParameterDescriptionLabel.Visible = false;
        }

        /// <summary>
        /// Tries version 3 first and falls back to version 4. If neither exists, the path box keeps
        /// its current text, but the parameters and help are still replaced.
        /// </summary>
        private void SetBeyondCompareDefaultConfiguration()
        {
            string executablePath = Path.Combine(Utils.ProgramFilesx86, @"Beyond Compare 3\BCompare.exe");
            // The verbatim string doubles its quotes, so the stored value is /fv="Text Compare"
            // /solo, with the quoted value kept as one argument.
            string parameters = @"/fv=""Text Compare"" /solo";
            string homepage = @"http://www.scootersoftware.com/";

            // For example, with only version 4 installed, this check fails and the path is rebuilt
            // for version 4; the next check then finds it and fills the path box.
            if (File.Exists(executablePath) == false)
            {
                executablePath = Path.Combine(Utils.ProgramFilesx86, @"Beyond Compare 4\BCompare.exe");
            }

            if (File.Exists(executablePath) == true)
            {
                UtilityPathTextBox.Text = executablePath;
            }

            CommandLineParametersTextbox.Text = parameters;
            DownloadLinkLabel.Text = homepage;
            DownloadLabel.Visible = true;
            DownloadLinkLabel.Visible = true;

            // The whole label text is replaced on each selection, so switching presets never
            // stacks help lines from an earlier one.
            ParameterDescriptionLabel.Text = "Parameter Descriptions:" + Environment.NewLine + Environment.NewLine +
                "/fv        Specifies 'Text Compare' format for BeyondCompare." + Environment.NewLine +
                "/solo      Forces a new instance of BeyondCompare.";

            ParameterDescriptionLabel.Visible = true;
        }

        private void SetExamDiffDefaultConfiguration()
        {
            // Uses the Program Files folder, unlike the other utilities, which look under
            // Utils.ProgramFilesx86.
            string executablePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"ExamDiff Pro\ExamDiff.exe");
            string parameters = "/t /x /n /nh";
            string homepage = @"http://www.prestosoft.com/";

            // The path box changes only when the executable exists; the other defaults are always
            // applied.
            if (File.Exists(executablePath) == true)
            {
                UtilityPathTextBox.Text = executablePath;
            }

            CommandLineParametersTextbox.Text = parameters;
            DownloadLinkLabel.Text = homepage;
            DownloadLabel.Visible = true;
            DownloadLinkLabel.Visible = true;

            ParameterDescriptionLabel.Text = "Parameter Descriptions:" + Environment.NewLine + Environment.NewLine +
                "/t         Treat both files as text files in ExamDiff." + Environment.NewLine +
                "/x         Read-only mode for ExamDiff." + Environment.NewLine +
                "/n         Do not show initial 'Compare' dialog in ExamDiff." + Environment.NewLine +
                "/nh        Do not add files or directories to ExamDiff history.";

            ParameterDescriptionLabel.Visible = true;
        }

        private void SetNotepadPPDefaultConfiguration()
        {
            // Built under Utils.ProgramFilesx86, like the paths of the other presets except the
            // one that uses the Program Files folder.
            string executablePath = Path.Combine(Utils.ProgramFilesx86, @"Notepad++\notepad++.exe");
            string parameters = "-ro -nosession";
            string homepage = @"http://notepad-plus-plus.org/";

            if (File.Exists(executablePath) == true)
            {
                UtilityPathTextBox.Text = executablePath;
            }

            // The parameters are always replaced, even when the executable was not found and the
            // path box keeps its old text.
            CommandLineParametersTextbox.Text = parameters;
            DownloadLinkLabel.Text = homepage;
            DownloadLabel.Visible = true;
            DownloadLinkLabel.Visible = true;

            ParameterDescriptionLabel.Text = "Parameter Descriptions:" + Environment.NewLine + Environment.NewLine +
                "-ro          Read-only mode for Notepad++." + Environment.NewLine +
                "-nosession   Do not load previous session or save session on exit in Notepad++." + Environment.NewLine +
                Environment.NewLine +
                "* Note: The Compare Plugin for Notepad++ is not installed by default.";

            ParameterDescriptionLabel.Visible = true;
        }

        private void SetWinMergeDefaultConfiguration()
        {
            // Same pattern as the other presets: build the expected path, fill the path box only
            // if the file exists, then set the parameters, link and help.
            string executablePath = Path.Combine(Utils.ProgramFilesx86, @"WinMerge\WinMergeU.exe");
            string parameters = "/e /s /u /wl /wr";
            string homepage = @"http://winmerge.org/";

            if (File.Exists(executablePath) == true)
            {
                UtilityPathTextBox.Text = executablePath;
            }

            CommandLineParametersTextbox.Text = parameters;
            DownloadLinkLabel.Text = homepage;
            DownloadLabel.Visible = true;
            DownloadLinkLabel.Visible = true;

            // Setting Text does not show the label; it is made visible just below, and only
            // ClearDefaultConfiguration hides it again.
            ParameterDescriptionLabel.Text = "Parameter Descriptions:" + Environment.NewLine + Environment.NewLine +
                "/e        Allows WinMerge to be closed with ESC key." + Environment.NewLine +
                "/s        Limits WinMerge to a single instance." + Environment.NewLine +
                "/u        Prevents WinMerge from adding files to MRU list." + Environment.NewLine +
                "/wl /wr   Prevents WinMerge files from being edited.";

            ParameterDescriptionLabel.Visible = true;
        }

        /// <summary>
        /// Opens the label's own text through the shell, so the text must be a usable link.
        /// </summary>
        private void HomePageLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The text is empty until a preset sets it, and the link is hidden in that state, so a
            // click normally opens a home page address.
            Process.Start((sender as LinkLabel).Text);
        }

        private void ExplanationLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process process = new Process();
            process.StartInfo.FileName = @"Notepad.exe";
            process.StartInfo.Arguments = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase), "ReadMe.txt").Replace(@"file:\", string.Empty);
            // Notepad.exe is given without a folder, so Windows finds it through its normal search
            // for programs.
            process.Start();
        }

        #region component designer

        /// <summary>
        /// Disposes the designer container, which owns imageList1.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The combo box gets its "[Custom]" text before its SelectedIndexChanged handler is
        /// attached, so that first value clears nothing; the Load handler is attached last, and it
        /// runs when the form is first shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileComparisonUtilityConfigDialog));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.DownloadLinkLabel = new System.Windows.Forms.LinkLabel();
            this.DefaultComboBox = new System.Windows.Forms.ComboBox();
            this.ParameterDescriptionLabel = new System.Windows.Forms.Label();
            this.CommandLineParametersTextbox = new System.Windows.Forms.TextBox();
            this.CommandLineParametersLabel = new System.Windows.Forms.Label();
            this.UtilityPathBrowseButton = new System.Windows.Forms.Button();
            this.CancelButton2 = new System.Windows.Forms.Button();
            this.SaveButton = new System.Windows.Forms.Button();
            this.TestButton = new System.Windows.Forms.Button();
            this.UtilityPathTextBox = new System.Windows.Forms.TextBox();
            this.ExplanationLabel = new System.Windows.Forms.LinkLabel();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.DownloadLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "book_png-32x32.png");
            this.imageList1.Images.SetKeyName(1, "dndCopy.png");
            this.imageList1.Images.SetKeyName(2, "dndNoCopy.png");
            this.imageList1.Images.SetKeyName(3, "icon_administration.gif");
            this.imageList1.Images.SetKeyName(4, "health.png");
            this.imageList1.Images.SetKeyName(5, "icon_check_error.png");
            this.imageList1.Images.SetKeyName(6, "icon_check_ok.png");
            this.imageList1.Images.SetKeyName(7, "icon_delete.gif");
            this.imageList1.Images.SetKeyName(8, "Icon1.ico");
            this.imageList1.Images.SetKeyName(9, "iis.png");
            this.imageList1.Images.SetKeyName(10, "inetmgr_exe.gif");
            this.imageList1.Images.SetKeyName(11, "lgo2r_icon.png");
            this.imageList1.Images.SetKeyName(12, "ProgressError.ico");
            this.imageList1.Images.SetKeyName(13, "ProgressSuccess.ico");
            this.imageList1.Images.SetKeyName(14, "ProgressWarn.ico");
            this.imageList1.Images.SetKeyName(15, "Qv_128.ico");
            this.imageList1.Images.SetKeyName(16, "status_icon_add.png");
            this.imageList1.Images.SetKeyName(17, "status_icon_conflict.png");
            this.imageList1.Images.SetKeyName(18, "status_icon_delete.png");
            this.imageList1.Images.SetKeyName(19, "status_icon_edit.png");
            this.imageList1.Images.SetKeyName(20, "status_icon_ok.png");
            this.imageList1.Images.SetKeyName(21, "text_list_bullets.png");
            this.imageList1.Images.SetKeyName(22, "tm1_turb_tm1_proc_bttn.jpg");
            this.imageList1.Images.SetKeyName(23, "tm1_turb_tm1_sub_all_bttn.jpg");
            this.imageList1.Images.SetKeyName(24, "tm1_wf_prss_iconadm.jpg");
            this.imageList1.Images.SetKeyName(25, "Untitled.png");
            this.imageList1.Images.SetKeyName(26, "user_anonymous.png");
            this.imageList1.Images.SetKeyName(27, "cognos.png");
            this.imageList1.Images.SetKeyName(28, "HealthBlue.png");
            this.imageList1.Images.SetKeyName(29, "GlobeBlue.png");
            this.imageList1.Images.SetKeyName(30, "GlobeRedBlue.png");
            // 
            // DownloadLinkLabel
            // 
            this.DownloadLinkLabel.AutoSize = true;
            this.DownloadLinkLabel.Location = new System.Drawing.Point(119, 155);
            this.DownloadLinkLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.DownloadLinkLabel.Name = "DownloadLinkLabel";
            this.DownloadLinkLabel.Size = new System.Drawing.Size(120, 17);
            this.DownloadLinkLabel.TabIndex = 6;
            this.DownloadLinkLabel.TabStop = true;
            this.DownloadLinkLabel.Text = "Utility Home Page";
            this.DownloadLinkLabel.Visible = false;
            this.DownloadLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HomePageLinkLabel_LinkClicked);
            // 
            // DefaultComboBox
            // 
            this.DefaultComboBox.FormattingEnabled = true;
            this.DefaultComboBox.Items.AddRange(new object[] {
            "[Custom]",
            "WinMerge",
            "ExamDiff",
            "BeyondCompare",
            "Notepad++"});
            this.DefaultComboBox.Location = new System.Drawing.Point(11, 80);
            this.DefaultComboBox.Margin = new System.Windows.Forms.Padding(4);
            this.DefaultComboBox.Name = "DefaultComboBox";
            this.DefaultComboBox.Size = new System.Drawing.Size(216, 24);
            this.DefaultComboBox.TabIndex = 5;
            this.DefaultComboBox.Text = "[Custom]";
            this.DefaultComboBox.SelectedIndexChanged += new System.EventHandler(this.DefaultComboBox_SelectedIndexChanged);
            // 
            // ParameterDescriptionLabel
            // 
            this.ParameterDescriptionLabel.AutoSize = true;
            this.ParameterDescriptionLabel.Location = new System.Drawing.Point(257, 49);
            this.ParameterDescriptionLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ParameterDescriptionLabel.Name = "ParameterDescriptionLabel";
            this.ParameterDescriptionLabel.Size = new System.Drawing.Size(160, 17);
            this.ParameterDescriptionLabel.TabIndex = 4;
            this.ParameterDescriptionLabel.Text = "Parameter Descriptions:";
            this.ParameterDescriptionLabel.Visible = false;
            // 
            // CommandLineParametersTextbox
            // 
            this.CommandLineParametersTextbox.Location = new System.Drawing.Point(201, 223);
            this.CommandLineParametersTextbox.Margin = new System.Windows.Forms.Padding(4);
            this.CommandLineParametersTextbox.Name = "CommandLineParametersTextbox";
            this.CommandLineParametersTextbox.Size = new System.Drawing.Size(656, 22);
            this.CommandLineParametersTextbox.TabIndex = 4;
            // 
            // CommandLineParametersLabel
            // 
            this.CommandLineParametersLabel.AutoSize = true;
            this.CommandLineParametersLabel.Location = new System.Drawing.Point(9, 226);
            this.CommandLineParametersLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.CommandLineParametersLabel.Name = "CommandLineParametersLabel";
            this.CommandLineParametersLabel.Size = new System.Drawing.Size(183, 17);
            this.CommandLineParametersLabel.TabIndex = 3;
            this.CommandLineParametersLabel.Text = "Command Line Parameters:";
            // 
            // UtilityPathBrowseButton
            // 
            this.UtilityPathBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.UtilityPathBrowseButton.Image = ((System.Drawing.Image)(resources.GetObject("UtilityPathBrowseButton.Image")));
            this.UtilityPathBrowseButton.Location = new System.Drawing.Point(815, 186);
            this.UtilityPathBrowseButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.UtilityPathBrowseButton.Name = "UtilityPathBrowseButton";
            this.UtilityPathBrowseButton.Size = new System.Drawing.Size(44, 25);
            this.UtilityPathBrowseButton.TabIndex = 2;
            this.UtilityPathBrowseButton.UseVisualStyleBackColor = true;
            this.UtilityPathBrowseButton.Click += new System.EventHandler(this.UtilityPathBrowseButton_Click);
            // 
            // CancelButton2
            // 
            this.CancelButton2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelButton2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelButton2.Location = new System.Drawing.Point(759, 260);
            this.CancelButton2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.CancelButton2.Name = "CancelButton2";
            this.CancelButton2.Size = new System.Drawing.Size(100, 32);
            this.CancelButton2.TabIndex = 9;
            this.CancelButton2.Text = "Cancel";
            this.CancelButton2.UseVisualStyleBackColor = true;
            this.CancelButton2.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // SaveButton
            // 
            this.SaveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.SaveButton.Location = new System.Drawing.Point(640, 260);
            this.SaveButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.SaveButton.Name = "SaveButton";
            this.SaveButton.Size = new System.Drawing.Size(100, 32);
            this.SaveButton.TabIndex = 8;
            this.SaveButton.Text = "Save";
            this.SaveButton.UseVisualStyleBackColor = true;
            this.SaveButton.Click += new System.EventHandler(this.SaveButton_Click);
            // 
            // TestButton
            // 
            this.TestButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.TestButton.Location = new System.Drawing.Point(456, 260);
            this.TestButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.TestButton.Name = "TestButton";
            this.TestButton.Size = new System.Drawing.Size(165, 32);
            this.TestButton.TabIndex = 7;
            this.TestButton.Text = "Test Utility Setup";
            this.TestButton.UseVisualStyleBackColor = true;
            this.TestButton.Click += new System.EventHandler(this.TestButton_Click);
            // 
            // UtilityPathTextBox
            // 
            this.UtilityPathTextBox.Location = new System.Drawing.Point(123, 187);
            this.UtilityPathTextBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.UtilityPathTextBox.Name = "UtilityPathTextBox";
            this.UtilityPathTextBox.Size = new System.Drawing.Size(687, 22);
            this.UtilityPathTextBox.TabIndex = 1;
            // 
            // ExplanationLabel
            // 
            this.ExplanationLabel.AutoSize = true;
            this.ExplanationLabel.Location = new System.Drawing.Point(9, 268);
            this.ExplanationLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.ExplanationLabel.Name = "ExplanationLabel";
            this.ExplanationLabel.Size = new System.Drawing.Size(169, 17);
            this.ExplanationLabel.TabIndex = 6;
            this.ExplanationLabel.TabStop = true;
            this.ExplanationLabel.Text = "Why do I need to do this?";
            this.ExplanationLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ExplanationLabel_LinkClicked);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(9, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(676, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "RendaTro has the ability to compare differences with your favorite file comparis" +
    "on utility.";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 191);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(105, 17);
            this.label2.TabIndex = 0;
            this.label2.Text = "Utility Full Path:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(222, 17);
            this.label3.TabIndex = 0;
            this.label3.Text = "Please select one of the following:";
            // 
            // DownloadLabel
            // 
            this.DownloadLabel.AutoSize = true;
            this.DownloadLabel.Location = new System.Drawing.Point(9, 155);
            this.DownloadLabel.Name = "DownloadLabel";
            this.DownloadLabel.Size = new System.Drawing.Size(106, 17);
            this.DownloadLabel.TabIndex = 0;
            this.DownloadLabel.Text = "Download from:";
            this.DownloadLabel.Visible = false;
            // 
            // FileComparisonUtilityConfigDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(880, 303);
            this.Controls.Add(this.DownloadLinkLabel);
            this.Controls.Add(this.ExplanationLabel);
            this.Controls.Add(this.DefaultComboBox);
            this.Controls.Add(this.UtilityPathBrowseButton);
            this.Controls.Add(this.ParameterDescriptionLabel);
            this.Controls.Add(this.DownloadLabel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.UtilityPathTextBox);
            this.Controls.Add(this.CommandLineParametersTextbox);
            this.Controls.Add(this.TestButton);
            this.Controls.Add(this.CommandLineParametersLabel);
            this.Controls.Add(this.CancelButton2);
            this.Controls.Add(this.SaveButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FileComparisonUtilityConfigDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Configure File Comparison Utility...";
            this.Load += new System.EventHandler(this.FileComparisonUtilityConfigDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
