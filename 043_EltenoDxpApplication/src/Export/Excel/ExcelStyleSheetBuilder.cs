/*
 * Turns table cell styles into an Open XML stylesheet by giving each distinct font, fill, border
 * and style a zero-based index in its list. The constructor expects a stylesheet holding only the
 * default entries, appends a background style for the layout and fixes where custom styles start.
 * Each AddCellStyle call registers a style, appends any new font, fill or border at once, and
 * returns the style index that cells refer to. Build runs last: it appends one cell format per
 * registered style in index order, adds any custom number formats and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Textorientation = Elteno.Dxp.Framework.Styles.Textorientation;

namespace Elteno.Dxp.Application.Export.Excel
{
    /// <summary>
    /// Builds the style sheet part for an Excel file.
    /// </summary>
    /// <remarks>
    /// This is a state machine and only suited for concequtive building and will throw exceptions
    /// if the build function is called more than once.
    /// </remarks>
    internal class ExcelStyleSheetBuilder
    {
        /// <summary>
        /// Numbers of entries the incoming stylesheet must already hold; added fonts, fills,
        /// borders and formats are numbered after them, so the first added fill gets index 2.
        /// </summary>
        private const int DefaultBorderCount = 1;
        private const int DefaultFillCount = 2;
        private const int DefaultFontCount = 1;
        private const int DefaultStyleCount = 1;
        /// <summary>
        /// Each dictionary maps a value to the index of its element in the matching stylesheet
        /// list, so equal keys share one element.
        /// </summary>
        private readonly Dictionary<System.Drawing.Color, int> backgroundColorToIndex = new Dictionary<System.Drawing.Color, int>();
        private readonly Dictionary<ExcelCellBorderStyles, int> bordersToIndex = new Dictionary<ExcelCellBorderStyles, int>();

        private readonly NumberingFormats customNumberingFormats = new NumberingFormats();
        private readonly Dictionary<ExcelFont, int> fontsToIndex = new Dictionary<ExcelFont, int>();
        private readonly ExcelNumberFormatFactory numberFormatFactory = new ExcelNumberFormatFactory();
        private readonly Dictionary<ExcelNumberFormat, uint> numberFormatToFormatId = new Dictionary<ExcelNumberFormat, uint>();
        private readonly Borders borders;
        private readonly CellFormats cellFormats;
        private readonly Fills fills;
        private readonly Fonts fonts;

        /// <summary>
        /// Index of the first custom style, taken as the cell format count after the default and
        /// background formats, so the indexes AddCellStyle hands out match where Build later
        /// appends the formats.
        /// </summary>
        private readonly uint styleIndexOffset;
        private readonly Stylesheet stylesheet;
        private readonly Dictionary<ExcelCellStyle, uint> styleDictionary = new Dictionary<ExcelCellStyle, uint>();
        private readonly Dictionary<ExcelCellTextAlignments, int> textAlignmentsToIndex = new Dictionary<ExcelCellTextAlignments, int>();

        /// <summary>
        /// The Validate calls throw unless each list exists, holds exactly its default number of
        /// elements and has a Count attribute equal to that number.
        /// </summary>
        public ExcelStyleSheetBuilder(Stylesheet stylesheet, IReadonlyTableLayout layout)
        {
            this.stylesheet = stylesheet.ValidateNotNull();
            this.fonts = this.stylesheet.GetFirstChild<Fonts>().ValidateNotNull();
            this.fonts.ValidateNumberOfChildElements<Font>(DefaultFontCount);
            Robustness.Validate(this.fonts.Count == DefaultFontCount, "Expected the Count attribute to be the same as number of elements");

            this.fills = this.stylesheet.GetFirstChild<Fills>().ValidateNotNull();
            this.fills.ValidateNumberOfChildElements<Fill>(DefaultFillCount);
            Robustness.Validate(this.fills.Count == DefaultFillCount, "Expected the Count attribute to be the same as number of elements");

            this.borders = this.stylesheet.GetFirstChild<Borders>().ValidateNotNull();
            this.borders.ValidateNumberOfChildElements<Border>(DefaultBorderCount);
            Robustness.Validate(this.borders.Count == DefaultBorderCount, "Expected the Count attribute to be the same as number of elements");

            this.cellFormats = this.stylesheet.GetFirstChild<CellFormats>().ValidateNotNull();
            this.cellFormats.ValidateNumberOfChildElements<CellFormat>(DefaultStyleCount);
            Robustness.Validate(this.cellFormats.Count == DefaultStyleCount, "Expected the Count attribute to be the same as number of elements");

            // Since the dictionaries start empty, the layout's background colour becomes fill 2
            // and its font with the foreground colour becomes font 1.
            int backgroundColorIndex = this.UpdateBackgroundColorDictionary(layout.GetBackgroundColor().ToColor());
            FontMetadata layoutFont = layout.Font.GetValueOrDefault().ToMetadata();
            int fontIndex = this.UpdateFontsDictionary(new ExcelFont(layoutFont, layout.GetForegroundColor().ToColor()));
            // Appended after the single default cell format, so BackgroundStyleIndex is 1 and
            // styleIndexOffset becomes 2.
            this.BackgroundStyleIndex = this.AddCellFormat(new CellFormat
            {
                FillId = (uint)backgroundColorIndex,
                FontId = (uint)fontIndex
            });
            this.styleIndexOffset = (uint)this.cellFormats.Count;
        }

        /// <summary>
        /// Gets the style that should be applied to the default background
        /// </summary>
        public uint BackgroundStyleIndex { get; }

        /// <summary>
        /// Adds a cell style to be build later.
        /// </summary>
        /// <returns>The index of the style within the list of styles.</returns>
        public uint AddCellStyle(ExcelCellStyle style)
        {
            // Equal styles get the same index, so each distinct style yields one cell format.
            if (this.styleDictionary.TryGetValue(style, out uint index))
            {
                return index;
            }

            // Indexes follow registration order: with an offset of 2 the first new style gets 2
            // and the second gets 3.
            uint styleIndex = (uint)this.styleDictionary.Count + this.styleIndexOffset;
            this.styleDictionary.Add(style, styleIndex);
            // Registering the parts here ensures that Build's dictionary lookups find an index for
            // every style's font, fill and border; those elements are appended now, not in Build.
            this.UpdateFontsDictionary(style.Font);
            this.UpdateBordersDictionary(style.BorderStyles);
            this.UpdateBackgroundColorDictionary(style.BackgroundColor);
            this.UpdateTextAlignmentDictionary(style.TextAlignment);
            this.UpdateNumberFormatDictionary(style.NumberFormat);
            return styleIndex;
        }

        /// <summary>
        /// Builds the style sheet with fonts, fills, borders and styles.
        /// </summary>
        public void Build()
        {
            // Build the style sheet from the dictionaries by following the Excel index system
            foreach (KeyValuePair<ExcelCellStyle, uint> style in this.styleDictionary.OrderBy(kvp => kvp.Value))
            {
                // Style
                CellFormat cellFormat = new CellFormat
                {
                    NumberFormatId = style.Key.NumberFormat.NumberFormatId,
                    FontId = (uint)this.fontsToIndex[style.Key.Font],
                    FillId = (uint)this.backgroundColorToIndex[style.Key.BackgroundColor],
                    BorderId = (uint)this.bordersToIndex[style.Key.BorderStyles],
                    FormatId = 0,
                    ApplyNumberFormat = true,
                    Alignment = new Alignment()
                    {
                        Horizontal = this.GetHorizontalAlignmentValue(style.Key.TextAlignment.HorizontalTextAlignment),
                        Vertical = this.GetVerticalAlignmentValue(style.Key.TextAlignment.VerticalTextAlign),
                        TextRotation = this.GetTextRotationValue(style.Key.TextAlignment.TextOrientation),
                        WrapText = style.Key.TextAlignment.TextWrap
                    }
                };
                // Ascending index order places each format at the index AddCellStyle returned,
                // because the first one lands at styleIndexOffset.
                this.AddCellFormat(cellFormat);
            }

            // The numFmts element is added only when a custom format was registered, and it goes
            // before fonts because SpreadsheetML requires that element order.
            if (this.customNumberingFormats.FirstChild != null)
            {
                this.stylesheet.InsertBefore(this.customNumberingFormats, this.fonts);
            }

            this.stylesheet.Save();
        }

        /// <summary>
        /// Custom format codes reach the stylesheet only when the returned format is part of a
        /// style passed to AddCellStyle.
        /// </summary>
        public ExcelNumberFormat CreateNumberFormat(DataType dataType, IDataFormatter formatter)
        {
            return this.numberFormatFactory.GetNumberFormat(dataType, formatter);
        }

        /// <summary>
        /// Maps family, size, bold, italic and text colour onto a Font; underline, when set, is
        /// always single, and otherwise the element is left out.
        /// </summary>
        private static DocumentFormat.OpenXml.Spreadsheet.Font GenerateFont(ExcelFont excelFont)
        {
            DocumentFormat.OpenXml.Spreadsheet.Font result = new DocumentFormat.OpenXml.Spreadsheet.Font
            {
                FontName = new FontName() { Val = StringValue.FromString(excelFont.CellFont.FamilyName) },
                Bold = new Bold { Val = excelFont.CellFont.FontStyleFlags.HasFlag(FontStyleFlags.Bold) },
                FontSize = new FontSize { Val = DoubleValue.FromDouble(excelFont.CellFont.SizeInPoints) },
                Italic = new Italic { Val = excelFont.CellFont.FontStyleFlags.HasFlag(FontStyleFlags.Italic) },
                Underline = excelFont.CellFont.FontStyleFlags.HasFlag(FontStyleFlags.Underline) ?
                    new Underline { Val = UnderlineValues.Single } :
                    null,
                Color = new Color
                {
                    Rgb = excelFont.TextColor.ToHexBinaryValue(),
                }
            };

            return result;
        }

        private uint AddCellFormat(CellFormat cellFormat)
        {
            // Count equals the number of cell formats, as the constructor checks, so it is both
            // the new element's index and, plus one, the new count.
            uint index = (uint)this.cellFormats.Count;
            this.cellFormats.Append(cellFormat);
            this.cellFormats.Count = index + 1;
            return index;
        }

        /// <summary>
        /// Returns the existing fill index for a colour, or appends a solid pattern fill that
        /// carries the colour as its foreground colour.
        /// </summary>
        private int UpdateBackgroundColorDictionary(System.Drawing.Color backgroundColor)
        {
            if (this.backgroundColorToIndex.TryGetValue(backgroundColor, out int backgroundColorIndex))
            {
                return backgroundColorIndex;
            }

            // New fills are numbered after the two default fills: the first colour gets 2 and the
            // next gets 3.
            backgroundColorIndex = this.backgroundColorToIndex.Count + DefaultFillCount;
            this.backgroundColorToIndex.Add(backgroundColor, backgroundColorIndex);
            this.fills.Append(
                new Fill
                {
                    PatternFill = new PatternFill
                    {
                        PatternType = PatternValues.Solid,
                        ForegroundColor = new ForegroundColor()
                        {
                            Rgb = backgroundColor.ToHexBinaryValue()
                        }
                    }
                });
            // Count is kept as the highest index plus one, which matches the element count while
            // fills are added only here.
            this.fills.Count = (uint)(backgroundColorIndex + 1);
            return backgroundColorIndex;
        }

        /// <summary>
        /// Appends one border per distinct border style set; no index is returned because Build
        /// reads it from bordersToIndex.
        /// </summary>
        private void UpdateBordersDictionary(ExcelCellBorderStyles borderStyles)
        {
            if (this.bordersToIndex.ContainsKey(borderStyles))
            {
                return;
            }

            int borderIndex = this.bordersToIndex.Count + DefaultBorderCount;
            this.bordersToIndex.Add(borderStyles, borderIndex);

            // Any positive width becomes a thin line and zero or less becomes no line, so the
            // actual width is not carried over.
            BorderStyleValues borderStyleLeft = borderStyles.BorderLeftWidth > 0 ? BorderStyleValues.Thin : BorderStyleValues.None;
            BorderStyleValues borderStyleRight = borderStyles.BorderRightWidth > 0 ? BorderStyleValues.Thin : BorderStyleValues.None;
            BorderStyleValues borderStyleBottom = borderStyles.BorderBottomWidth > 0 ? BorderStyleValues.Thin : BorderStyleValues.None;
            BorderStyleValues borderStyleTop = borderStyles.BorderTopWidth > 0 ? BorderStyleValues.Thin : BorderStyleValues.None;
            // The same colour is used on all four sides, and the diagonal border is left empty.
            HexBinaryValue borderColor = borderStyles.BorderColor.ToHexBinaryValue();

            this.borders.Append(
                new Border
                {
                    LeftBorder = new LeftBorder
                    {
                        Style = borderStyleLeft,
                        Color = new Color
                        {
                            Rgb = borderColor
                        }

                    },
                    TopBorder = new TopBorder
                    {
                        Style = borderStyleTop,
                        Color = new Color
                        {
                            Rgb = borderColor
                        }
                    },
                    RightBorder = new RightBorder
                    {
                        Style = borderStyleRight,
                        Color = new Color
                        {
                            Rgb = borderColor
                        }
                    },
                    BottomBorder = new BottomBorder
                    {
                        Style = borderStyleBottom,
                        Color = new Color
                        {
                            Rgb = borderColor
                        }
                    },
                    DiagonalBorder = new DiagonalBorder()
                });
            this.borders.Count = (uint)(borderIndex + 1);
        }

        /// <summary>
        /// Follows the same pattern as the fills: the first new font after the single default font
        /// gets index 1.
        /// </summary>
        private int UpdateFontsDictionary(ExcelFont excelFont)
        {
            if (this.fontsToIndex.TryGetValue(excelFont, out int fontIndex))
            {
                return fontIndex;
            }

            fontIndex = this.fontsToIndex.Count + DefaultFontCount;
            this.fontsToIndex.Add(excelFont, fontIndex);
            DocumentFormat.OpenXml.Spreadsheet.Font font = GenerateFont(excelFont);
            this.fonts.Append(font);
            this.fonts.Count = (uint)(fontIndex + 1);
            return fontIndex;
        }

        /// <summary>
        /// Built-in formats are only recorded; a format whose id is at least CustomFormatStart also
        /// gets one numFmt entry with its code.
        /// </summary>
        private void UpdateNumberFormatDictionary(ExcelNumberFormat numberFormat)
        {
            if (this.numberFormatToFormatId.ContainsKey(numberFormat))
            {
                return;
            }

            this.numberFormatToFormatId.Add(numberFormat, numberFormat.NumberFormatId);

            if (numberFormat.NumberFormatId >= ExcelNumberFormatFactory.CustomFormatStart)
            {
                this.customNumberingFormats.Append(new NumberingFormat()
                {
                    NumberFormatId = numberFormat.NumberFormatId,
                    FormatCode = numberFormat.FormatCode
                });
            }
        }

        /// <summary>
        /// Gives each distinct alignment a sequential index from 0, while Build takes alignment
        /// values from the style itself.
        /// </summary>
        private void UpdateTextAlignmentDictionary(ExcelCellTextAlignments textAlignments)
        {
            if (!this.textAlignmentsToIndex.TryGetValue(textAlignments, out int index))
            {
                this.textAlignmentsToIndex.Add(textAlignments, this.textAlignmentsToIndex.Count);
            }
        }

        private HorizontalAlignmentValues GetHorizontalAlignmentValue(TextAlign textAlign)
        {
            switch (textAlign)
            {
                case TextAlign.Right:
                    return HorizontalAlignmentValues.Right;

                case TextAlign.Left:
                    return HorizontalAlignmentValues.Left;

                case TextAlign.Center:
                    return HorizontalAlignmentValues.Center;

                // Values other than Right, Left and Center fall back to left alignment.
                default:
                    return HorizontalAlignmentValues.Left;
            }
        }

        /// <summary>
        /// Vertical text is rotated 90 degrees, and every other orientation stays at 0.
        /// </summary>
        private uint GetTextRotationValue(Textorientation.OrientationEnum orientation)
        {
            if (orientation == Textorientation.OrientationEnum.Vertical)
            {
                return 90;
            }

            return 0;
        }

        private VerticalAlignmentValues GetVerticalAlignmentValue(VerticalTextAlign verticalTextAlign)
        {
            switch (verticalTextAlign)
            {
                case VerticalTextAlign.Top:
                    return VerticalAlignmentValues.Top;
                
                case VerticalTextAlign.Middle:
                    return VerticalAlignmentValues.Center;

                // Anything other than Top or Middle, including Bottom, aligns to the bottom.
                default:
                    return VerticalAlignmentValues.Bottom;
            }
        }
    }
}
