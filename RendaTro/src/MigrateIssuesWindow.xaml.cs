/*
 * Shows the migration issues in a list and returns the user's choice as DialogResult. Continue
 * yields true, after a Yes/No confirmation when any issue is marked as causing data loss, and
 * Cancel yields false.
 */
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;
using System.Linq;

namespace RendaTro
{
    /// <summary>
    /// Interaction logic for MigrateIssuesWindow.xaml
    /// </summary>
    public partial class MigrateIssuesWindow : Window
    {
        bool WarnAboutDataLoss { get; set; }

        public MigrateIssuesWindow(List<MigrationIssue> migrationIssues)
        {
            InitializeComponent();
            
            // Computed once from the list passed in; with an empty list, Continue never asks for
            // confirmation.
            WarnAboutDataLoss = migrationIssues.Any(s => s.WillCauseDataLoss);

            listView.ItemsSource = migrationIssues;

            // Keyboard focus starts on Cancel rather than Continue.
            btnCancel.Focus();
        }

        private void OnContinueBtn_Click(object sender, RoutedEventArgs e)
        {
            if (WarnAboutDataLoss)
            {
                // Answering No gives false, the same result as Cancel.
                if (MessageBox.Show("Are you sure you want to continue? One or more operations may cause data loss on the destination server.", "WARNING", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    DialogResult = true;
                }
                else
                {
                    DialogResult = false;
                }
            }
            else
            {
                DialogResult = true;
            }
            Close();
        }

        private void OnCancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
