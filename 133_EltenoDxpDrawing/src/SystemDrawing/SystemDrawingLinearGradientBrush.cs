using System.Drawing;
using System.Drawing.Drawing2D;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A LinearGradientBrush object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SystemDrawingLinearGradientBrush : SystemDrawingBrush<LinearGradientBrush>, ILinearGradientBrushImpl
    {
        /// <summary>
        /// The last value set is kept here so the getter returns the caller's own blend. Reading
        /// the GDI+ brush would give a copy, and reading it before any blend is set would fail.
        /// </summary>
        private SfColorBlend interpolationColors;

        /// <summary>
        /// Creates a LinearGradientBrush with the specified points and colors.
        /// </summary>
        /// <param name="p1">A PointF structure that represents the starting point of the linear gradient.</param>
        /// <param name="p2">A PointF structure that represents the endpoint of the linear gradient.</param>
        /// <param name="c1">A Color structure that represents the starting color for the gradient.</param>
        /// <param name="c2">A Color structure that represents the ending color for the gradient.</param>
        public SystemDrawingLinearGradientBrush(PointF p1, PointF p2, Color c1, Color c2)
            : base(new LinearGradientBrush(p1, p2, c1, c2))
        {
        }

        /// <summary>
        /// Creates a LinearGradientBrush structure from a rectangle.
        /// </summary>
        /// <param name="leftGradientRectangle">A RectangleF structure that specifies the bounds of the linear gradient.</param>
        /// <param name="transparentValueColor">A Color structure that represents the starting color for the gradient.</param>
        /// <param name="toColor">A Color structure that represents the ending color for the gradient.</param>
        /// <param name="horizontal">The gradient direction.</param>
        public SystemDrawingLinearGradientBrush(Rectangle leftGradientRectangle, Color transparentValueColor, Color toColor, SfLinearGradientMode horizontal)
            : base(new LinearGradientBrush(leftGradientRectangle, transparentValueColor, toColor, SystemDrawingEnumConverter.ToLinearGradientMode(horizontal)))
        {
        }

        /// <summary>
        /// Creates a LinearGradientBrush structure from a rectangle.
        /// </summary>
        /// <param name="leftGradientRectangle">A RectangleF structure that specifies the bounds of the linear gradient.</param>
        /// <param name="transparentValueColor">A Color structure that represents the starting color for the gradient.</param>
        /// <param name="toColor">A Color structure that represents the ending color for the gradient.</param>
        /// <param name="horizontal">The gradient direction.</param>
        public SystemDrawingLinearGradientBrush(RectangleF leftGradientRectangle, Color transparentValueColor, Color toColor, SfLinearGradientMode horizontal)
            : base(new LinearGradientBrush(leftGradientRectangle, transparentValueColor, toColor, SystemDrawingEnumConverter.ToLinearGradientMode(horizontal)))
        {
        }

        /// <summary>
        /// Initializes a new <see cref="SystemDrawingLinearGradientBrush"/>.
        /// </summary>
        /// <param name="impl">Implementation object to wrap</param>
        internal SystemDrawingLinearGradientBrush(LinearGradientBrush impl)
            : base(impl)
        {
        }

        /// <inheritdoc />
        public bool GammaCorrection
        {
            get => this.Impl.GammaCorrection;
            set => this.Impl.GammaCorrection = value;
        }

        /// <inheritdoc />
        public SfColorBlend InterpolationColors
        {
            get => this.interpolationColors;
            set
            {
                this.interpolationColors = value;
                // Colors and Positions must have the same length, with positions running from 0 to
                // 1; GDI+ rejects the blend otherwise.
                this.Impl.InterpolationColors = new ColorBlend
                {
                    Colors = value.Colors, Positions = value.Positions
                };
            }
        }

        /// <inheritdoc />
        public Color[] LinearColors
        {
            get => this.Impl.LinearColors;
            // Only the first two entries are used, so an array shorter than two throws and any
            // extra entries are ignored.
            set => this.Impl.LinearColors = new[] { value[0], value[1] };
        }
    }
}
