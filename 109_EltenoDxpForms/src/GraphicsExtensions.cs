using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Elteno.Dxp.Forms
{
    internal static class GraphicsExtensions
    {
        /// <summary>
        /// Makes the Graphics object use ClearType if the TextRenderingHint has been set to SystemDefault.
        /// ClearType rendering by default prefers grid fit over a more true-to-form rendering.
        /// If SystemDefault is not set this will not change the behavior
        /// </summary>
        public static void ConfigureTextRenderingHint(this Graphics graphics)
        {
            // Hints the caller set explicitly are left alone; only the system default is replaced.
            if(graphics.TextRenderingHint == TextRenderingHint.SystemDefault)
            {
                graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            }
        }
    }
}
