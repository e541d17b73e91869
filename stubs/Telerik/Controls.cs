// Stand-in for Telerik UI for WPF: the plain controls, each the WPF control it is modelled on.
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Documents;
using Telerik.Windows.Documents.Layout;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class RadComboBox : ComboBox
    {
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    public class RadTabControl : TabControl
    {
    }

    public class RadTabItem : TabItem
    {
    }

    public class RadProgressBar : ProgressBar
    {
    }

    /// <summary>
    /// A data grid; it has no group panel, so ShowGroupPanel only records the setting.
    /// </summary>
    public class RadGridView : DataGrid
    {
        public bool ShowGroupPanel { get; set; }
    }

    /// <summary>
    /// A text box for a number.
    /// </summary>
    public class RadNumericUpDown : TextBox
    {
        public double Minimum { get; set; }

        public bool IsInteger { get; set; }

        /// <summary>
        /// The number in the box, rounded when IsInteger is set and never below Minimum; null when
        /// the text is not a number. Setting it writes the number into the box.
        /// </summary>
        public double? Value
        {
            get
            {
                double value;
                if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                {
                    return null;
                }

                return Math.Max(Minimum, IsInteger ? Math.Round(value) : value);
            }
            set
            {
                Text = value.HasValue ? value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
            }
        }
    }

    /// <summary>
    /// A read-only rich text box that shows a RadDocument.
    /// </summary>
    public class RadRichTextBox : RichTextBox
    {
        private RadDocument _document;

        public RadRichTextBox()
        {
            // Edits would change only the shown copy, not the RadDocument, so none are allowed.
            IsReadOnly = true;
        }

        /// <summary>
        /// Setting the document lays it out again as the flow document the box shows.
        /// </summary>
        public new RadDocument Document
        {
            get
            {
                return _document;
            }
            set
            {
                _document = value;
                base.Document = value == null ? new FlowDocument() : FlowDocumentLayout.Create(value);
            }
        }
    }
}
