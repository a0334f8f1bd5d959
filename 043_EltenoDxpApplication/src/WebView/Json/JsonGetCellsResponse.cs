/*
 * Serializes the visible part of a table layout into one JSON reply, written by hand into a
 * chunked memory stream during construction. The constructor writes the scroll position, render
 * action and generation, then one entry for each of the four table regions, then optional tooltip,
 * highlight and performance data. Each region method clips the requested pixel rectangle to its
 * pane, maps it into table coordinates to find the cell range, and passes that range to
 * RenderCells, which calls ToJson once per written cell. GetContent hands the finished stream out,
 * and after that Dispose leaves it open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Styles;
using System.Drawing;

namespace Elteno.Dxp.Application.WebView.Json
{
    [DoNotUseOutsideAssembly]
    internal sealed class JsonGetCellsResponse : IReadResult, IDisposable
    {
        /// <summary>
        /// Holds the finished UTF-8 JSON, rewound to the start. It is assigned only when the
        /// constructor completes, so Dispose sees null after a failed build.
        /// </summary>
        private readonly ChunkedMemoryStream json;

        public JsonGetCellsResponse(
            TableLayoutInternal tableLayout,
            int requestGeneration,
            PixelRectangle valueCellsRect,
            PixelRectangle frozenRowsRect,
            PixelRectangle frozenColumnsRect,
            PixelRectangle topLeftCornerRect,
            PixelPoint scrollPosition,
            string renderAction,
            TableUrlGenerator imageUrlGenerator,
            PixelRectangle? streamingTooltipBounds = null,
            string streamingTooltipText = null,
            string streamingTooltipTupleId = null,
            JsonBundle streamingHighlight = null,
            JsonBundle performanceBundle = null)
        {
            // Disposed here only if building fails; on success the stream moves into the json
            // field.
            var dataStream = new ChunkedMemoryStream();
            try
            {
                // UTF-8 without a byte-order mark, and leaveOpen true, so disposing the writer
                // flushes its 1024-character buffer into dataStream without closing it. The
                // invariant writer keeps the numeric Write calls below culture-independent.
                using (var sb = new InvariantStreamWriter(dataStream, new UTF8Encoding(false), 1024, true))
                {
                    sb.Write("{\"scrollPosition\":");
                    JsonPixelPoint jsonScrollPosition = scrollPosition;
                    // Writing the object calls its ToString, which JsonBase overrides to return
                    // the serialized JSON.
                    sb.Write(jsonScrollPosition);
                    sb.Write(",");

                    sb.Write("\"renderAction\":");
                    // Serialized rather than written raw, so the string is quoted and escaped.
                    JsonSerializer.Serialize(sb, renderAction);
                    sb.Write(",");

                    sb.Write("\"generation\":");
                    sb.Write(requestGeneration.ToString(CultureInfo.InvariantCulture));
                    sb.Write(",");

                    // A region with zero width or height is written as null instead of an object.
                    // All four region keys are written either way, so the commas between them are
                    // unconditional.
                    if (valueCellsRect.Width != 0 && valueCellsRect.Height != 0)
                    {
                        RenderValueCells(tableLayout, imageUrlGenerator, requestGeneration, valueCellsRect, sb);
                    }
                    else
                    {
                        sb.Write("\"valueCells\": null");
                    }

                    sb.Write(",");
                    if (frozenRowsRect.Width != 0 && frozenRowsRect.Height != 0)
                    {
                        RenderFrozenRowsCells(tableLayout, imageUrlGenerator, requestGeneration, frozenRowsRect, sb);
                    }
                    else
                    {
                        sb.Write("\"frozenRowsCells\": null");
                    }

                    sb.Write(",");
                    if (frozenColumnsRect.Width != 0 && frozenColumnsRect.Height != 0)
                    {
                        RenderFrozenColumnsCells(tableLayout, imageUrlGenerator, requestGeneration, frozenColumnsRect, sb);
                    }
                    else
                    {
                        sb.Write("\"frozenColumnsCells\": null");
                    }

                    sb.Write(",");
                    if (topLeftCornerRect.Width != 0 && topLeftCornerRect.Height != 0)
                    {
                        RenderTopLeftCornerCells(tableLayout, imageUrlGenerator, requestGeneration, topLeftCornerRect, sb);
                    }
                    else
                    {
                        sb.Write("\"topLeftCornerCells\": null");
                    }

                    // Optional fields carry their own leading comma, because they follow the last
                    // region key and may be absent.
                    if (streamingTooltipBounds != null)
                    {
                        sb.Write(",\"tooltipBounds\":");
                        JsonPixelRectangle.ToJson(streamingTooltipBounds.Value, sb);
                        sb.Write(",\"tooltipText\":");
                        JsonSerializer.Serialize(sb, streamingTooltipText);

                        sb.Write(",\"tooltipTupleId\":");
                        JsonSerializer.Serialize(sb, streamingTooltipTupleId);
                    }

                    if (streamingHighlight != null)
                    {
                        sb.Write(",\"highlight\":");
                        JsonSerializer.Serialize(sb, streamingHighlight);
                    }

                    if (performanceBundle != null)
                    {
                        sb.Write(",\"performanceData\":");
                        performanceBundle.ToJson(sb);
                    }

                    sb.Write("}");
                }
                // Rewound so whoever reads the content starts at the first byte.
                dataStream.Position = 0;
                json = dataStream;
            }
            catch
            {
                // The partial stream is released, and the original exception is rethrown
                // unchanged.
                dataStream?.Dispose();
                throw;
            }
        }

        /// <summary>
        /// From here on Dispose leaves the stream open, so the returned content can still read it.
        /// Calling this more than once wraps the same stream each time.
        /// </summary>
        public HttpContent GetContent()
        {
            getContentCalled = true;
            return new HttpContent("application/json;charset=UTF-8", json);
        }

        private bool getContentCalled;

        /// <summary>
        /// Returns a new empty array on each access, so no extra headers are supplied.
        /// </summary>
        public string[] HttpHeaders => new string[0];

        public HttpStatusCode HttpStatusCode => HttpStatusCode.OK;

        public ReadResultStatus Status => ReadResultStatus.Ok;

        /// <summary>
        /// Disposes the stream only if it was never handed out through GetContent.
        /// </summary>
        public void Dispose()
        {
            if (!getContentCalled)
            {
                json?.Dispose();
            }
        }

        /// <summary>
        /// Near maps to left and Center maps to center. Far and any other value return an empty
        /// string, which makes ToJson leave out the align key.
        /// </summary>
        private static string GetTextAlign(TableCell cell)
        {
            string text = string.Empty;
            switch (cell.HorizontalAlignmentInternal)
            {
                case Elteno.Dxp.Drawing.Enums.SfStringAlignment.Near:
                    text = "left";
                    break;
                case Elteno.Dxp.Drawing.Enums.SfStringAlignment.Center:
                    text = "center";
                    break;
                case Elteno.Dxp.Drawing.Enums.SfStringAlignment.Far:
                    // right is the default
                    break;
                default:
                    break;
            }
            return text;
        }

        /// <summary>
        /// Unknown values return an empty string, and ToJson then leaves out the valign key.
        /// </summary>
        private static string GetVerticalTextAlign(TableCell cell)
        {
            switch (cell.StyleBox.VerticalTextAlign)
            {
                case VerticalTextAlign.Top:
                    return "top";
                case VerticalTextAlign.Middle:
                    return "middle";
                case VerticalTextAlign.Bottom:
                    return "bottom";
                default:
                    return string.Empty;
            }
        }

        // Simple regex to filter out non-printable characters (mostly to catch tabs which are escaped as %09 (in uri format) and otherwise later breaks the url-encoded <a href=""></a> links in the html).
        private static readonly Regex NonPrintableCharacters = new Regex(@"\p{C}+");

        /// <summary>
        /// Writes one cell as a JSON object with short keys: b holds x, y, width and height, and r
        /// and c hold the cell's range start. Most other keys appear only when they differ from a
        /// default, but fontWeight and fontStyle are always written. Numbers go through sb's format
        /// provider, which is invariant for the writer the constructor creates.
        /// </summary>
        private static void ToJson(TextWriter sb, TableCell tableCell, TableLayoutInternal tableLayout, int requestGeneration, TableUrlGenerator imageUrlGenerator)
        {
            var size = new Size(tableCell.Size.Width, tableCell.Size.Height);

            sb.Write("{");

            // Cells in both the frozen rows and the frozen columns match none of the branches
            // below and keep their table position, because the top-left corner starts at the table
            // origin. Example with FrozenColumnsWidth 80 and FrozenRowsHeight 30: a value cell at
            // (200, 100) is written at (120, 70).
            JsonPixelPoint pixelPoint = tableCell.PixelBounds.Location;

            if (tableCell.ColumnIndex < tableLayout.FrozenColumnCount && tableCell.RowIndex >= tableLayout.FrozenRowCount)
            {
                //frozen column cells are positioned in absolute coordinates from the top-left of the table, but we need to shift them to be
                //relative to the top-left of the frozen column
                pixelPoint.y -= tableLayout.FrozenRowsHeight;
            }
            else if (tableCell.ColumnIndex >= tableLayout.FrozenColumnCount && tableCell.RowIndex < tableLayout.FrozenRowCount)
            {
                //frozen row cells are positioned in absolute coordinates from the top-left of the table, but we need to shift them to be
                //relative to the top-left of the frozen row
                pixelPoint.x -= tableLayout.FrozenColumnsWidth;
            }
            else if (tableCell.ColumnIndex >= tableLayout.FrozenColumnCount && tableCell.RowIndex >= tableLayout.FrozenRowCount)
            {
                //value cell are positioned in absolute coordinates from the top-left of the table, but we need to shift them to be
                //relative to the top-left of the value cell.
                pixelPoint.x -= tableLayout.FrozenColumnsWidth;
                pixelPoint.y -= tableLayout.FrozenRowsHeight;
            }

            sb.Write("\"b\":[");
            sb.Write(pixelPoint.x);
            sb.Write(",");
            sb.Write(pixelPoint.y);
            sb.Write(",");
            sb.Write(size.Width);
            sb.Write(",");
            sb.Write(size.Height);
            sb.Write("]");

            // r and c come from the cell's range, so a merged cell reports the first row and
            // column of the merge rather than its own RowIndex and ColumnIndex.
            sb.Write(",\"r\":");
            sb.Write(tableCell.Range.FirstRowIndex);
            sb.Write(",\"c\":");
            sb.Write(tableCell.Range.FirstColumnIndex);
            var textLines = 1;

            if (tableCell.WordWrap)
            {
                var lineHeight = FontHeightCache.GetHeight(tableCell.FontInternal);
                // Integer division gives the number of whole lines that fit. For example, height
                // 60 with line height 16 gives 3, and that count feeds TruncateText. Without word
                // wrap, one line is assumed.
                textLines = tableCell.Size.Height / lineHeight;
                sb.Write(",\"lineHeight\":\"");
                sb.Write(lineHeight);
                sb.Write("px\"");
            }
            if (tableCell.CanHaveImage)
            {
                // Bullet graph, sparkline and icon miniatures are sent as a render bundle. Any
                // other image cell gets a URL from the generator, which also receives the request
                // generation.
                if (tableCell.MiniatureVisualizationCell is BulletGraphCell
                    || tableCell.MiniatureVisualizationCell is SparklineCell
                    || tableCell.MiniatureVisualizationCell is IconCell)
                {
                    var bundle = tableCell.MiniatureVisualizationCell.GetRenderBundle(tableCell.MiniatureVisualization, tableCell.StyleBox);
                    // If the miniature yields no bundle, neither renderBundle nor imageUrl is
                    // written for this cell.
                    if (bundle != null)
                    {
                        sb.Write(",\"renderBundle\":");
                        sb.Write(bundle.ToJson());
                    }
                }
                else
                {
                    sb.Write(",\"imageUrl\":\"");
                    sb.Write(HttpUtility.JavaScriptStringEncode(imageUrlGenerator(tableLayout, tableCell, requestGeneration).ToString()));
                    sb.Write("\"");
                }
            }
            else
            {
                sb.Write(", \"text\":\"");
                // The text is truncated first, then HTML-encoded, then escaped for a JSON string
                // literal, so after parsing the client holds HTML-entity-encoded text.
                sb.Write(HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(TruncateText(tableCell.Size.Width, textLines, tableCell.Text))));
                sb.Write("\"");
            }
            ColorInfo bgColorInfo = tableCell.BackgroundColorInfo;
            if (!bgColorInfo.IsTransparent)
            {
                // ColorTranslator.ToHtml yields a named HTML color or a #RRGGBB string.
                var bgColor = ColorTranslator.ToHtml(tableCell.BackgroundColor);
                sb.Write(",\"bgColor\":\"");
                sb.Write(HttpUtility.JavaScriptStringEncode(bgColor));
                sb.Write("\"");
            }

            ColorInfo fgColorInfo = tableCell.TextColorInfo;
            // The text color is written only when it differs from the theme's primary text color.
            if (!fgColorInfo.Equals(tableCell.ThemeTextColorPrimary))
            {
                sb.Write(",\"color\":\"");
                sb.Write(HttpUtility.JavaScriptStringEncode(ColorTranslator.ToHtml(fgColorInfo.ToColor())));
                sb.Write("\"");
            }
            if (tableCell.BorderStyle == TableCellBorderStyle.None)
            {
                sb.Write(",\"hideBorder\":");
                sb.Write("true");
            }
            if (!string.IsNullOrEmpty(tableCell.Link))
            {
                var linkText = NonPrintableCharacters.Replace(tableCell.Link, string.Empty);
                // A link that fails to parse is dropped without any output. Relative links are
                // kept without further checks. An absolute link is kept only if WebLink.Validate
                // accepts it.
                if (Uri.TryCreate(linkText, UriKind.RelativeOrAbsolute, out Uri uri))
                {
                    if (!uri.IsAbsoluteUri || WebLink.Validate(uri))
                    {
                        // Absolute non-file URIs use AbsoluteUri, the escaped canonical form.
                        // Relative and file URIs use ToString, the unescaped form.
                        string uriString = uri.IsAbsoluteUri && !uri.IsFile ? uri.AbsoluteUri : uri.ToString();
                        sb.Write(",\"link\":{\"uri\":\"");
                        sb.Write(HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(uriString)));
                        sb.Write("\", \"isAbsolute\":");
                        sb.Write(!uri.IsAbsoluteUri ? "false" : "true");
                        sb.Write("}");
                    }
                }
            }
            if (tableCell.TextOrientation == Elteno.Dxp.Framework.Styles.Textorientation.OrientationEnum.Vertical)
            {
                // These flags are OR-ed into the cell itself, so the change outlives this call.
                // Serializing the same cell again leaves the value unchanged.
                tableCell.CellClassFlag |= CellClassFlag.TextOrientationVertical;
            }
            if (tableCell.WordWrap)
            {
                tableCell.CellClassFlag |= CellClassFlag.Wrap;
            }
            var cellTypes = (int)tableCell.CellClassFlag;
            // cellTypes is written only when the combined flag value is greater than 1.
            if (cellTypes > 1)
            {
                sb.Write(",\"cellTypes\":");
                sb.Write(cellTypes);
            }

            var textalign = GetTextAlign(tableCell);
            if (!string.IsNullOrWhiteSpace(textalign))
            {
                sb.Write(",\"align\":\"");
                sb.Write(textalign);
                sb.Write("\"");
            }

            var textVerticalAlign = GetVerticalTextAlign(tableCell);
            if (!string.IsNullOrWhiteSpace(textVerticalAlign))
            {
                sb.Write(",\"valign\":\"");
                sb.Write(textVerticalAlign);
                sb.Write("\"");
            }

            // The vertical sort mode is read first and the horizontal one second, so a horizontal
            // sort wins when both are set. For example, Ascending vertical with Descending
            // horizontal writes right.
            string sort = null;
            var sortDimension = tableCell.SortMode;
            switch (sortDimension)
            {
                case TableCell.ColumnSortMode.None:
                    break;
                case TableCell.ColumnSortMode.Ascending:
                    sort = "up";
                    break;
                case TableCell.ColumnSortMode.Descending:
                    sort = "down";
                    break;
            }
            switch (tableCell.HorizontalSortMode)
            {
                case TableCell.ColumnSortMode.None:
                    break;
                case TableCell.ColumnSortMode.Ascending:
                    sort = "left";
                    break;
                case TableCell.ColumnSortMode.Descending:
                    sort = "right";
                    break;
            }

            if (sort != null)
            {
                sb.Write(",\"sort\":\"");
                sb.Write(sort);
                sb.Write("\"");
            }
            // The key is written whenever PendingValueKey is non-null, including an empty string.
            if (tableCell.PendingValueKey != null)
            {
                sb.Write(",\"key\":\"");
                sb.Write(HttpUtility.JavaScriptStringEncode(tableCell.PendingValueKey));
                sb.Write("\"");
            }
            if (tableCell.ActionEnabled)
            {
                sb.Write(",\"actionEnabled\":");
                sb.Write(!tableCell.ActionEnabled ? "false" : "true");
            }
            sb.Write(",\"fontWeight\":\"");
            sb.Write(!tableCell.FontBold ? "normal\"" : "bold\"");
            sb.Write(",\"fontStyle\":\"");
            sb.Write(!tableCell.FontItalic ? "normal\"" : "italic\"");

            // The test markup holds the cell's own RowIndex and ColumnIndex as strings, unlike r
            // and c, which come from the range.
            if (FeatureToggles.EnableDesktopClientTestMarkups)
            {
                sb.Write(",\"desktopClientTestMarkups\":{");
                sb.Write("\"rowIndex\":\"");
                sb.Write(tableCell.RowIndex);
                sb.Write('\"');
                sb.Write(",\"columnIndex\":\"");
                sb.Write(tableCell.ColumnIndex);
                sb.Write('\"');
                sb.Write('}');
            }
            sb.Write('}');
        }

        /// <summary>
        /// Caps the text at width × lines ÷ 2 characters, with a floor of 500. Width 200 with 3
        /// lines gives 300, which is raised to 500; width 400 with 4 lines gives 800. Null or empty
        /// text comes back as is.
        /// </summary>
        private static string TruncateText(int width, int numberOfLines, string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            //make a reasable guess at how many chars we will use to fill the TableCell.
            //What we are trying to do is not kill the browser on rendering by returning teeny tiny chars for a cell with a limited height and width.
            var maxNumberOfCharsForSuitableNumberOfLines = width * numberOfLines / 2;

            if (maxNumberOfCharsForSuitableNumberOfLines < 500) maxNumberOfCharsForSuitableNumberOfLines = 500;
            if (text.Length > maxNumberOfCharsForSuitableNumberOfLines) return text.Substring(0, maxNumberOfCharsForSuitableNumberOfLines);

            return text;
        }

        /// <summary>
        /// Writes the cells of cellRange as a JSON array, and the first flag puts commas only
        /// between items. Cells with zero width or height are skipped. A cell flagged
        /// IsUpperLeftInRange is written directly. Any other cell belongs to a merged range: if
        /// that range starts inside cellRange the cell is skipped, and otherwise it is written
        /// once. renderedCellRanges is created on first need and blocks repeats of the same range.
        /// </summary>
        private static void RenderCells(TableLayoutInternal tableLayout, TableUrlGenerator imageUrlGenerator, int requestGeneration, CellRange cellRange, TextWriter sb)
        {
            sb.Write("[");

            //we keep track of image cell ranges we've seen so we can avoid rendering the image cell more than once
            List<CellRange> renderedCellRanges = null;

            IEnumerable<TableCell> cells = tableLayout.GetCells(cellRange);
            var first = true;
            foreach (TableCell tableCell in cells)
            {
                if (tableCell.Bounds.Width != 0 && tableCell.Bounds.Height != 0)
                {
                    if (tableCell.IsUpperLeftInRange)
                    {
                        if (!first) sb.Write(",");
                        first = false;
                        ToJson(sb, tableCell, tableLayout, requestGeneration, imageUrlGenerator);
                    }
                    else
                    {
                        //avoid duplicates rendering of image cells, we've seen this cell before
                        if (!cellRange.Contains(tableCell.Range.FirstRowIndex, tableCell.Range.FirstColumnIndex))
                        {
                            if (renderedCellRanges == null || !renderedCellRanges.Exists(range => range == tableCell.Range))
                            {
                                if (renderedCellRanges == null)
                                {
                                    renderedCellRanges = new List<CellRange>();
                                }
                                if (!first) sb.Write(",");
                                ToJson(sb, tableCell, tableLayout, requestGeneration, imageUrlGenerator);
                                first = false;
                                renderedCellRanges.Add(tableCell.Range);
                            }
                        }

                    }
                    // Cancellation is polled after each non-empty cell. If the poll throws, the
                    // constructor's catch disposes the partial stream and rethrows.
                    ProgressService.CurrentProgress.CheckCancel();
                }
            }
            sb.Write("]");
        }

        /// <summary>
        /// invalidRect arrives in the frozen-columns pane's own coordinates. It is a struct copy,
        /// so Intersect and Offset don't change the caller's value. The rectangle is clipped to the
        /// pane, shifted down by FrozenRowsHeight into table coordinates for the cell lookup, and
        /// the resulting bounds are shifted back up. Example with FrozenRowsHeight 30: the pane
        /// rectangle (0, 50, 80, 100) is looked up as (0, 80, 80, 100).
        /// </summary>
        private static void RenderFrozenColumnsCells(TableLayoutInternal tableLayout, TableUrlGenerator imageUrlGenerator, int requestGeneration, PixelRectangle invalidRect, TextWriter sb)
        {
            //ignore frozen rows
            invalidRect.Intersect(new PixelRectangle(0, 0, tableLayout.FrozenColumnsWidth, tableLayout.ContentCellsHeight));
            //move to value area
            PixelRectangle offsetRect = invalidRect;
            offsetRect.Offset(0, tableLayout.FrozenRowsHeight);

            // An empty clip uses CellRange.Empty instead of calling GetCellRange.
            CellRange cellRange = offsetRect.Height == 0 || offsetRect.Width == 0 ? CellRange.Empty : tableLayout.GetCellRange(offsetRect);

            PixelRectangle cellsBounds = tableLayout.GetCellsBounds(cellRange);
            //remove offset since we want positions related to frozen column's coordinates
            cellsBounds.Offset(0, -tableLayout.FrozenRowsHeight);

            sb.Write("\"frozenColumnsCells\":{\"cells\":");
            RenderCells(tableLayout, imageUrlGenerator, requestGeneration, cellRange, sb);

            sb.Write(",\"bounds\":");
            JsonPixelRectangle.ToJson(cellsBounds, sb);
            sb.Write("}");
        }

        /// <summary>
        /// Mirrors the frozen-columns method on the other axis. The rectangle is clipped to
        /// ContentCellsWidth by FrozenRowsHeight and shifted right by FrozenColumnsWidth for the
        /// lookup. Example with FrozenColumnsWidth 80: (10, 0, 100, 30) is looked up as (90, 0,
        /// 100, 30).
        /// </summary>
        private static void RenderFrozenRowsCells(TableLayoutInternal tableLayout, TableUrlGenerator imageUrlGenerator, int requestGeneration, PixelRectangle invalidRect, TextWriter sb)
        {
            //ignore frozen columns
            invalidRect.Intersect(new PixelRectangle(0, 0, tableLayout.ContentCellsWidth, tableLayout.FrozenRowsHeight));
            //move to value area
            PixelRectangle offsetRect = invalidRect;
            offsetRect.Offset(tableLayout.FrozenColumnsWidth, 0);

            CellRange cellRange = offsetRect.Height == 0 || offsetRect.Width == 0 ? CellRange.Empty : tableLayout.GetCellRange(offsetRect);

            PixelRectangle cellsBounds = tableLayout.GetCellsBounds(cellRange);
            //remove offset since we want positions related to frozen row's coordinates
            cellsBounds.Offset(-tableLayout.FrozenColumnsWidth, 0);

            sb.Write("\"frozenRowsCells\":{\"cells\":");
            RenderCells(tableLayout, imageUrlGenerator, requestGeneration, cellRange, sb);

            sb.Write(",\"bounds\":");
            JsonPixelRectangle.ToJson(cellsBounds, sb);
            sb.Write("}");
        }

        /// <summary>
        /// The corner pane starts at the table origin, so its clip to FrozenColumnsWidth by
        /// FrozenRowsHeight is used for the lookup with no offset, and the bounds need no shift
        /// back.
        /// </summary>
        private static void RenderTopLeftCornerCells(TableLayoutInternal tableLayout, TableUrlGenerator imageUrlGenerator, int requestGeneration, PixelRectangle invalidRect, TextWriter sb)
        {
            invalidRect.Intersect(new PixelRectangle(0, 0, tableLayout.FrozenColumnsWidth, tableLayout.FrozenRowsHeight));
            PixelRectangle offsetRect = invalidRect;

            CellRange cellRange = offsetRect.Height == 0 || offsetRect.Width == 0 ? CellRange.Empty : tableLayout.GetCellRange(offsetRect);

            PixelRectangle cellsBounds = tableLayout.GetCellsBounds(cellRange);

            sb.Write("\"topLeftCornerCells\":{\"cells\":");
            RenderCells(tableLayout, imageUrlGenerator, requestGeneration, cellRange, sb);

            sb.Write(",\"bounds\":");
            JsonPixelRectangle.ToJson(cellsBounds, sb);
            sb.Write("}");
        }

        /// <summary>
        /// The rectangle is clipped to the content size and then shifted by both frozen sizes. With
        /// 80 and 30, a pane rectangle (0, 0, 500, 300) is looked up at (80, 30, 500, 300). The
        /// bounds are shifted back by the same amounts, matching the per-cell shift in ToJson.
        /// </summary>
        private static void RenderValueCells(TableLayoutInternal tableLayout, TableUrlGenerator imageUrlGenerator, int requestGeneration, PixelRectangle invalidRect, TextWriter sb)
        {
            //ignore frozen columns
            invalidRect.Intersect(new PixelRectangle(0, 0, tableLayout.ContentCellsWidth, tableLayout.ContentCellsHeight));
            //move to value area
            PixelRectangle offsetRect = invalidRect;
            offsetRect.Offset(tableLayout.FrozenColumnsWidth, tableLayout.FrozenRowsHeight);

            CellRange cellRange = offsetRect.Height == 0 || offsetRect.Width == 0 ? CellRange.Empty : tableLayout.GetCellRange(offsetRect);

            PixelRectangle cellsBounds = tableLayout.GetCellsBounds(cellRange);
            //remove offset since we want positions related to the value area
            cellsBounds.Offset(-tableLayout.FrozenColumnsWidth, -tableLayout.FrozenRowsHeight);

            // The key matches the null entry the constructor writes when this region is empty.
            sb.Write("\"valueCells\":{\"cells\":");
            RenderCells(tableLayout, imageUrlGenerator, requestGeneration, cellRange, sb);

            sb.Write(",\"bounds\":");
            JsonPixelRectangle.ToJson(cellsBounds, sb);
            sb.Write("}");
        }


    }
}
