/*
 * Lets the user edit a TM1Connection in a modal WPF window and supplies two value converters for
 * radio-button bindings. The constructor keeps the passed connection in a field, and every later
 * edit (connection-method radio buttons, password box, folder pickers) writes into that field. The
 * window binds to itself and raises change notifications, so derived state such as ConnectionType
 * must be announced by hand after each edit. Save and Test each pass the connection on; Cancel or
 * Escape closes with a false DialogResult. CAM namespaces load on a background task and report
 * progress through IsLoading and IsError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Data;
using System.Windows.Shapes;
using RendaTro;
using Telerik.Windows.Controls;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using CbtHook;
using System.Windows.Forms;

namespace RendaTro
{
    public partial class TM1ConnectionConfigDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// One instance is reused for every browse, so a later browse with an empty starting path
        /// opens on the last folder chosen.
        /// </summary>
        private FolderBrowserDialog _folderBrowserDialog;
        private MainWindow _mainWindow;
        public List<string> CAMNamespaces { get; set; }

        private bool _isError;

        /// <summary>
        /// Raises a change notification so bindings can show that the last namespace refresh
        /// failed; the refresh clears it before each attempt.
        /// </summary>
        public bool IsError
        {
            get { return _isError; }
            set { _isError = value; NotifyPropertyChanged("IsError"); }
        }

        private bool _isLoading;
        /// <summary>
        /// True only while a namespace refresh is running; the refresh's finally block resets it on
        /// success and on failure.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; NotifyPropertyChanged("IsLoading"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private TM1Connection _tm1Connection;

        public TM1Connection TM1Connection
        {
            get { return _tm1Connection; }
            set { _tm1Connection = value; }
        }

        /// <summary>
        /// Read-only and derived from the connection, so no notification fires on its own;
        /// rbConnectionMethod_Click raises it after changing the method.
        /// </summary>
        public TM1ConnectionType ConnectionType {
            get { return _tm1Connection.TM1ConnectionMethod; }
        }

        public TM1ConnectionConfigDialog(MainWindow mainWindow, ref TM1Connection tm1Connection)
        {
            InitializeComponent();
            this.DataContext = this;
            _tm1Connection = tm1Connection;
            _mainWindow = mainWindow;
            _folderBrowserDialog = new FolderBrowserDialog();
            // None is replaced by TM1Predefined so ConnectionType always reports a concrete
            // method to the layout.
            if (_tm1Connection.TM1ConnectionMethod == TM1ConnectionType.None)
            {
                _tm1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
            }
            // PasswordBox.Password is not a dependency property and cannot be bound, so it is
            // copied in here and copied back by pbPassword_PasswordChanged and SaveAndClose.
            pbPassword.Password = _tm1Connection.Password;
        }

        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            SetODataUrl();
            // Tests the connection as currently edited, before it is saved.
            _mainWindow.TestServerConnection(_tm1Connection);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SetODataUrl();
            SaveAndClose();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// The work runs on a thread-pool task, so the button handler returns at once while the
        /// server is queried. With a null connection nothing happens and the flags stay unchanged.
        /// </summary>
        private async void RefreshNamespacesButton_Click(object sender, RoutedEventArgs e)
        {
            await Task.Run(() => 
            {
                if (this._tm1Connection != null)
                {
                    this.IsLoading = true;
                    this.IsError = false;
                    TM1Server tm1Server = null;
                    try
                    {
                        // A new TM1Server is built from the current settings on each click, so
                        // edits made since the last refresh are used.
                        tm1Server = new TM1Server(this._tm1Connection);
                        this.CAMNamespaces = tm1Server.GetCAMNamespaces();
                        // CAMNamespaces is a plain auto-property, so bindings only see the new
                        // list because of this explicit notification.
                        this.NotifyPropertyChanged("CAMNamespaces");
                    }
                    catch (Exception ex)
                    {
                        // Failures are only logged and flagged; the previous namespace list stays
                        // in place.
                        this.IsError = true;
                        RendaTro.Log.WriteToErrorLog(ex);
                    }
                    finally
                    {
                        this.IsLoading = false;
                    }
                }
            });
        }

        private void BrowseIntallDirButton_Click(object sender, RoutedEventArgs e)
        {
            string directory = _tm1Connection.TM1InstallationDirectory;
            // Starts the picker at the current installation directory and keeps the old value if
            // the user cancels.
            if (BrowseFolder(ref directory) == System.Windows.Forms.DialogResult.OK)
            {
                TM1Connection.TM1InstallationDirectory = directory;
            }
        }

        private void BrowseCertPathButton_Click(object sender, RoutedEventArgs e)
        {
            // CertFile is filled with a folder chosen in the folder picker.
            string certFolder = _tm1Connection.CertFile;
            if (BrowseFolder(ref certFolder) == System.Windows.Forms.DialogResult.OK)
            {
                _tm1Connection.CertFile = certFolder;
            }
        }

        /// <summary>
        /// The window has two groups of radio buttons: server kind (rbTM1 or rbCAM) and login mode
        /// (integrated, predefined, user prompted). The clicked button is combined with the current
        /// state of the other group to form one TM1ConnectionType. For example, clicking
        /// rbPredefined while rbTM1 is unchecked gives CAMNamespacePredefined.
        /// </summary>
        private void rbConnectionMethod_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton rb = sender as System.Windows.Controls.RadioButton;

            switch (rb.Name)
            {
                // When no login mode is checked, the TM1 branch falls back to TM1Predefined.
                case "rbTM1":
                    if (rbIntegrated.IsChecked.HasValue && rbIntegrated.IsChecked.Value)
                    {
                        TM1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Integrated;
                    }
                    else
                    {
                        if (rbPredefined.IsChecked.HasValue && rbPredefined.IsChecked.Value)
                        {
                            TM1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
                        }
                        else if (rbUserPrompted.IsChecked.HasValue && rbUserPrompted.IsChecked.Value)
                        {
                            TM1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1UserPrompted;
                        }
                        else
                        {
                            TM1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
                        }
                    }
                    break;
                case "rbCAM":
                    if (rbIntegrated.IsChecked.HasValue && rbIntegrated.IsChecked.Value)
                    {
                        TM1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceIntegrated;
                    }
                    else
                    {
                        if (rbPredefined.IsChecked.HasValue && rbPredefined.IsChecked.Value)
                        {
                            TM1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespacePredefined;
                        }
                        else if (rbUserPrompted.IsChecked.HasValue && rbUserPrompted.IsChecked.Value)
                        {
                            TM1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceUserPrompted;
                        }
                    }
                    break;
                case "rbIntegrated":
                    if (rbTM1.IsChecked.HasValue && rbTM1.IsChecked.Value)
                    {
                        TM1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Integrated;
                    }
                    else
                    {
                        TM1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceIntegrated;
                    }
                    break;
                case "rbPredefined":
                    if (rbTM1.IsChecked.HasValue && rbTM1.IsChecked.Value)
                    {
                        TM1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1Predefined;
                    }
                    else
                    {
                        TM1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespacePredefined;
                    }
                    break;
                case "rbUserPrompted":
                    if (rbTM1.IsChecked.HasValue && rbTM1.IsChecked.Value)
                    {
                        TM1Connection.TM1ConnectionMethod = TM1ConnectionType.TM1UserPrompted;
                    }
                    else
                    {
                        TM1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespaceUserPrompted;
                    }
                    break;
                // Selecting a namespace forces CAM with a predefined login, whatever the other
                // buttons show.
                case "rbNamespace":
                    TM1Connection.TM1ConnectionMethod = TM1ConnectionType.CAMNamespacePredefined;
                    break;
            }
            NotifyPropertyChanged("ConnectionType");
        }

        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape acts like Cancel.
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        private void pbPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _tm1Connection.Password = pbPassword.Password;
        }

        private void SetODataUrl()
        {
            if (!String.IsNullOrEmpty(_tm1Connection.ODataURI))
            {
                _tm1Connection.ODataURI = _tm1Connection.ODataURI;
            }
        }

        private void SaveAndClose()
        {
            // Setting DialogResult on a window shown with ShowDialog closes it. The password is
            // copied again just before Close, so the latest box contents are kept even if no
            // change event fired.
            this.DialogResult = true;
            _tm1Connection.Password = pbPassword.Password;
            Close();
        }

        /// <summary>
        /// Shows the folder picker and returns its result. The path is passed by ref and is
        /// overwritten only on OK.
        /// </summary>
        private DialogResult BrowseFolder(ref string fill)
        {
            // Cancel is the default, so an exception thrown before the picker returns reports
            // Cancel and leaves the path unchanged.
            DialogResult retval = System.Windows.Forms.DialogResult.Cancel;
            try
            {
                _folderBrowserDialog.ShowNewFolderButton = true;
                // GetFullPath turns a relative path into an absolute one against the current
                // directory. An invalid path throws here and is handled by the catch below.
                if (!String.IsNullOrEmpty(fill)) { _folderBrowserDialog.SelectedPath = System.IO.Path.GetFullPath(fill); }
                retval = _folderBrowserDialog.ShowDialog();
                if (retval == System.Windows.Forms.DialogResult.OK)
                {
                    fill = _folderBrowserDialog.SelectedPath;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown to the user rather than rethrown, so the button
                // handler continues normally.
                RendaTro.Log.WriteToErrorLog(ex);
                System.Windows.Forms.MessageBox.Show(ex.Message, "Browse Folder Exception");

            }

            return retval;


        }
    }

    public class EnumBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Returns the enum member's name as a string, for example a TM1ConnectionType value
        /// becomes its name. A null value or a non-enum value throws inside the try and yields an
        /// empty string.
        /// </summary>
        public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                return Enum.GetName(value.GetType(), value);
            }
            catch
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            // Clicking a bound radio button sends its string parameter back, and it is parsed into
            // the target enum type. A missing parameter returns UnsetValue, so the source is left
            // unchanged.
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;
            return Enum.Parse(targetType, parameterString);
        }
    }

    

    public class StringBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Returns true when the value equals the parameter string. A null or non-string value
        /// becomes null here, so the result is false.
        /// </summary>
        public object Convert(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            // Without a parameter there is nothing to compare, and UnsetValue tells the binding to
            // use its fallback.
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            string valueString = value as string;

            return parameterString.Equals(valueString);
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, System.Globalization.CultureInfo culture)
        {
            // As in EnumBooleanConverter, the parameter string is parsed into the target enum
            // type. The incoming value is ignored.
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;
            return Enum.Parse(targetType, parameterString);
        }
    }
}
