/*
 * Shows two texts side by side in editable boxes and redraws their differences once the user
 * pauses typing. Releasing a key other than navigation, caps lock or escape records the time and
 * arms a flag. A thread-pool timer checks that flag every 200 ms. When more than 500 ms have
 * passed since the last such key, it queues one redraw onto the UI thread and disarms the flag.
 * The timer is disposed when the window closes.
 */
using DiffPlex;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace RendaTro
{
    public partial class Viewer : Window
    {
        #region Constants
        const int TimerPollFrequency = 200;
        const int IdleTypingDelay = 500;
        #endregion Constants
        #region Fields
        TextBoxDiffRenderer _diffRenderer;
        bool _timerReady = false;
        List<Key> _nonModifyingKeys;
        DateTime _lastKeyPress;
        Differ _diff;
        System.Threading.Timer _diffTimer;
        #endregion Fields
        #region Constructors
        public Viewer(string text1, string text2)
        {
            InitializeComponent();
            _diff = new Differ();
            _nonModifyingKeys = new List<Key>()
                {
                  Key.Up,
                  Key.Left,
                  Key.Right,
                  Key.Down,
                  Key.PageDown,
                  Key.PageUp,
                  Key.CapsLock,
                  Key.Escape
                 };
            LeftBox.Text = text1;
            RightBox.Text = text2;
            _diffRenderer = new TextBoxDiffRenderer(this.LeftDiffGrid,
              LeftBox,
              RightDiffGrid,
              RightBox
             );
            // Redraws the differences once typing in either box pauses, until the window closes.
            _diffTimer = new System.Threading.Timer(DiffTimerCallback, null, TimerPollFrequency, TimerPollFrequency);
            // Disposing the timer stops callbacks from queuing redraws for a window that is gone.
            Closed += (sender, e) => _diffTimer.Dispose();
        }
        #endregion Constructors
        #region Methods
        private void DiffTimerCallback(object state)
        {
            // The timer callback runs on a thread-pool thread, so the redraw is sent to the
            // dispatcher instead of touching the controls here.
            if (_timerReady)
            {
                // If the user has been idle for a little while...
                if (TimeSpan.FromTicks(DateTime.Now.Ticks - _lastKeyPress.Ticks).TotalMilliseconds > IdleTypingDelay)
                {
                    // For example, a key released at time 0 is skipped by ticks at 200 and 400 ms
                    // and redrawn by a tick at 600 ms.
                    this.Dispatcher.BeginInvoke((Action)delegate()
                    {
                        _diffRenderer.GenerateDiffView();
                    }
                    );
                    // Disarming gives a single redraw per pause; the next qualifying key arms it
                    // again.
                    _timerReady = false;
                }
            }
        }

        public void GenerateDiff()
        {
            _diff.CreateLineDiffs(LeftBox.Text, RightBox.Text, true);
            // Redraws at once, without waiting for a typing pause.
            _diffRenderer.GenerateDiffView();
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys that cannot change the text leave both the timestamp and the flag alone.
            if (_nonModifyingKeys.Contains(e.Key))
                return;
            _lastKeyPress = DateTime.Now;
            _timerReady = true;
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
        #endregion Methods
    }
}
