/*
 * Holds the default table colors as public static fields that any code can reassign: light and
 * dark cell text, text for unsupported values, value-cell background and borders.
 */
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    internal static class TableColors
    {
        public static ColorInfo LightCellTextColor = ColorInfo.White;
        public static ColorInfo DarkCellTextColor = GlobalColors.DefaultTextColor;
        public static ColorInfo NotSupportedTextColor = ColorInfo.Gray(153);
        public static ColorInfo ValueCellBackColor = ColorInfo.White;
        public static ColorInfo BorderColor = ColorInfo.Gray(240);
    }
}
