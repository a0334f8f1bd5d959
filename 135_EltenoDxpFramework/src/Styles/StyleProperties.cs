using Elteno.Dxp.Internal;
using System.Globalization;
using System.Text;

namespace Elteno.Dxp.Framework.Styles
{
    /// <summary>
    /// Represents a style used by certain elements of a Elteno document.
    /// </summary>
    [ApiVersion("7.5.0")]
    public sealed class StyleProperties
    {
        /// <summary>
        /// The wrapped style backing every property below; the constructor stores it as given and
        /// there is no setter, so this view reflects whatever the box reports at the time of each
        /// read.
        /// </summary>
        private readonly IBoxStyle box;

        /// <summary>
        /// Internal so that only this assembly decides which box a public style exposes; the box is
        /// not checked for null here, so a null box fails on the first property read.
        /// </summary>
        internal StyleProperties(IBoxStyle box)
        {
            this.box = box;
        }

        /// <summary>
        /// The font family.
        /// </summary>
        [ApiVersion("7.5.0")]
        public string FontFamily { get { return box.FontFamily; } }

        /// <summary>
        /// The font size. (percent)
        /// A font size of 10.0, means 10 %, used to present a font that is smaller than the default.
        /// </summary>
        [ApiVersion("7.5.0")]
        public float FontSize { get { return box.FontSize; } }

        /// <summary>
        /// The font style.
        /// </summary>
        [ApiVersion("7.5.0")]
        public FontStyle FontStyle { get { return box.FontStyle; } }

        /// <summary>
        /// The font weight.
        /// </summary>
        [ApiVersion("7.5.0")]
        public FontWeight FontWeight { get { return box.FontWeight; } }

        /// <summary>
        /// The background color.
        /// </summary>
        [ApiVersion("7.5.0")]
        public ColorInfo BackgroundColor { get { return box.BackgroundColor; } }

        /// <summary>
        /// The text color.
        /// </summary>
        [ApiVersion("7.5.0")]
        public ColorInfo Color { get { return box.Color; } }

        /// <summary>
        /// The secondary text color.
        /// </summary>
        [ApiVersion("7.5.0")]
        public ColorInfo SecondaryColor { get { return box.SecondaryColor; } }

        /// <summary>
        /// The top border color.
        /// </summary>
        [ApiVersion("7.5.0")]
        public ColorInfo BorderTopColor { get { return box.BorderTopColor; } }

        /// <summary>
        /// The right border color.
        /// </summary>
        [ApiVersion("7.5.0")]
        public ColorInfo BorderRightColor { get { return box.BorderRightColor; } }

        /// <summary>
        /// The bottom border color.
        /// </summary>
        [ApiVersion("7.5.0")]
        public ColorInfo BorderBottomColor { get { return box.BorderBottomColor; } }

        /// <summary>
        /// The left border color.
        /// </summary>
        [ApiVersion("7.5.0")]
        public ColorInfo BorderLeftColor { get { return box.BorderLeftColor; } }

        /// <summary>
        /// The border style.
        /// </summary>
        [ApiVersion("7.5.0")]
        public BorderStyle BorderStyle { get { return box.BorderStyle; } }

        /// <summary>
        /// The border top left radius.
        /// </summary>
        [ApiVersion("7.5.0")]
        public BorderRadius BorderTopLeftRadius { get { return box.BorderTopLeftRadius; } }

        /// <summary>
        /// The border top right radius.
        /// </summary>
        [ApiVersion("7.5.0")]
        public BorderRadius BorderTopRightRadius { get { return box.BorderTopRightRadius; } }

        /// <summary>
        /// The border bottom right radius.
        /// </summary>
        [ApiVersion("7.5.0")]
        public BorderRadius BorderBottomRightRadius { get { return box.BorderBottomRightRadius; } }

        /// <summary>
        /// The border bottom left radius.
        /// </summary>
        [ApiVersion("7.5.0")]
        public BorderRadius BorderBottomLeftRadius { get { return box.BorderBottomLeftRadius; } }

        /// <summary>
        /// The top margin.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int MarginTop { get { return box.MarginTop; } }

        /// <summary>
        /// The bottom margin.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int MarginBottom { get { return box.MarginBottom; } }

        /// <summary>
        /// The left margin.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int MarginLeft { get { return box.MarginLeft; } }

        /// <summary>
        /// The right margin.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int MarginRight { get { return box.MarginRight; } }

        /// <summary>
        /// The top border width.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int BorderTopWidth { get { return box.BorderTopWidth; } }

        /// <summary>
        /// The bottom border width.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int BorderBottomWidth { get { return box.BorderBottomWidth; } }

        /// <summary>
        /// The left border width.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int BorderLeftWidth { get { return box.BorderLeftWidth; } }

        /// <summary>
        /// The right border width.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int BorderRightWidth { get { return box.BorderRightWidth; } }

        /// <summary>
        /// The top padding.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int PaddingTop { get { return box.PaddingTop; } }

