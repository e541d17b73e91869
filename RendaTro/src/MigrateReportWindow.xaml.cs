using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Win32;

using Telerik.Windows.Documents.FormatProviders.Html;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for MigrateReportWindow.xaml
    /// </summary>
    public partial class MigrateReportWindow : Window
    {
        public MigrateReportWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handle keyboard input
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyUp bubbles up from the focused child, so releasing Escape anywhere in the window
            // cancels, like the Cancel button.
            if (e.Key == Key.Escape)
            {
                // Setting DialogResult only works when the window was opened with ShowDialog, and
                // the value is what ShowDialog returns to the caller.
                DialogResult = false;
                Close();
            }
        }

        /// <summary>
        /// Cancel the input dialog by setting the DialogResult to false
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Confirm the migration by setting the DialogResult to true
        /// </summary>
        private void MigrateButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Save the report to a file (html file)
        /// </summary>
        private void SaveReportButton_Click(object sender, RoutedEventArgs e)
        {
            if (ContentTextBox.Document == null)
            {
                MessageBox.Show("There is no content to save", "Save Report Error");
                return;
            }

            HtmlFormatProvider htmlFormatProvider = new HtmlFormatProvider();

            SaveFileDialog saveTM1ReportDialog = new SaveFileDialog();
            saveTM1ReportDialog.DefaultExt = ".html";
            saveTM1ReportDialog.Filter = "HTML Documents|*.html";

            // ShowDialog returns a nullable bool; only true means a file was chosen, so a closed
            // or cancelled dialog writes nothing.
            if (saveTM1ReportDialog.ShowDialog(this) == true)
            {
                // OpenFile creates or truncates the chosen file, and the using block closes it
                // even if Export throws.
                using (var stream = saveTM1ReportDialog.OpenFile())
                {
                    if (ContentTextBox.Document != null)
                    {
                        htmlFormatProvider.Export(ContentTextBox.Document, stream);
                    }

                    MessageBox.Show("Report has been saved", "Save Report");
                }
            }
        }
    }
}
