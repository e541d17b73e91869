// Stand-in for Telerik UI for WPF: writes a RadDocument as an HTML page.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Telerik.Windows.Documents.Model;

namespace Telerik.Windows.Documents.FormatProviders.Html
{
    public class HtmlFormatProvider
    {
        /// <summary>
        /// Writes the document to output as UTF-8 HTML: a div per section, a p per paragraph with
        /// its alignment and font size, a span per span, and a table per table with each cell's
        /// background. The stream is left open.
        /// </summary>
        public void Export(RadDocument document, Stream output)
        {
            var html = new StringBuilder("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\" />\n</head>\n<body>\n");

            foreach (Section section in document.Sections)
            {
                html.Append("<div>\n");
                AppendBlocks(html, section.Blocks);
                html.Append("</div>\n");
            }

            html.Append("</body>\n</html>\n");

            byte[] bytes = new UTF8Encoding(false).GetBytes(html.ToString());
            output.Write(bytes, 0, bytes.Length);
        }

        private static void AppendBlocks(StringBuilder html, List<Block> blocks)
        {
            foreach (Block block in blocks)
            {
                var paragraph = block as Paragraph;
                if (paragraph != null)
                {
                    html.AppendFormat("<p style=\"text-align: {0};{1}\">", paragraph.TextAlignment.ToString().ToLowerInvariant(), paragraph.FontSize.HasValue ? " " + FontSizeStyle(paragraph.FontSize.Value) : string.Empty);
                    foreach (Span span in paragraph.Inlines)
                    {
                        html.Append(span.FontSize.HasValue ? "<span style=\"" + FontSizeStyle(span.FontSize.Value) + "\">" : "<span>");
                        html.Append(WebUtility.HtmlEncode(span.Text)).Append("</span>");
                    }
                    html.Append("</p>\n");
                }

                var table = block as Table;
                if (table != null)
                {
                    html.Append("<table style=\"table-layout: fixed; width: 100%;\">\n");
                    foreach (TableRow row in table.Rows)
                    {
                        html.Append("<tr>\n");
                        foreach (TableCell cell in row.Cells)
                        {
                            if (cell.Background.HasValue)
                            {
                                html.AppendFormat("<td style=\"background-color: #{0:X2}{1:X2}{2:X2};\">\n", cell.Background.Value.R, cell.Background.Value.G, cell.Background.Value.B);
                            }
                            else
                            {
                                html.Append("<td>\n");
                            }
                            AppendBlocks(html, cell.Blocks);
                            html.Append("</td>\n");
                        }
                        html.Append("</tr>\n");
                    }
                    html.Append("</table>\n");
                }
            }
        }

        /// <summary>
        /// A CSS font size in pixels, the unit of the model's font sizes.
        /// </summary>
        private static string FontSizeStyle(double fontSize)
        {
            return string.Format(CultureInfo.InvariantCulture, "font-size: {0}px;", fontSize);
        }
    }
}
