using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A TextureBrush object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SystemDrawingTextureBrush : SystemDrawingBrush<TextureBrush>, ITextureBrushImpl
    {
        /// <summary>
        /// Initializes a new <see cref="SystemDrawingTextureBrush"/>.
        /// </summary>
        /// <param name="impl">Implementation object to wrap</param>
        internal SystemDrawingTextureBrush(TextureBrush impl)
            : base(impl)
        {
        }
    }
}
