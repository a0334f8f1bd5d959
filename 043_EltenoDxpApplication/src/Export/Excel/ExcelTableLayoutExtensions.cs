using System.Xml;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Tables;
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Elteno.Dxp.Application.Export.Excel
{
    /// <summary>
    /// Extensions to <see cref="ITableLayout"/> that helps with exporting to Excel format.
    /// </summary>
    internal static class ExcelTableLayoutExtensions
    {
        /// <summary>
        /// The default with of a column in a Excel file
        /// </summary>
        public const double ExcelDefaultColumnWidth = 9.0;

        /// <summary>
        /// The maximum allowed number of columns an Excel file might contain
        /// </summary>
        public const int ExcelMaxCols = 16384;

        /// <summary>
        /// Excel's limit on characters in one cell; longer text is cut to this length.
        /// </summary>
        private const int ExcelMaxCharsPerCell = 32767;

        /// <summary>
        /// The maximum allowed number of rows an Excel file might contain
        /// </summary>
        private const int ExcelMaxRows = 1048576;

        /// <summary>
        /// Counts the number of columns in the specified layout.
        ///
        /// This differs from <see cref="ITableLayout.ColumnCount"/>, due to the fact that
        /// Excel has a limit on the number of columns, as of date the limit is set to 16384.
        /// If the source contain more than this, the exported file will be truncated to fit Excel.
        /// </summary>
        /// <param name="layout">the layout information.</param>
        /// <returns>the number of columns in the layout, capped at Excel limitations.</returns>
        public static int ColumnCountExcelCompatible(this IReadonlyTableLayout layout)
        {
            return Math.Min(ExcelMaxCols, layout.ColumnCount);
        }

        /// <summary>
        /// Replaces invalid XML characters with a replacement character (U+25A1).
        /// </summary>
        /// <param name="text">A string to replace invalid XML characters in.</param>
        /// <returns>The provided string with invalid XML characters replaced with U+25A1. The original string if it doesn't contain any invalid XML characters.</returns>
        public static string ReplaceInvalidXmlChars(this string text)
        {
            // Null input returns null rather than throwing.
            return text?.ReplaceInvalidXmlChars('\u25A1').Aggregate("", (a, b) => a + b);
        }

        /// <summary>
        /// Counts the number of rows in the specified layout.
        ///
        /// This differs from <see cref="ITableLayout.RowCount"/>, due to the fact that
        /// Excel has a limit on the number of rows, as of date the limit is set to 1048576.
        /// If the source contain more than this, the exported file will be truncated to fit Excel.
        /// </summary>
        /// <param name="layout">the layout information.</param>
        /// <returns>the number of rows in the layout, capped at Excel limitations.</returns>
        public static int RowCountExcelCompatible(this IReadonlyTableLayout layout)
        {
            return Math.Min(ExcelMaxRows, layout.RowCount);
        }

        public static InlineString ToInlineString(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new InlineString();
            }

            // Truncation happens before character replacement, and a surrogate pair split at the
            // cut leaves a lone high surrogate that then becomes the replacement glyph.
            if (text.Length > ExcelMaxCharsPerCell)
            {
                text = text.Substring(0, ExcelMaxCharsPerCell);
            }

            return new InlineString() { Text = new Text(text.ReplaceInvalidXmlChars()) };
        }

        private static IEnumerable<char> ReplaceInvalidXmlChars(this string text, char missingGlyph)
        {
            for (var i = 0; i < text.Length; i++)
            {
                var ch = text[i];

                // Both halves of a valid surrogate pair are copied and the index skips the low
                // half; IsXmlSurrogatePair takes the low surrogate first, hence the argument
                // order.
                if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], ch))
                {
                    yield return ch;
                    yield return text[++i];
                }
                else if (XmlConvert.IsXmlChar(ch))
                {
                    yield return ch;
                }
                else
                {
                    // Each invalid char, including an unpaired surrogate, is replaced one for one,
                    // so the length is unchanged.
                    yield return missingGlyph;
                }
            }
        }
    }
}
