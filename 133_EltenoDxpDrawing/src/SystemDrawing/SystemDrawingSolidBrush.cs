using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A SolidBrush object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SystemDrawingSolidBrush : SystemDrawingBrush<SolidBrush>, ISolidBrushImpl
    {
        /// <summary>
        /// The brush is created and owned by the wrapper; to wrap an existing SolidBrush, use the
        /// internal constructor.
        /// </summary>
        public SystemDrawingSolidBrush(Color color)
            : base(new SolidBrush(color))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="SystemDrawingSolidBrush"/>.
        /// </summary>
        /// <param name="impl">Implementation object to wrap</param>
        internal SystemDrawingSolidBrush(SolidBrush impl)
            : base(impl)
        {
        }

        /// <inheritdoc />
        public Color Color
        {
            get => this.Impl.Color;
            // Changing the color changes the wrapped brush in place, so every holder of this
            // wrapper sees the new color.
            set => this.Impl.Color = value;
        }
    }
}
