using System.Drawing;
using System.Drawing.Drawing2D;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// A Matrix object used to draw on a System.Drawing surface
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingMatrix : IMatrixImpl, IImplOwner<Matrix>
    {
        /// <summary>
        /// Stores the matrix it is given without copying it, so the caller's Matrix and this
        /// wrapper are the same object.
        /// </summary>
        private readonly Matrix impl;

        /// <summary>
        /// Initializes a new <see cref="SystemDrawingMatrix"/>.
        /// </summary>
        /// <param name="impl">Matrix to wrap</param>
        internal SystemDrawingMatrix(Matrix impl)
        {
            this.impl = impl;
        }

        /// <inheritdoc />
        public float[] Elements => this.impl.Elements;

        /// <inheritdoc />
        Matrix IImplOwner<Matrix>.Impl => this.impl;

        /// <inheritdoc />
        public IMatrixImpl Clone()
        {
            // Returns a wrapper around an independent copy, so changes to the clone leave this
            // matrix unchanged.
            return new SystemDrawingMatrix(this.impl.Clone());
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.impl.Dispose();
        }

        /// <inheritdoc />
        public void Invert()
        {
            // GDI+ throws if the matrix is singular (has no inverse), for example after Scale(0,
            // 1).
            this.impl.Invert();
        }

        /// <inheritdoc />
        public void Rotate(float angle)
        {
            // Like Scale and Translate, this prepends by default: the new operation is applied to
            // points before the existing transform.
            this.impl.Rotate(angle);
        }

        /// <inheritdoc />
        public void RotateAt(float angle, PointF point)
        {
            this.impl.RotateAt(angle, point);
        }

        /// <inheritdoc />
        public void Scale(float scaleX, float scaleY)
        {
            // Because of prepend order, Translate(10, 0) followed by Scale(2, 2) maps (1, 0) to
            // (2, 0) and then to (12, 0).
            this.impl.Scale(scaleX, scaleY);
        }

        /// <inheritdoc />
        public void TransformPoints(PointF[] points)
        {
            // Overwrites the array elements in place instead of returning new points.
            this.impl.TransformPoints(points);
        }

        /// <inheritdoc />
        public void TransformPoints(Point[] points)
        {
            // Results are rounded back to integer coordinates, so fractional positions are lost.
            this.impl.TransformPoints(points);
        }

        /// <inheritdoc />
        public void Translate(float offsetX, float offsetY)
        {
            this.impl.Translate(offsetX, offsetY);
        }
    }
}
