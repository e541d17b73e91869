// Stand-in for Telerik UI for WPF: the document model (sections of paragraphs and tables).
using System.Collections.Generic;
using System.Windows.Media;

namespace Telerik.Windows.Documents.Model
{
    public enum RadTextAlignment
    {
        Left
    }

    public enum TableLayoutMode
    {
        Fixed
    }

    public class RadDocument
    {
        public RadDocument()
        {
            Sections = new List<Section>();
        }

        public List<Section> Sections { get; }
    }

    /// <summary>
    /// A paragraph or a table.
    /// </summary>
    public abstract class Block
    {
    }

    public class Section
    {
        public Section()
        {
            Blocks = new List<Block>();
        }

        public List<Block> Blocks { get; }
    }

    /// <summary>
    /// A paragraph of spans. A null FontSize, here and on a span, leaves the size to the reader.
    /// </summary>
    public class Paragraph : Block
    {
        public Paragraph()
        {
            Inlines = new List<Span>();
        }

        public List<Span> Inlines { get; }

        public RadTextAlignment TextAlignment { get; set; }

        public double? FontSize { get; set; }
    }

    public class Span
    {
        public Span(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public double? FontSize { get; set; }
    }

    public class Table : Block
    {
        public Table()
        {
            Rows = new List<TableRow>();
        }

        public List<TableRow> Rows { get; }

        public TableLayoutMode LayoutMode { get; set; }
    }

    public class TableRow
    {
        public TableRow()
        {
            Cells = new List<TableCell>();
        }

        public List<TableCell> Cells { get; }
    }

    /// <summary>
    /// A cell of blocks; a null Background leaves the cell unpainted.
    /// </summary>
    public class TableCell
    {
        public TableCell()
        {
            Blocks = new List<Block>();
        }

        public List<Block> Blocks { get; }

        public Color? Background { get; set; }
    }
}
