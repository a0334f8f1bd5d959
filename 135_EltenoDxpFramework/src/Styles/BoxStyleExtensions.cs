/*
 * Turns an IBoxStyle's font settings into the drawing layer's font types. ToFontQuery packs family
 * and size with the style flags from ToFontStyle into a pixel-unit FontQuery, and ToFontStyle
 * combines an italic test with IsBold. IsItalic stands alone and isn't called by the other methods
 * here.
 */
using System;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Framework.Styles
{
    internal static class BoxStyleExtensions
    {
        /// <summary>
        /// Size is passed as pixels, matching the "px" unit given to font-size among the box
        /// property names.
        /// </summary>
        public static FontQuery ToFontQuery(this IBoxStyle boxStyle)
        {
            return new FontQuery(boxStyle.FontFamily, boxStyle.FontSize, ToFontStyle(boxStyle), SfGraphicsUnit.Pixel);
        }

        public static SfFontStyle ToFontStyle(this IBoxStyle boxStyle)
        {
            // Starts from Regular and ORs in Italic and Bold, so a bold italic style yields Italic
            // | Bold.
            SfFontStyle fontStyle = SfFontStyle.Regular;
            // Oblique has no separate drawing flag, so it is rendered as Italic.
            if (boxStyle.FontStyle.HasFlag(FontStyle.Italic) || boxStyle.FontStyle.HasFlag(FontStyle.Oblique))
            {
                fontStyle |= SfFontStyle.Italic;
            }

            if (IsBold(boxStyle.FontWeight))
            {
                fontStyle |= SfFontStyle.Bold;
            }

            return fontStyle;
        }

        public static bool IsItalic(FontStyle style)
        {
            // Any value other than the three named ones, such as an undefined integer cast to
            // FontStyle, throws instead of guessing.
            switch (style)
            {
                case FontStyle.Normal:
                    return false;
                case FontStyle.Italic:                
                    return true;
                case FontStyle.Oblique:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException("style", style, null);
            }
        }

        /// <summary>
        /// Bold and Bolder count as bold. An unlisted weight throws, which also makes ToFontStyle
        /// and ToFontQuery throw for it.
        /// </summary>
        public static bool IsBold(this FontWeight weight)
        {
            switch (weight)
            {
                case FontWeight.Normal:
                    return false;
                case FontWeight.Lighter:
                    return false;
                case FontWeight.W100:
                    return false;
                case FontWeight.W200:
                    return false;
                case FontWeight.Bold:
                    return true;
                case FontWeight.Bolder:
                    return true;
                // Weights W600 to W900 all count as bold; W100 to W500, Normal and Lighter stay
                // regular.
                case FontWeight.W300:
                    return false;
                case FontWeight.W400:
                    return false;
                case FontWeight.W500:
                    return false;
                case FontWeight.W600:
                    return true;
                case FontWeight.W700:
                    return true;
                case FontWeight.W800:
                    return true;
                case FontWeight.W900:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException("weight", weight, null);
            }
        }
    }
}
