// Stand-in for Telerik UI for WPF: lays a RadDocument out as a WPF flow document for the rich text box.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Model = Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.Layout
{
    internal static class FlowDocumentLayout
    {
        /// <summary>
        /// A flow document with a section per section, a paragraph of runs per paragraph and a
        /// table per table.
        /// </summary>
        internal static FlowDocument Create(Model.RadDocument document)
        {
            var flowDocument = new FlowDocument();

            foreach (Model.Section section in document.Sections)
            {
                var flowSection = new Section();
                AddBlocks(flowSection.Blocks, section.Blocks);
                flowDocument.Blocks.Add(flowSection);
            }

            return flowDocument;
        }

        private static void AddBlocks(BlockCollection target, List<Model.Block> blocks)
        {
            foreach (Model.Block block in blocks)
            {
                var paragraph = block as Model.Paragraph;
                if (paragraph != null)
                {
                    var flowParagraph = new Paragraph();
                    flowParagraph.TextAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), paragraph.TextAlignment.ToString());
                    if (paragraph.FontSize.HasValue)
                    {
                        flowParagraph.FontSize = paragraph.FontSize.Value;
                    }

                    foreach (Model.Span span in paragraph.Inlines)
                    {
                        var run = new Run(span.Text);
                        if (span.FontSize.HasValue)
                        {
                            run.FontSize = span.FontSize.Value;
                        }
                        flowParagraph.Inlines.Add(run);
                    }

                    target.Add(flowParagraph);
                }

                var table = block as Model.Table;
                if (table != null)
                {
                    var rowGroup = new TableRowGroup();
                    foreach (Model.TableRow row in table.Rows)
                    {
                        var flowRow = new TableRow();
                        foreach (Model.TableCell cell in row.Cells)
                        {
                            var flowCell = new TableCell();
                            if (cell.Background.HasValue)
                            {
                                flowCell.Background = new SolidColorBrush(cell.Background.Value);
                            }
                            AddBlocks(flowCell.Blocks, cell.Blocks);
                            flowRow.Cells.Add(flowCell);
                        }
                        rowGroup.Rows.Add(flowRow);
                    }

                    var flowTable = new Table();
                    flowTable.RowGroups.Add(rowGroup);
                    target.Add(flowTable);
                }
            }
        }
    }
}
