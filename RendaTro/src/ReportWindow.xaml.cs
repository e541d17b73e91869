/*
 * Shows error reports as a tree built at run time inside ContentGrid, then displays the window
 * modally, centered on screen. Each ShowReport overload builds a different shape of tree: a flat
 * list of messages, one error group with its entries, or a list of such groups. Every node shares
 * one MouseUp handler, which copies the clicked node's header into the details text box. Because
 * each call adds a tree and then calls ShowDialog, an instance can show one report; a closed
 * window cannot be shown again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for ReportWindow.xaml
    /// </summary>
    public partial class ReportWindow : Window
    {
        public ReportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The title is set after InitializeComponent, so it replaces any title set in XAML.
        /// </summary>
        public ReportWindow(string title)
        {
            InitializeComponent();
            Title = title;
        }

        private void CloseReportWindow_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region Public Methods

        public void SetDetailsText(string text)
        {
            this.DetailsTextBox.Text = text;
        }

        #endregion


        #region Report Methods

        // Show a List<string>
        public void ShowReport(List<string> errors)
        {
            // The tree gets a margin of 10 on all four sides; the same margin is built in each
            // overload.
            Thickness margin = new Thickness();
            margin.Left = 10;
            margin.Top = 10;
            margin.Bottom = 10;
            margin.Right = 10;

            TreeView tree = new System.Windows.Controls.TreeView();
            tree.Margin = margin;

            // An empty list gives an empty tree, and a null list throws NullReferenceException
            // when enumerated.
            foreach (string error in errors)
            {
                TreeViewItem errorTreeItem = new System.Windows.Controls.TreeViewItem();
                errorTreeItem.Header = error;
                errorTreeItem.MouseUp += new System.Windows.Input.MouseButtonEventHandler(errorTreeItem_MouseUp);

                tree.Items.Add(errorTreeItem);
            }

            this.ContentGrid.Children.Add(tree);

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.ShowDialog();
        }

        // Show a KeyValuePair<string, List<KeyValuePair<string, string>>>
        public void ShowReport(KeyValuePair<string, List<KeyValuePair<string, string>>> errors)
        {
            Thickness margin = new Thickness();
            margin.Left = 10;
            margin.Top = 10;
            margin.Bottom = 10;
            margin.Right = 10;

            TreeView tree = new System.Windows.Controls.TreeView();
            tree.Margin = margin;

            // Unlike the list overload, this one does not check for a null or empty key or a null
            // entry list.
            string technicalErrorId = errors.Key;

            TreeViewItem technicalErrorTreeItem = new System.Windows.Controls.TreeViewItem();
            // For example, a group holding three entries gets the header "ID (3 error(s))", where
            // ID stands for the group key.
            technicalErrorTreeItem.Header = technicalErrorId + " (" + errors.Value.Count.ToString() + " error(s))";
            technicalErrorTreeItem.MouseUp += new System.Windows.Input.MouseButtonEventHandler(errorTreeItem_MouseUp);

            tree.Items.Add(technicalErrorTreeItem);

            // Each entry becomes a child node headed by its key, with two grandchildren: "Error: "
            // plus the key and "Details: " plus the value.
            foreach (KeyValuePair<string, string> error in errors.Value)
            {
                TreeViewItem errorTreeItem = new System.Windows.Controls.TreeViewItem();
                errorTreeItem.Header = error.Key;
                errorTreeItem.MouseUp += new System.Windows.Input.MouseButtonEventHandler(errorTreeItem_MouseUp);

                technicalErrorTreeItem.Items.Add(errorTreeItem);

                TreeViewItem errorDetailTreeItem = new System.Windows.Controls.TreeViewItem();
                errorDetailTreeItem.Header = "Error: " + error.Key;
                errorDetailTreeItem.MouseUp += new System.Windows.Input.MouseButtonEventHandler(errorTreeItem_MouseUp);

                errorTreeItem.Items.Add(errorDetailTreeItem);

                TreeViewItem errorText = new System.Windows.Controls.TreeViewItem();
                errorText.Header = "Details: " + error.Value;
                errorText.MouseUp += new System.Windows.Input.MouseButtonEventHandler(errorTreeItem_MouseUp);

                errorTreeItem.Items.Add(errorText);
            }

            this.ContentGrid.Children.Add(tree);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.ShowDialog();
        }

        public void ShowReport(List<KeyValuePair<string, List<KeyValuePair<string, string>>>> errors)
        {
            Thickness margin = new Thickness();
            margin.Left = 10;
            margin.Top = 10;
            margin.Bottom = 10;
            margin.Right = 10;

            TreeView tree = new System.Windows.Controls.TreeView();
            tree.Margin = margin;

            foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> technicalError in errors)
            {
                string technicalErrorId = technicalError.Key;

                // Groups with an empty key or a null entry list are skipped without any message,
                // so the tree can have fewer top-level nodes than the list has groups.
                if (!String.IsNullOrEmpty(technicalErrorId) && technicalError.Value != null)
                {
                    TreeViewItem technicalErrorTreeItem = new System.Windows.Controls.TreeViewItem();
                    technicalErrorTreeItem.Header = technicalErrorId + " (" + technicalError.Value.Count.ToString() + " error(s))";
                    technicalErrorTreeItem.MouseUp += new System.Windows.Input.MouseButtonEventHandler(errorTreeItem_MouseUp);

                    tree.Items.Add(technicalErrorTreeItem);

                    foreach (KeyValuePair<string, string> error in technicalError.Value)
                    {
                        TreeViewItem errorTreeItem = new TreeViewItem();
                        errorTreeItem.Header = error.Key;
                        errorTreeItem.MouseUp += new MouseButtonEventHandler(errorTreeItem_MouseUp);

                        technicalErrorTreeItem.Items.Add(errorTreeItem);

                        TreeViewItem errorDetailTreeItem = new TreeViewItem();
                        errorDetailTreeItem.Header = "Error: " + error.Key;
                        errorDetailTreeItem.MouseUp += new MouseButtonEventHandler(errorTreeItem_MouseUp);

                        errorTreeItem.Items.Add(errorDetailTreeItem);

                        TreeViewItem errorText = new TreeViewItem();
                        errorText.Header = "Details: " + error.Value;
                        errorText.MouseUp += new MouseButtonEventHandler(errorTreeItem_MouseUp);

                        errorTreeItem.Items.Add(errorText);
                    }
                }
            }

            this.ContentGrid.Children.Add(tree);
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            this.ShowDialog();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// MouseUp bubbles up from a nested node through its parent items. Marking it handled stops
        /// each parent's handler from overwriting the details with its own header, so the node
        /// actually clicked wins.
        /// </summary>
        void errorTreeItem_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;

            TreeViewItem item = (TreeViewItem)sender;

            this.SetDetailsText(item.Header.ToString());
        }

        #endregion
    }
}
