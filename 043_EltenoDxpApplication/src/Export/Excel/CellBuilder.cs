/*
 * Turns each TableCell of an exported table into an OpenXML spreadsheet Cell and appends it to the
 * row being written. VisitCell first builds the cell content, which also yields the Excel number
 * format. It then gathers background, borders, font, alignment and that format into an
 * ExcelCellStyle, and the shared ExcelStyleSheetBuilder turns that style into the cell's
 * StyleIndex. Typed values become numbers or booleans in Excel's encoding through the DateTime
 * helpers, and anything else falls back to the cell's displayed text. DateTimeTokenizer splits
 * .NET custom date and time format strings into typed tokens and literal text runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Excel
{
    /// <summary>
    /// One ExcelStyleSheetBuilder is shared by every visited cell, so styles from all cells are
    /// added to the same sheet; Build only forwards to it.
    /// </summary>
    internal sealed class CellBuilder : IExcelCellBuilder
    {
        private readonly ExcelStyleSheetBuilder styleSheetBuilder;

        public CellBuilder(ExcelStyleSheetBuilder styleSheetBuilder)
        {
            this.styleSheetBuilder = styleSheetBuilder;
        }

        public void Build()
        {
            styleSheetBuilder.Build();
        }

        /// <summary>
        /// rowIndex and columnIndex are not read and the Cell gets no CellReference, so its column
        /// comes only from its order within excelRow.
        /// </summary>
        public void VisitCell(TableCell cell, Row excelRow, int rowIndex, int columnIndex)
        {
            excelRow.Append(CreateCell(cell, styleSheetBuilder));
        }

        /// <summary>
        /// Content is built first because the value path decides the number format that the style
        /// needs.
        /// </summary>
        private static Cell CreateCell(TableCell tableCell, ExcelStyleSheetBuilder styleSheetBuilder)
        {
            var cell = CreateCell(tableCell, styleSheetBuilder, out var numberFormat);
            // A cell whose BorderStyle is None still gets a border entry with all widths zero, and
            // it keeps BorderColor, so borderless cells with different colors still yield unequal
            // styles.
            var border = tableCell.BorderStyle != TableCellBorderStyle.None
                ? new ExcelCellBorderStyles(
                    tableCell.StyleBox.BorderTopWidth,
                    tableCell.StyleBox.BorderRightWidth,
                    tableCell.StyleBox.BorderBottomWidth,
                    tableCell.StyleBox.BorderLeftWidth,
                    tableCell.BorderColor)
                : new ExcelCellBorderStyles(0, 0, 0, 0, tableCell.BorderColor);

            var color = tableCell.BackgroundColor;
            // Alpha 0 means fully transparent; the color is then taken from the style hierarchy
            // instead.
            if (color.A == 0)
            {
                var colorInfo = tableCell.StyleBox.GetBackgroundColorInHierarchy();
                color = colorInfo.ToColor();
            }

            var colorInfo1 = tableCell.TextColorInfoLinks;
            var textColor = colorInfo1.ToColor();

            var font = tableCell.FontMetadata;
            // A non-empty Link adds Underline to the font's style flags and copies family, size
            // and unit unchanged.
            if (!string.IsNullOrEmpty(tableCell.Link))
            {
                font = new FontMetadata(font.FamilyName, font.Size, font.FontStyleFlags | FontStyleFlags.Underline, font.Unit);
            }

            var rectangle = tableCell.Bounds;
            // Short value cells are pinned to the top: with a font height of 15, a cell 25 high is
            // below 30 and gets Top, while a cell 30 high keeps its own vertical alignment.
            var valueTopAlign = (rectangle.Height < 2 * FontHeightCache.GetHeight(tableCell.FontInternal)) && tableCell.CellType == TableCellType.Value;
            var vertTextAlign = !valueTopAlign
                ? tableCell.VerticalTextAlignmentInternal
                : VerticalTextAlign.Top;

            var cellStyle = new ExcelCellStyle(color, border, new ExcelFont(font, textColor), new ExcelCellTextAlignments(tableCell.HorizontalTextAlignment, vertTextAlign, tableCell.TextOrientation, tableCell.WordWrap), numberFormat);

            // ExcelCellStyle compares by value, so cells with identical settings hand AddCellStyle
            // equal styles; the returned index becomes StyleIndex.
            cell.StyleIndex = styleSheetBuilder.AddCellStyle(cellStyle);
            return cell;
        }

        private static Cell CreateCell(TableCell tableCell, ExcelStyleSheetBuilder styleSheetBuilder, out ExcelNumberFormat numberFormat)
        {
            // General is the result on every path that never reaches CreateNumberFormat.
            numberFormat = ExcelNumberFormat.General;
            // Text export applies when there is no data value, when a DatePartFormatter is used,
            // or when the feature toggle forces tabular data to text.
            var isRegularCell = tableCell.DataValue == null || tableCell.Formatter is DatePartFormatter || FeatureToggles.ExcelExportTabularDataAsText;

            // Image cells are checked first and get an empty Cell with no type or value, even when
            // they carry data; the caller still gives it a style.
            if (tableCell.CanHaveImage)
            {
                return new Cell();
            }

            if (isRegularCell)
            {
                return new Cell { DataType = CellValues.InlineString, InlineString = tableCell.Text.ToInlineString() };
            }

            return CreateValueCell(tableCell, styleSheetBuilder, out numberFormat);
        }

        private static Cell CreateValueCell(TableCell tableCell, ExcelStyleSheetBuilder styleSheetBuilder, out ExcelNumberFormat numberFormat)
        {
            numberFormat = ExcelNumberFormat.General;
            var cell = new Cell();

            var value = tableCell.DataValue;
            // The cell's own DataType wins over the value's type; reading DataValue.DataType is
            // possible here because this path is reached only with a non-null DataValue.
            var dataType = tableCell.DataType ?? tableCell.DataValue.DataType;

            // An invalid value, a missing type or a value the type rejects falls back to the
            // displayed text with General format, before any number format is created.
            if (!value.HasValidValue || dataType == null || !dataType.Validate(value.ValidValue, out _))
            {
                cell.DataType = CellValues.InlineString;
                cell.InlineString = tableCell.Text.ToInlineString();
                return cell;
            }

            // The format is created before the type switch, so String and Binary cells also
            // receive one from the style sheet builder.
            numberFormat = styleSheetBuilder.CreateNumberFormat(dataType, tableCell.Formatter);

            if (dataType.IsNumeric)
            {
                cell.DataType = CellValues.Number;
                cell.CellValue = dataType == DataType.Currency 
                    ? new CellValue((decimal)value.ValidValue) 
                    : new CellValue(Convert.ToDouble(value.ValidValue));
            }
            else if (dataType == DataType.Date)
            {
                cell.DataType = CellValues.Number;
                cell.CellValue = new CellValue(Convert.ToDateTime(value.ValidValue).ToExcelDate());
            }
            else if (dataType == DataType.DateTime)
            {
                cell.DataType = CellValues.Number;
                cell.CellValue = new CellValue(Convert.ToDateTime(value.ValidValue).ToExcelDateTime());
            }
            else if (dataType == DataType.Time)
            {
                cell.DataType = CellValues.Number;
                cell.CellValue = new CellValue(Convert.ToDateTime(value.ValidValue).ToExcelTime());
            }
            else if (dataType == DataType.Boolean)
            {
                cell.DataType = CellValues.Boolean;
                // The (bool) cast unboxes, so the stored value must be a boxed bool.
                cell.CellValue = new CellValue((bool)value.ValidValue);
            }
            else if (dataType == DataType.String)
            {
                cell.DataType = CellValues.InlineString;
                cell.InlineString = tableCell.Text.ToInlineString();
            }
            else if (dataType == DataType.Binary)
            {
                cell.DataType = CellValues.InlineString;
                cell.InlineString = tableCell.Text.ToInlineString();
            }
            else if (dataType == DataType.TimeSpan)
            {
                cell.DataType = CellValues.Number;
                var timeSpan = (TimeSpan)value.ValidValue;
                // Durations are stored as days: 1 day 12 hours gives 1.5 and 90 minutes gives
                // 0.0625.
                var totalDays = timeSpan.TotalDays;
                cell.CellValue = new CellValue(totalDays);
                // A negative duration is logged and keeps its numeric value, but its format is
                // reset to General.
                if (totalDays < 0)
                {
                    ExcelExportReport.Log(Resources.ExcelExportReport_NegativeTimeSpansNotSupported);
                    numberFormat = ExcelNumberFormat.General;
                }
                else if (totalDays > 31)
                {
                    if (numberFormat is ExcelTimeSpanNumberFormat timeSpanNumberFormat && timeSpanNumberFormat.HasDays)
                    {
                        ExcelExportReport.Log(Resources.ExcelExportReport_TimeSpansWithMoreThan31DaysNotSupported);
                        numberFormat = ExcelNumberFormat.General;
                    }
                }
            }
            else
            {
                // Any data type not matched above throws, so a new DataType needs its own branch
                // here.
                throw new NotImplementedException("Data type not implemented.");
            }

            return cell;
        }
    }

    internal static class DateTimeExtensions
    {
        public static double ToExcelDate(this DateTime date)
        {
            // Math.Floor drops the time of day: an OADate of 45000.75 becomes 45000.
            return Math.Floor(ToExcelDateTime(date));
        }

        public static double ToExcelDateTime(this DateTime dateTime)
        {
            // ToOADate gives days as the whole part and the time of day as the fraction.
            return dateTime.ToOADate();
        }

        public static double ToExcelTime(this DateTime dateTime)
        {
            // Only the time of day counts, as a fraction of a day in [0, 1): 18:30:00 gives 18/24
            // + 30/1440 = 0.75 + 0.0208333 = 0.7708333.
            return dateTime.Hour / 24.0 + dateTime.Minute / 1440.0 + dateTime.Second / 86400.0 + dateTime.Millisecond / 86400000.0;
        }
    }

    /// <summary>
    /// Every character of the format ends up in exactly one token, either a pattern token for a run
    /// of one letter or a Text token for literal characters.
    /// </summary>
    internal class DateTimeTokenizer
    {
        internal class Token
        {
            public Token(DateTimeTokenType type, string value)
            {
                Type = type;
                Value = value;
            }

            public DateTimeTokenType Type { get; }
            public string Value { get; }
        }

        private readonly string format;
        /// <summary>
        /// Index of the last consumed character; -1 means nothing has been consumed yet.
        /// </summary>
        private int currentPos = -1;

        public DateTimeTokenizer(string format)
        {
            this.format = format;
        }

        public static List<Token> Tokenize(string format)
        {
            return new DateTimeTokenizer(format).Tokenize();
        }

        private List<Token> Tokenize()
        {
            var list = new List<Token>();
            var c = '\0';
            currentPos = -1;
            // Each pass consumes one character, and the parse method it reaches consumes the rest
            // of that character's run.
            while (NextChar(ref c))
            {
                switch (c)
                {
                    case 'd':
                        list.Add(ParseDay());
                        break;

                    case 'f':
                        list.Add(ParseFractionOfSeconds());
                        break;

                    case 'F':
                        list.Add(ParseFractionOfSecondsOptional());
                        break;

                    case 'g':
                        list.Add(ParseEra());
                        break;

                    case 'h':
                        list.Add(Parse12Hours());
                        break;

                    case 'H':
                        list.Add(Parse24Hours());
                        break;

                    case 'K':
                        list.Add(ParseTimeZone());
                        break;

                    case 'm':
                        list.Add(ParseMinutes());
                        break;

                    case 'M':
                        list.Add(ParseMonth());
                        break;

                    case 's':
                        list.Add(ParseSeconds());
                        break;

                    case 't':
                        list.Add(ParseAmPm());
                        break;

                    case 'y':
                        list.Add(ParseYear());
                        break;

                    case 'z':
                        list.Add(ParseUtcOffset());
                        break;

                    case '/':
                        list.Add(ParseDateSeparator());
                        break;

                    case ':':
                        list.Add(ParseTimeSeparator());
                        break;

                    default:
                        // Only characters that no case above handles arrive here, and of
                        // IsNonText's set that is only '%', which ParseText consumes; every call
                        // therefore advances and the loop ends.
                        list.Add(ParseText());
                        break;
                }
            }

            return list;
        }

        /// <summary>
        /// Marks the characters that end an unquoted text run; '%' is included but ParseText skips
        /// it instead of stopping.
        /// </summary>
        private static bool IsNonText(char c)
        {
            switch (c)
            {
                case '%':
                case '/':
                case ':':
                case 'F':
                case 'H':
                case 'K':
                case 'M':
                case 'd':
                case 'f':
                case 'g':
                case 'h':
                case 'm':
                case 's':
                case 't':
                case 'y':
                case 'z':
                    return true;
            }

            return false;
        }

        private bool NextChar(ref char c)
        {

            if (!PeekNext(ref c))
            {
                return false;
            }

            currentPos++;
            return true;
        }

        /// <summary>
        /// A run of one gives h and any longer run gives hh, so "hhh" yields hh; the H, t, g, m and
        /// s parsers follow the same rule.
        /// </summary>
        private Token Parse12Hours()
        {
            if (TakeWhileSame('h') == 1)
            {
                return new Token(DateTimeTokenType.h, "h");
            }

            return new Token(DateTimeTokenType.hh, "hh");
        }

        private Token Parse24Hours()
        {
            if (TakeWhileSame('H') == 1)
            {
                return new Token(DateTimeTokenType.H, "H");
            }

            return new Token(DateTimeTokenType.HH, "HH");
        }

        private Token ParseAmPm()
        {
            if (TakeWhileSame('t') == 1)
            {
                return new Token(DateTimeTokenType.t, "t");
            }

            return new Token(DateTimeTokenType.tt, "tt");
        }

        private Token ParseDateSeparator()
        {
            return new Token(DateTimeTokenType.DateSeparator, "/");
        }

        private Token ParseDay()
        {
            // Runs of four or more collapse to dddd, so "dddddd" yields a single dddd token.
            var length = TakeWhileSame('d');
            
            switch (length)
            {
                case 1:
                    return new Token(DateTimeTokenType.d, "d");

                case 2:
                    return new Token(DateTimeTokenType.dd, "dd");

                case 3:
                    return new Token(DateTimeTokenType.ddd, "ddd");

                default:
                    return new Token(DateTimeTokenType.dddd, "dddd");
            }
        }

        private Token ParseEra()
        {
            if (TakeWhileSame('g') == 1)
            {
                return new Token(DateTimeTokenType.g, "g");
            }

            return new Token(DateTimeTokenType.gg, "gg");
        }

        private Token ParseFractionOfSeconds()
        {
            // Runs longer than seven collapse to fffffff.
            var length = TakeWhileSame('f');
            
            switch (length)
            {
                case 1:
                    return new Token(DateTimeTokenType.f, "f");

                case 2:
                    return new Token(DateTimeTokenType.ff, "ff");

                case 3:
                    return new Token(DateTimeTokenType.fff, "fff");

                case 4:
                    return new Token(DateTimeTokenType.ffff, "ffff");

                case 5:
                    return new Token(DateTimeTokenType.fffff, "fffff");

                case 6:
                    return new Token(DateTimeTokenType.ffffff, "ffffff");

                default:
                    return new Token(DateTimeTokenType.fffffff, "fffffff");
            }
        }

        private Token ParseFractionOfSecondsOptional()
        {
            // Same run lengths as ParseFractionOfSeconds, for the F letters.
            var length = TakeWhileSame('F');
            
            switch (length)
            {
                case 1:
                    return new Token(DateTimeTokenType.F, "F");

                case 2:
                    return new Token(DateTimeTokenType.FF, "FF");

                case 3:
                    return new Token(DateTimeTokenType.FFF, "FFF");

                case 4:
                    return new Token(DateTimeTokenType.FFFF, "FFFF");

                case 5:
                    return new Token(DateTimeTokenType.FFFFF, "FFFFF");

                case 6:
                    return new Token(DateTimeTokenType.FFFFFF, "FFFFFF");

                default:
                    return new Token(DateTimeTokenType.FFFFFFF, "FFFFFFF");
            }
        }

        private Token ParseMinutes()
        {
            if (TakeWhileSame('m') == 1)
            {
                return new Token(DateTimeTokenType.m, "m");
            }

            return new Token(DateTimeTokenType.mm, "mm");
        }

        private Token ParseMonth()
        {
            // Runs of four or more collapse to MMMM.
            var length = TakeWhileSame('M');
            
            switch (length)
            {
                case 1:
                    return new Token(DateTimeTokenType.M, "M");

                case 2:
                    return new Token(DateTimeTokenType.MM, "MM");

                case 3:
                    return new Token(DateTimeTokenType.MMM, "MMM");

                default:
                    return new Token(DateTimeTokenType.MMMM, "MMMM");
            }
        }

        private Token ParseSeconds()
        {
            if (TakeWhileSame('s') == 1)
            {
                return new Token(DateTimeTokenType.s, "s");
            }

            return new Token(DateTimeTokenType.ss, "ss");
        }

        private Token ParseText()
        {
            var text = new StringBuilder();
            var c = '\0';
            char? quoteMode = null;
            // Steps back over the character the main loop already consumed, so the text run starts
            // with it.
            currentPos--;
            while (PeekNext(ref c))
            {
                // The closing quote must match the kind that opened the run; a ' inside "…" is
                // kept as text.
                if (quoteMode.HasValue && c == quoteMode.Value)
                {
                    quoteMode = null;
                    NextChar(ref c);
                    continue;
                }

                // Quote characters are dropped; everything up to the matching quote, format
                // letters included, is taken as literal text.
                if ((c == '"' || c == '\'') && quoteMode == null)
                {
                    quoteMode = c;
                    NextChar(ref c);
                    continue;
                }

                // A backslash is dropped and the next character is appended literally, inside
                // quotes too; a trailing backslash has nothing to escape, so the second NextChar
                // fails and the backslash itself is appended below.
                if (c == '\\')
                {
                    NextChar(ref c);
                    if (NextChar(ref c))
                    {
                        text.Append(c);
                        continue;
                    }
                }

                if (quoteMode == null && IsNonText(c))
                {
                    // '%' is consumed and dropped, and the following letter then ends the run, so
                    // "%d" yields an empty Text token followed by d.
                    if (c == '%')
                    {
                        NextChar(ref c);
                    }
                    else
                    {
                        // The letter is left unconsumed so the main loop dispatches it next.
                        break;
                    }
                }
                else
                {
                    text.Append(c);
                    NextChar(ref c);
                }
            }

            return new Token(DateTimeTokenType.Text, text.ToString());
        }

        private Token ParseTimeSeparator()
        {
            return new Token(DateTimeTokenType.TimeSeparator, ":");
        }

        private Token ParseTimeZone()
        {
            // Any run of K collapses to one K token.
            TakeWhileSame('K');
            return new Token(DateTimeTokenType.K, "K");
        }

        private Token ParseUtcOffset()
        {
            // Runs of three or more collapse to zzz.
            var length = TakeWhileSame('z');
            switch (length)
            {
                case 1:
                    return new Token(DateTimeTokenType.z, "z");

                case 2:
                    return new Token(DateTimeTokenType.zz, "zz");

                default:
                    return new Token(DateTimeTokenType.zzz, "zzz");
                
            }
        }

        private Token ParseYear()
        {
            // Runs of five or more collapse to yyyyy.
            var length = TakeWhileSame('y');
            
            switch (length)
            {
                case 1:
                    return new Token(DateTimeTokenType.y, "y");

                case 2:
                    return new Token(DateTimeTokenType.yy, "yy");

                case 3:
                    return new Token(DateTimeTokenType.yyy, "yyy");

                case 4:
                    return new Token(DateTimeTokenType.yyyy, "yyyy");

                default:
                    return new Token(DateTimeTokenType.yyyyy, "yyyyy");
            }
        }

        private bool PeekNext(ref char c)
        {
            // Leaves c unchanged when the end is reached; NextChar and TakeWhileSame depend on
            // this check to stop at the end of the format.
            if (currentPos >= format.Length - 1)
            {
                return false;
            }

            c = format[currentPos + 1];
            return true;
        }

        /// <summary>
        /// The count starts at 1 for the character the caller already consumed, so "yyyy" returns 4
        /// after consuming the three that follow.
        /// </summary>
        private int TakeWhileSame(char c)
        {
            var count = 1;
            var peekedChar = '\0';
            while (PeekNext(ref peekedChar) && peekedChar == c)
            {
                NextChar(ref peekedChar);
                count++;
            }

            return count;
        }
    }
}
