/*
 * A WPF dialog that lets the user pick a source view and, optionally, a view to clear, then writes
 * those choices into a CompareViewDataDefn supplied by the caller. The constructor fills two
 * Telerik combo boxes, each with a placeholder entry first and the given view names after it.
 * Window_Loaded restores any values already stored in the definition. Changing the source
 * selection suggests a name and a matching view to clear. On Finish the inputs are checked, copied
 * into the shared definition with fixed extract options, and view definitions are fetched through
 * the main window's source and destination connections; DialogResult becomes true only when the
 * source view definition was obtained.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace RendaTro
{
    public partial class ViewDataWindow : Window
    {
        MainWindow _mainWindow;
        /// <summary>
        /// This is the caller's own instance, and FinishButton_Click writes into it directly, so
        /// its fields can change even when the dialog ends without a true result.
        /// </summary>
        CompareViewDataDefn _viewDataDefn;
        public CompareViewDataDefn ViewDataDefn { get { return _viewDataDefn; } }

        public ViewDataWindow(MainWindow mainWindow, List<string> sourceViewNames, List<string> destinationViewNames, CompareViewDataDefn viewDataDefn)
        {
            _mainWindow = mainWindow;
            _viewDataDefn = viewDataDefn;
            this.Owner = _mainWindow;

            InitializeComponent();

            // Index 0 is always this placeholder, which is why FinishButton_Click and
            // SourceViewComboBox_SelectionChanged treat index 0, like -1, as no selection.
            RadComboBoxItem itemNoViewForSource = new RadComboBoxItem();
            itemNoViewForSource.Content = "[No Source View Selected]";
            SourceViewComboBox.Items.Add(itemNoViewForSource);

            if (sourceViewNames != null)
            {
                foreach (string sourceViewName in sourceViewNames)
                {
                    RadComboBoxItem comboBoxItem = new RadComboBoxItem();
                    comboBoxItem.Content = sourceViewName;
                    SourceViewComboBox.Items.Add(comboBoxItem);
                }
            }

            RadComboBoxItem itemNoViewToClear = new RadComboBoxItem();
            itemNoViewToClear.Content = "[No View to Clear Selected]";
            ViewToClearComboBox.Items.Add(itemNoViewToClear);

            if (destinationViewNames != null)
            {
                foreach (string destinationViewName in destinationViewNames)
                {
                    RadComboBoxItem comboBoxItem = new RadComboBoxItem();
                    comboBoxItem.Content = destinationViewName;
                    ViewToClearComboBox.Items.Add(comboBoxItem);
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ViewDataNameTextBox.Text))
            {
                MessageBox.Show("Please provide a name for the view data object", "View Data");
                return;
            }

            // Both the placeholder at index 0 and having nothing selected (-1) count as a missing
            // source view.
            if (SourceViewComboBox.SelectedIndex == -1 || SourceViewComboBox.SelectedIndex == 0)
            {
                MessageBox.Show("Please select a source view to copy data from", "View Data");
                return;
            }

            // When this check returns true, the dialog closes with a false result before anything
            // is written to the definition.
            if (Utils.IsTrialExpired())
            {
                MessageBox.Show("Feature not available in lite version", "Information");
                this.DialogResult = false;
                Close();
                return;
            }

            _viewDataDefn.Name = ViewDataNameTextBox.Text.Trim();
            // The " (Private)" suffix shown in the list is stripped from the stored name and kept
            // as a flag instead; for example, "Sales (Private)" becomes ViewName "Sales" with
            // ViewIsPrivate true.
            _viewDataDefn.ViewName = SourceViewComboBox.Text.Replace(" (Private)", string.Empty);
            _viewDataDefn.ViewIsPrivate = SourceViewComboBox.Text.Contains(" (Private)");

            if (ViewToClearComboBox.SelectedIndex == -1 || ViewToClearComboBox.SelectedIndex == 0)
            {
                _viewDataDefn.ViewToClear = string.Empty;
            }
            else
            {
                _viewDataDefn.ViewToClear = ViewToClearComboBox.Text.Replace(" (Private)", string.Empty);
            }
            _viewDataDefn.ViewToClearIsPrivate = ViewToClearComboBox.Text.Contains(" (Private)");

            // These extract options are set to the same values on every Finish, replacing any
            // earlier ones; of the settings written to the definition from here on, only
            // drill-to-detail comes from the form.
            RenneNia.XMLViewOptions xmlViewOptions = new RenneNia.XMLViewOptions();
            xmlViewOptions.bNumericOnly = false;
            xmlViewOptions.bSkipConsolidatedValues = true;
            xmlViewOptions.bSkipRuleValues = true;
            xmlViewOptions.bSkipZeros = true;
            xmlViewOptions.bSuppressColZeros = true;
            xmlViewOptions.bSuppressRowZeros = true;
            xmlViewOptions.bSpreadConsolidations = false;
            xmlViewOptions.bSandboxesEnabled = false;
            xmlViewOptions.bDrillToDetail = true;
            xmlViewOptions.bUseLabels = false;
            xmlViewOptions.bUseRowNames = false;
            xmlViewOptions.bWriteUpdatesOnly = false;
            _viewDataDefn.ViewExtractOptions = xmlViewOptions;

            _viewDataDefn.DrillToDetailOnCompare = DrillToDetailCheckBox.IsChecked == true ? true : false;

            try
            {
                // The source view definition is read over the source connection with true as the
                // last argument, while the view to clear below uses the destination connection
                // with false; both calls pass the same definition object.
                TM1Server server = new TM1Server(_mainWindow.SourceConnection as TM1Connection);
                _viewDataDefn.ViewDefn = server.GetViewDefn(_viewDataDefn, new CompareArgs(), true);
            }
            catch (Exception exception)
            {
                // Leaving ViewDefn null here is what stops DialogResult from being set to true
                // below.
                _viewDataDefn.ViewDefn = null;
                Log.WriteToErrorLog(exception);
                MessageBox.Show("Could not get view definition for Source View [" + _viewDataDefn.ViewName + "]." + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(exception));
            }

            if (!string.IsNullOrEmpty(_viewDataDefn.ViewToClear))
            {
                try
                {
                    TM1Server server = new TM1Server(_mainWindow.DestinationConnection as TM1Connection);
                    _viewDataDefn.ViewToClearDefn = server.GetViewDefn(_viewDataDefn, new CompareArgs(), false);
                }
                catch (Exception exception)
                {
                    // A failure for the view to clear is logged and shown, but it does not prevent
                    // a true result, and ViewToClearDefn keeps whatever value it had.
                    Log.WriteToErrorLog(exception);
                    MessageBox.Show("Could not get view definition for View to Clear [" + _viewDataDefn.ViewToClear + "]." + Environment.NewLine + Environment.NewLine + "Error: " + Utils.GetExceptionMessage(exception));
                }
            }

            // If the dialog is closed without DialogResult being set, ShowDialog reports a
            // non-true result to the caller.
            if (_viewDataDefn.ViewDefn != null)
            {
                this.DialogResult = true;
            }

            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A stored name is put back as the combo text; an empty name selects the placeholder.
            if (!string.IsNullOrEmpty(_viewDataDefn.ViewName))
            {
                SourceViewComboBox.Text = _viewDataDefn.ViewName;
            }
            else
            {
                SourceViewComboBox.SelectedIndex = 0;
            }

            if (!string.IsNullOrEmpty(_viewDataDefn.ViewToClear))
            {
                ViewToClearComboBox.Text = _viewDataDefn.ViewToClear;
            }
            else
            {
                ViewToClearComboBox.SelectedIndex = 0;
            }

            //Job editing mode
            if (_viewDataDefn != null && !string.IsNullOrEmpty(_viewDataDefn.Name))
            {
                // A non-empty Name marks an existing definition being edited. The view texts are
                // set again with the " (Private)" suffix added back so that they match the entries
                // as listed; for example, "Sales" with ViewIsPrivate true becomes "Sales
                // (Private)".
                FinishButton.Content = "Save Changes";

                if (!string.IsNullOrEmpty(_viewDataDefn.ViewName))
                {
                    SourceViewComboBox.Text = _viewDataDefn.ViewName;
                    if (_viewDataDefn.ViewIsPrivate)
                    {
                        SourceViewComboBox.Text += " (Private)";
                    }                    
                }

                if (!string.IsNullOrEmpty(_viewDataDefn.ViewToClear))
                {
                    ViewToClearComboBox.Text = _viewDataDefn.ViewToClear;
                    if (_viewDataDefn.ViewToClearIsPrivate)
                    {
                        ViewToClearComboBox.Text += " (Private)";
                    }
                }

                if (!string.IsNullOrEmpty(_viewDataDefn.Name))
                {
                    ViewDataNameTextBox.Text = _viewDataDefn.Name;
                }
            }

            DrillToDetailCheckBox.IsChecked = _viewDataDefn.DrillToDetailOnCompare;
        }

        private void SourceViewComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // An index above 0 means a real view was chosen; for a source "Sales", the name box is
            // filled with "Sales View Data".
            if ((sender as RadComboBox).SelectedIndex > 0)
            {
                ViewDataNameTextBox.Text = SourceViewComboBox.Text + " View Data";

                RadComboBoxItem sameNameComboBoxItem = null;
                // This looks for a destination entry whose text exactly equals the source text,
                // including any " (Private)" suffix. If one is found it is selected as the view to
                // clear; otherwise the placeholder is selected.
                foreach(RadComboBoxItem comboBoxItem in ViewToClearComboBox.Items)
                {
                    if (comboBoxItem.Content.ToString() == SourceViewComboBox.Text)
                    {
                        sameNameComboBoxItem = comboBoxItem;
                        break;
                    }
                }

                if (sameNameComboBoxItem != null)
                {
                    ViewToClearComboBox.SelectedItem = sameNameComboBoxItem;
                }
                else
                {
                    ViewToClearComboBox.SelectedIndex = 0;
                }
                return;
            }

            // When the placeholder is chosen or nothing is selected, the suggested name is cleared
            // and the view to clear goes back to its placeholder.
            ViewDataNameTextBox.Clear();
            ViewToClearComboBox.SelectedIndex = 0;
        }
    }
}
