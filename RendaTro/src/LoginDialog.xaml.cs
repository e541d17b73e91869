/*
 * Builds a login window titled with the given prompt and shows or collapses the CAM URI panel,
 * with the window height set to match. OK is accepted only once a username is entered, and both
 * buttons report their choice to the caller through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace RendaTro {
    /// <summary>
    /// Interaction logic for LoginDialog.xaml
    /// </summary>
    public partial class LoginDialog : Window {
        public LoginDialog(string dialogPrompt, string camUri = "", bool displayCAMUri = false) {
            InitializeComponent();
            Title = dialogPrompt;
            if (displayCAMUri) {
                pnlCAM.Visibility = Visibility.Visible;
                TextBoxCAMUri.Text = camUri;
                // Setting MinHeight together with Height keeps the user from shrinking the window
                // below the extra CAM URI row.
                Height = MinHeight = 230;
            }
            else {
                pnlCAM.Visibility = Visibility.Collapsed;
                Height = MinHeight = 190;
            }
        }

        void OnOKBtn_Click(object sender, RoutedEventArgs e) {
            if (string.IsNullOrEmpty(TextBoxTM1UserName.Text)) {
                MessageBox.Show("Please enter a username");
                return;
            }
            DialogResult = true;
            Close();
        }
        void OnCancelBtn_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }
    }
}