        /// <summary>
        /// The bottom padding.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int PaddingBottom { get { return box.PaddingBottom; } }

        /// <summary>
        /// The left padding.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int PaddingLeft { get { return box.PaddingLeft; } }

        /// <summary>
        /// The right padding.
        /// </summary>
        [ApiVersion("7.5.0")]
        public int PaddingRight { get { return box.PaddingRight; } }

        /// <summary>
        /// Do not use or rely on! May change without notice.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal IBoxStyle Box { get { return box; } }

        /// <summary>
        /// Converts the style to CSS style format.
        /// </summary>
        /// <remarks>
        /// Use with HTML tags that allow inline style definition.
        /// </remarks>
        /// <returns>The style represented in a "property:value;" format.</returns>
        [ApiVersion("7.5.0")]
        public string ToInlineCss()
        {
            // A fresh builder per call keeps ToInlineCss free of shared state, so concurrent
            // callers on the same instance do not interleave output.
            StringBuilder stringBuilder = new StringBuilder();
            // Each property is written as "name:value;" using the invariant culture, so a value
            // such as 1.5 is never rendered as "1,5" under a culture with a comma decimal
            // separator.
            var appendProperty = new System.Action<string, string>((property, value) => stringBuilder.AppendFormat(
                CultureInfo.InvariantCulture,
                "{0}:{1};",
                property,
                value));

            // Each AppendHtmlStyle call decides for itself whether and how its value is emitted;
            // this method only fixes the order of the declarations in the result.
            BoxPropertyNames.FontFamily.AppendHtmlStyle(appendProperty, FontFamily);
            BoxPropertyNames.FontSize.AppendHtmlStyle(appendProperty, FontSize);
            BoxPropertyNames.FontStyle.AppendHtmlStyle(appendProperty, FontStyle);
            BoxPropertyNames.FontWeight.AppendHtmlStyle(appendProperty, FontWeight);
            // Color is written before the background and the border colors, so the text color
            // always precedes them in the output string.
            BoxPropertyNames.Color.AppendHtmlStyle(appendProperty, Color);
            BoxPropertyNames.BackgroundColor.AppendHtmlStyle(appendProperty, BackgroundColor);
            // Border style is written before the per-side colors, widths and radii, keeping the
            // shorthand-like style declaration ahead of the side-specific ones.
            BoxPropertyNames.BorderStyle.AppendHtmlStyle(appendProperty, BorderStyle);
            BoxPropertyNames.BorderTopColor.AppendHtmlStyle(appendProperty, BorderTopColor);
            BoxPropertyNames.BorderRightColor.AppendHtmlStyle(appendProperty, BorderRightColor);
            BoxPropertyNames.BorderBottomColor.AppendHtmlStyle(appendProperty, BorderBottomColor);
            BoxPropertyNames.BorderLeftColor.AppendHtmlStyle(appendProperty, BorderLeftColor);
            BoxPropertyNames.BorderTopWidth.AppendHtmlStyle(appendProperty, BorderTopWidth);
            BoxPropertyNames.BorderRightWidth.AppendHtmlStyle(appendProperty, BorderRightWidth);
            BoxPropertyNames.BorderBottomWidth.AppendHtmlStyle(appendProperty, BorderBottomWidth);
            BoxPropertyNames.BorderLeftWidth.AppendHtmlStyle(appendProperty, BorderLeftWidth);
            BoxPropertyNames.BorderTopLeftRadius.AppendHtmlStyle(appendProperty, BorderTopLeftRadius);
            BoxPropertyNames.BorderTopRightRadius.AppendHtmlStyle(appendProperty, BorderTopRightRadius);
            BoxPropertyNames.BorderBottomRightRadius.AppendHtmlStyle(appendProperty, BorderBottomRightRadius);
            BoxPropertyNames.BorderBottomLeftRadius.AppendHtmlStyle(appendProperty, BorderBottomLeftRadius);
            // Padding is written before margin, and the sides go top, bottom, left, right rather
            // than the clockwise order used for the borders above.
            BoxPropertyNames.PaddingTop.AppendHtmlStyle(appendProperty, PaddingTop);
            BoxPropertyNames.PaddingBottom.AppendHtmlStyle(appendProperty, PaddingBottom);
            BoxPropertyNames.PaddingLeft.AppendHtmlStyle(appendProperty, PaddingLeft);
            BoxPropertyNames.PaddingRight.AppendHtmlStyle(appendProperty, PaddingRight);
            BoxPropertyNames.MarginTop.AppendHtmlStyle(appendProperty, MarginTop);
            BoxPropertyNames.MarginBottom.AppendHtmlStyle(appendProperty, MarginBottom);
            BoxPropertyNames.MarginLeft.AppendHtmlStyle(appendProperty, MarginLeft);
            BoxPropertyNames.MarginRight.AppendHtmlStyle(appendProperty, MarginRight);
            // An empty string is returned when no property appends anything.
            return stringBuilder.ToString();
        }
    }
}
