/*
 * Owns one GDI+ Pen, built either from a color or from a library brush. Properties pass straight
 * through to that pen, converting the library's dash, cap and join enums to and from their GDI+
 * equivalents on each get and set.
 */
using System.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A Pen object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingPen : IPenImpl, IImplOwner<Pen>
    {
        /// <summary>
        /// Builds a solid pen with the given color and stroke width.
        /// </summary>
        public SystemDrawingPen(Color color, float strokeWidth)
        {
            this.Impl = new Pen(color, strokeWidth);
        }

        /// <summary>
        /// Builds a pen that paints with the GDI+ brush held inside the given SfBrush instead of a
        /// single color.
        /// </summary>
        public SystemDrawingPen(SfBrush brush, float width)
        {
            this.Impl = new Pen(brush.CastToSystemDrawing(), width);
        }

        /// <inheritdoc />
        public Color Color
        {
            get => this.Impl.Color;
            set => this.Impl.Color = value;
        }

        /// <inheritdoc />
        public float[] CompoundArray
        {
            get => this.Impl.CompoundArray;
            set => this.Impl.CompoundArray = value;
        }

        /// <inheritdoc />
        public SfDashStyle DashStyle
        {
            // The converters run in both directions on every access. Reading DashStyle after
            // setting it gives back the Sf value as mapped from the GDI+ setting.
            get => SystemDrawingEnumConverter.ToSfDashStyle(this.Impl.DashStyle);
            set => this.Impl.DashStyle = SystemDrawingEnumConverter.ToDashStyle(value);
        }

        /// <inheritdoc />
        public SfLineCap EndCap
        {
            get => SystemDrawingEnumConverter.ToSfLineCap(this.Impl.EndCap);
            set => this.Impl.EndCap = SystemDrawingEnumConverter.ToLineCap(value);
        }

        /// <inheritdoc />
        public SfLineJoin LineJoin
        {
            get => SystemDrawingEnumConverter.ToSfLineJoin(this.Impl.LineJoin);
            set => this.Impl.LineJoin = SystemDrawingEnumConverter.ToLineJoin(value);
        }

        /// <inheritdoc />
        public float MiterLimit
        {
            // Limits how far a mitered corner may extend, measured as a multiple of the pen width.
            get => this.Impl.MiterLimit;
            set => this.Impl.MiterLimit = value;
        }

        /// <inheritdoc />
        public SfLineCap StartCap
        {
            get => SystemDrawingEnumConverter.ToSfLineCap(this.Impl.StartCap);
            set => this.Impl.StartCap = SystemDrawingEnumConverter.ToLineCap(value);
        }

        /// <inheritdoc />
        public float Width
        {
            get => this.Impl.Width;
            set => this.Impl.Width = value;
        }

        /// <inheritdoc />
        private Pen Impl { get; }

        /// <inheritdoc />
        Pen IImplOwner<Pen>.Impl => this.Impl;

        /// <inheritdoc />
        public void Dispose()
        {
            // Releases the native pen. Any later property access fails inside GDI+.
            this.Impl.Dispose();
        }
    }
}
