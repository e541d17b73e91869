/*
 * Shows a message with a caller-chosen title and size, 400 by 200 by default. It records in Cancel
 * which of its two buttons closed it, and in DoNotShowAgain whether the checkbox was ticked.
 * Callers read both properties after the window closes.
 */
using System.Windows;

namespace RendaTro
{
  /// <summary>
  /// Interaction logic for WarningWindow.xaml
  /// </summary>
  public partial class WarningWindow : Window
  {
    #region Properties
    public bool DoNotShowAgain { get; set; }
    /// <summary>
    /// Stays false if the window is closed without either button, for example from the title bar.
    /// </summary>
    public bool Cancel { get; set; }
    #endregion Properties
    #region Constructors
    public WarningWindow(string title, string text, int height = 200, int width = 400)
    {
      InitializeComponent();
      this.Width = width;
      this.Height = height;
      this.Title = title;
      lblText.Text = text;
    }
    #endregion Constructors
    #region Event Handling
    private void btnOk_Click(object sender, RoutedEventArgs e)
    {
      Cancel = false;
      Close();
    }
    private void CheckBox_Checked(object sender, RoutedEventArgs e)
    {
      DoNotShowAgain = true;
    }

    private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
      DoNotShowAgain = false;
    }


    /// <summary>
    /// This second button is the cancel choice; btnOk_Click clears the flag instead.
    /// </summary>
    private void RadButton_Click(object sender, RoutedEventArgs e)
    {
      Cancel = true;
      Close();
    }
    #endregion
  }
}
