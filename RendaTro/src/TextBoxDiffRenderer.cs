using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;

namespace RendaTro
{
    /// <summary>
    /// Marks the line differences between two text boxes with a coloured band behind each
    /// changed line, drawn in the grid under the box: red for a line only on the left, green for
    /// a line only on the right, yellow for a line changed on both.
    /// </summary>
    public class TextBoxDiffRenderer
    {
        private readonly Grid _leftGrid;
        private readonly TextBox _leftBox;
        private readonly Grid _rightGrid;
        private readonly TextBox _rightBox;

        public TextBoxDiffRenderer(Grid leftGrid, TextBox leftBox, Grid rightGrid, TextBox rightBox)
        {
            _leftGrid = leftGrid;
            _leftBox = leftBox;
            _rightGrid = rightGrid;
            _rightBox = rightBox;
        }

        /// <summary>
        /// Diffs the boxes' current text and redraws the bands.
        /// </summary>
        public void GenerateDiffView()
        {
            SideBySideDiffModel model = new SideBySideDiffBuilder(new Differ()).BuildDiffModel(_leftBox.Text, _rightBox.Text);
            Render(_leftGrid, _leftBox, model.OldText.Lines);
            Render(_rightGrid, _rightBox, model.NewText.Lines);
        }

        /// <summary>
        /// One grid row per line of the box, a line high. Imaginary lines stand for lines of the
        /// other side only and are not in the box, so they get no row.
        /// </summary>
        private static void Render(Grid grid, TextBox textBox, List<DiffPiece> lines)
        {
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.Margin = new Thickness(0, textBox.BorderThickness.Top + textBox.Padding.Top, 0, 0);
            double lineHeight = textBox.FontSize * textBox.FontFamily.LineSpacing;
            foreach (DiffPiece line in lines.Where(x => x.Type != ChangeType.Imaginary))
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(lineHeight) });
                Brush brush = GetBrush(line.Type);
                if (brush != null)
                {
                    var band = new Rectangle { Fill = brush };
                    Grid.SetRow(band, grid.RowDefinitions.Count - 1);
                    grid.Children.Add(band);
                }
            }
        }

        private static Brush GetBrush(ChangeType changeType)
        {
            switch (changeType)
            {
                case ChangeType.Deleted:
                    return new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0x00, 0x00));
                case ChangeType.Inserted:
                    return new SolidColorBrush(Color.FromArgb(0x60, 0x00, 0xC0, 0x00));
                case ChangeType.Modified:
                    return new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xD7, 0x00));
                default:
                    return null;
            }
        }
    }
}
