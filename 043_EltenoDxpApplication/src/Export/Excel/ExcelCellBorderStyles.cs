/*
 * Value objects that describe one exported cell's look: border widths and color, the combined cell
 * style, and text alignment. Each type overrides Equals and GetHashCode to compare field by field.
 * Cells built with the same settings therefore produce equal style objects with equal hashes, so
 * these objects can serve as dictionary or set keys. ExcelCellStyle nests the other two types
 * together with a font and a number format.
 */
using System.Drawing;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Export.Excel
{
    internal class ExcelCellBorderStyles
    {
        public ExcelCellBorderStyles(int borderTopWidth, int borderRightWidth, int borderBottomWidth, int borderLeftWidth, Color borderColor)
        {
            BorderTopWidth = borderTopWidth;
            BorderRightWidth = borderRightWidth;
            BorderBottomWidth = borderBottomWidth;
            BorderLeftWidth = borderLeftWidth;
            BorderColor = borderColor;
        }

        public Color BorderColor { get; }
        public int BorderBottomWidth { get; }
        public int BorderLeftWidth { get; }
        public int BorderRightWidth { get; }
        public int BorderTopWidth { get; }

        /// <summary>
        /// Color's == compares the ARGB value and also the known or named color state, so Color.Red
        /// and Color.FromArgb(255, 0, 0) make the borders unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ExcelCellBorderStyles)) return false;
            var b = (ExcelCellBorderStyles)obj;

            return BorderBottomWidth == b.BorderBottomWidth
                   && BorderLeftWidth == b.BorderLeftWidth
                   && BorderRightWidth == b.BorderRightWidth
                   && BorderTopWidth == b.BorderTopWidth
                   && BorderColor == b.BorderColor;
        }

        public override int GetHashCode()
        {
            // Each step multiplies by 37 before adding the next member, so swapped values such as
            // top 1 and bottom 0 versus top 0 and bottom 1 usually hash differently.
            var hash = 23;
            hash = hash * 37 + BorderBottomWidth.GetHashCode();
            hash = hash * 37 + BorderLeftWidth.GetHashCode();
            hash = hash * 37 + BorderRightWidth.GetHashCode();
            hash = hash * 37 + BorderTopWidth.GetHashCode();
            hash = hash * 37 + BorderColor.GetHashCode();

            return hash;
        }
    }

    /// <summary>
    /// Bundles every setting that decides an exported cell's look into one comparable value.
    /// </summary>
    internal class ExcelCellStyle
    {
        private readonly Color backgroundColor;
        private readonly ExcelCellBorderStyles borderStyles;
        private readonly ExcelFont fontTextColor;
        private readonly ExcelNumberFormat numberFormat;
        private readonly ExcelCellTextAlignments textAlignment;

        public ExcelCellStyle(Color backgroundColor, ExcelCellBorderStyles borderStyles, ExcelFont fontTextColor, ExcelCellTextAlignments textAlignments, ExcelNumberFormat numberFormat)
        {
            this.backgroundColor = backgroundColor;
            this.borderStyles = borderStyles;
            this.fontTextColor = fontTextColor;
            textAlignment = textAlignments;
            this.numberFormat = numberFormat;
        }

        public Color BackgroundColor => backgroundColor;

        public ExcelCellBorderStyles BorderStyles => borderStyles;

        public ExcelFont Font => fontTextColor;

        public ExcelNumberFormat NumberFormat => numberFormat;

        public ExcelCellTextAlignments TextAlignment => textAlignment;

        /// <summary>
        /// The static object.Equals accepts null parts; each non-null part is compared with its own
        /// Equals, so nested border and alignment objects compare by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ExcelCellStyle)) return false;
            var b = (ExcelCellStyle)obj;

            return Equals(BackgroundColor, b.BackgroundColor)
                   && Equals(BorderStyles, b.BorderStyles)
                   && Equals(Font, b.Font)
                   && Equals(TextAlignment, b.TextAlignment)
                   && Equals(NumberFormat, b.NumberFormat);
        }

        /// <summary>
        /// Each part is dereferenced here, so a style must have non-null border, font, alignment
        /// and number format before it is hashed.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = 23;
            hash = hash * 37 + BackgroundColor.GetHashCode();
            hash = hash * 37 + BorderStyles.GetHashCode();
            hash = hash * 37 + Font.GetHashCode();
            hash = hash * 37 + TextAlignment.GetHashCode();
            hash = hash * 37 + NumberFormat.GetHashCode();

            return hash;
        }
    }

    internal class ExcelCellTextAlignments
    {
        public ExcelCellTextAlignments(Framework.Styles.TextAlign horizontalTextAlignment, Framework.Styles.VerticalTextAlign verticalTextAlign, Framework.Styles.Textorientation.OrientationEnum textOrientation, bool textWrap)
        {
            HorizontalTextAlignment = horizontalTextAlignment;
            VerticalTextAlign = verticalTextAlign;
            TextOrientation = textOrientation;
            TextWrap = textWrap;
        }

        public Framework.Styles.TextAlign HorizontalTextAlignment { get; }

        public Framework.Styles.Textorientation.OrientationEnum TextOrientation { get; }

        public Framework.Styles.VerticalTextAlign VerticalTextAlign { get; }

        public bool TextWrap { get; }

        /// <summary>
        /// The enums and the bool are boxed by object.Equals and compared by value; all four must
        /// match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ExcelCellTextAlignments)) return false;
            var b = (ExcelCellTextAlignments)obj;

            return Equals(HorizontalTextAlignment, b.HorizontalTextAlignment)
                   && Equals(TextOrientation, b.TextOrientation)
                   && Equals(VerticalTextAlign, b.VerticalTextAlign)
                   && Equals(TextWrap, b.TextWrap);
        }

        public override int GetHashCode()
        {
            var hash = 23;
            hash = hash * 37 + HorizontalTextAlignment.GetHashCode();
            hash = hash * 37 + TextOrientation.GetHashCode();
            hash = hash * 37 + VerticalTextAlign.GetHashCode();
            hash = hash * 37 + TextWrap.GetHashCode();

            return hash;
        }
    }
}
