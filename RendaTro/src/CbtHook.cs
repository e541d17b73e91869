/*
 * Builds a message box by hand as a WinForms form, because a stock message box has no check box.
 * Show lays out the icon, text, check box and buttons in a two-column table. GetResults turns the
 * MessageBoxButtons choice into button results, and GetIcon turns the icon choice into a system
 * icon. GetOwner borrows the handle of the active WPF window to own the modal dialog, and Show
 * releases that handle after the dialog closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Interop;

namespace CbtHook
{
    /// <summary>
    /// A message box with a check box under its text, centred over the active window of the
    /// program.
    /// </summary>
    public class MessageBoxEx
    {
        /// <summary>
        /// Shows the box and returns the button pressed; checkedValue tells whether the check box was
        /// ticked. defaultResult names the button Enter presses. Closing the box counts as Cancel
        /// when there is a Cancel button.
        /// </summary>
        public DialogResult Show(DialogResult defaultResult, string checkBoxText, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, out bool checkedValue)
        {
            using (var form = new Form())
            using (var checkBox = new CheckBox())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                // No size is set anywhere, so GrowAndShrink lets the form take exactly the size of
                // its layout.
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.StartPosition = FormStartPosition.CenterParent;

                // Column 0 holds only the icon in row 0; column 1 holds the text, the check box
                // and the buttons in rows 0 to 2.
                var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
                Icon iconImage = GetIcon(icon);
                if (iconImage != null)
                {
                    layout.Controls.Add(new PictureBox { Image = iconImage.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize }, 0, 0);
                }
                // A MaximumSize of 400 by 0 wraps the text at 400 pixels and lets its height grow
                // without limit.
                layout.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0) }, 1, 0);
                checkBox.Text = checkBoxText;
                checkBox.AutoSize = true;
                layout.Controls.Add(checkBox, 1, 1);

                var buttonPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
                // RightToLeft flow puts the first control added at the right, so adding in reverse
                // keeps the natural order: YesNoCancel adds Cancel, No, Yes and shows Yes, No,
                // Cancel.
                foreach (DialogResult result in Enumerable.Reverse(GetResults(buttons)))
                {
                    // Setting DialogResult on the button makes a click close the modal form with
                    // that result; the caption is the enum name, such as "Retry".
                    var button = new Button { Text = result.ToString(), DialogResult = result };
                    buttonPanel.Controls.Add(button);
                    // When defaultResult is not one of these buttons, the form gets no
                    // AcceptButton and Enter presses nothing.
                    if (result == defaultResult)
                    {
                        form.AcceptButton = button;
                    }
                    // As CancelButton, this button is also pressed by Escape.
                    if (result == DialogResult.Cancel)
                    {
                        form.CancelButton = button;
                    }
                }
                layout.Controls.Add(buttonPanel, 1, 2);
                form.Controls.Add(layout);

                NativeWindow owner = GetOwner();
                try
                {
                    DialogResult dialogResult = form.ShowDialog(owner);
                    // The check box is read here, while the using block still holds it.
                    checkedValue = checkBox.Checked;
                    return dialogResult;
                }
                finally
                {
                    if (owner != null)
                    {
                        // ReleaseHandle only detaches the wrapper from the borrowed handle and
                        // leaves the WPF window open; the finally block releases it even when
                        // ShowDialog throws.
                        owner.ReleaseHandle();
                    }
                }
            }
        }

        private static DialogResult[] GetResults(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel:
                    return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.YesNo:
                    return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.YesNoCancel:
                    return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.RetryCancel:
                    return new[] { DialogResult.Retry, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore:
                    return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                // MessageBoxButtons.OK, and any value not listed above, gets a single OK button.
                default:
                    return new[] { DialogResult.OK };
            }
        }

        private static Icon GetIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Error:
                    return SystemIcons.Error;
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning;
                case MessageBoxIcon.Information:
                    return SystemIcons.Information;
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                // Hand, Stop, Exclamation and Asterisk share values with the cases above, so only
                // None and unlisted values reach this default, which shows no icon.
                default:
                    return null;
            }
        }

        /// <summary>
        /// The program's active window, which the box is centred over; null when there is none.
        /// </summary>
        private static NativeWindow GetOwner()
        {
            // Only WPF windows are searched, so a program without a WPF Application gets a null
            // owner.
            System.Windows.Window window = System.Windows.Application.Current == null ? null : System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().FirstOrDefault(x => x.IsActive);
            if (window == null)
            {
                return null;
            }
            var owner = new NativeWindow();
            // WindowInteropHelper supplies the WPF window's native handle, and the NativeWindow
            // wrapper lets ShowDialog take that window as its owner.
            owner.AssignHandle(new WindowInteropHelper(window).Handle);
            return owner;
        }
    }
}
