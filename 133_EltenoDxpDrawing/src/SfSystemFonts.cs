using System.Runtime.InteropServices;
using Elteno.Dxp.Drawing.SystemDrawing;

namespace Elteno.Dxp.Drawing
{
    /// <summary>
    /// Provides a way to get fonts used by UI elements in the system.
    /// </summary>
    internal static class SfSystemFonts
    {
        /// <summary>
        /// Gets the font that is used in user interfaces.
        /// </summary>
        public static SfFont DefaultFont
        {
            // Windows takes the system UI font; other platforms fall back to Roboto at 8.25, the
            // size the Windows default usually has.
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return GetWindowsFont();
                }

                return SfFont.GetFont(FontGlobals.Roboto, 8.25f);
            }
        }

        /// <summary>
        /// Rebuilds the system default font through the wrapper types so it carries its name, size,
        /// style and unit into the backend font.
        /// </summary>
        private static SfFont GetWindowsFont()
        {
            var systemDefaultSystemFont = System.Drawing.SystemFonts.DefaultFont;
            var fontFamily = SfFontFamily.GetFamily(systemDefaultSystemFont.Name);
            var style = systemDefaultSystemFont.Style.ToSfFontStyle();
            var unit = systemDefaultSystemFont.Unit.ToSfGraphicsUnit();

            return SfFont.GetFont(fontFamily, systemDefaultSystemFont.Size, style, unit);
        }
    }
}
