/*
 * Draws a small image for a font style, centered on a given point.
 */
using System.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [DoNotUseOutsideAssembly]
    internal sealed class FontStyleRenderer
    {
        public static void Render(FontStyle fontStyle, Graphics g, PointF center)
        {
            Image image = null;
            // Only exactly Regular, Italic or Bold have an image; combined flags such as Bold |
            // Italic draw nothing.
            switch (fontStyle)
            {
                case FontStyle.Regular:
                    image = Resources.FontStyleRegular;
                    break;
                case FontStyle.Italic:
                    image = Resources.FontStyleItalic;
                    break;
                case FontStyle.Bold:
                    image = Resources.FontStyleBold;
                    break;
            }

            if (image != null)
            {
                // The half size uses integer division; for example width 16 and center.X 10.3 give
                // 10.3 - 8 = 2.3, rounded to 2.
                var location = new Point(
                    (int) System.Math.Round(center.X - image.Width/2),
                    (int) System.Math.Round(center.Y - image.Height/2));

                g.DrawImage(image, location);
            }
        }
    }
}
