/*
 * Shows progress for a work delegate and gives that work an IProgressContext, which is the window
 * itself. Through it the work sets the bar maximum, advances steps, posts status text, toggles the
 * cancel button and finally closes the window. The work runs either on the calling thread or on a
 * new thread. Every member that touches a control goes through the window's dispatcher, so it can
 * be called from either thread. Cancelling is cooperative: the button only sets a flag that the
 * work must poll through Canceled.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Threading;
using Telerik.Windows.Controls;

namespace RendaTro
{
  /// <summary>
  /// Interaction logic for ProgressWindow.xaml
  /// </summary>
  public partial class ProgressWindow : Window, IProgressContext
  {
    #region Fields
    bool _canceled = false;
    ProgressWorkerDelegate _workDelegate;
    #endregion Fields
    #region Constructors
    public ProgressWindow(ProgressWorkerDelegate workDelegate = null, bool startInBackground = false)
    {
      _workDelegate = workDelegate;
      InitializeComponent();
      // Without startInBackground the work runs inside the constructor, before the caller can show
      // the window.
      if (workDelegate != null)
        if (startInBackground)
        {
          Thread thread = new Thread(StartWork);
          thread.Start();
        }
        else
          StartWork();
    }
    #endregion Constructors
    #region Methods
    private void StartWork()
    {
      _workDelegate(this);
    }
    #endregion Methods

    #region Properties
    public bool Canceled
    {
      get { return _canceled; }
    }
    #endregion Properties

    #region Event Handling
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      _canceled = true;
    }
    #endregion Event Handling

    #region IProgressContext Members
    public void DoEvents()
    {
      // Invoking an empty delegate at Background priority returns only after queued
      // higher-priority work, such as rendering and input, has run. This lets the window refresh
      // while synchronous work holds the UI thread.
      Dispatcher.Invoke((Action)delegate
       {
       }, System.Windows.Threading.DispatcherPriority.Background);
    }

    public void Finish()
    {
      OnUiThread(() => this.Close());
    }

    private void OnUiThread(Action action)
    {
      // Runs the action directly on the UI thread; from any other thread it blocks until the
      // dispatcher has run it.
      if (Dispatcher.CheckAccess())
        action();
      else
        Dispatcher.Invoke(action);
    }

    public void NextStep(string status)
    {
      OnUiThread(() => {
      lbProgress.SetValue(Run.TextProperty, status);
      // Adds one per call but stops at the maximum: with a maximum of 3, the value goes 0, 1, 2, 3
      // and then stays at 3.
      double value = (double)pbProgress.GetValue(RadProgressBar.ValueProperty);
      if (value < pbProgress.Maximum)
        pbProgress.SetValue(RadProgressBar.ValueProperty,
          (double)pbProgress.GetValue(RadProgressBar.ValueProperty) + 1.0
         );
      });
    }

    public void SetCancelEnabled(bool value)
    {
      OnUiThread(() => CancelButton.IsEnabled = value);
    }

    public void SetProgressBarSize(double size)
    {
      OnUiThread(() => pbProgress.SetValue(RadProgressBar.MaximumProperty, size));
    }

    public void UpdateProgress(double progress)
    {
      OnUiThread(() => {
      // Clamps only at the top: 150 against a maximum of 100 is shown as 100.
      if (progress > pbProgress.Maximum)
        progress = pbProgress.Maximum;
      pbProgress.SetValue(RadProgressBar.ValueProperty, progress);
      });
    }

    public void UpdateStatus(string status)
    {
      OnUiThread(() => lbProgress.SetValue(Run.TextProperty, status));
    }

    public void UpdateStatus(string status, double progress)
    {
      UpdateProgress(progress);
      UpdateStatus(status);
    }
    #endregion IProgressContext Members
  }

  public interface IProgressContext
  {
    void DoEvents();

    void Finish();

    void NextStep(string status);

    void SetCancelEnabled(bool value);

    void SetProgressBarSize(double size);

    void UpdateProgress(double progress);

    void UpdateStatus(String status);

    void UpdateStatus(string status, double progress);

    bool Canceled { get; }
  }
}
