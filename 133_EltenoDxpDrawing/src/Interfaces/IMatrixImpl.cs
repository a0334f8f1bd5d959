/*
 * Backend affine matrix built by CreateMatrix from m11, m12, m21, m22, dx and dy. Invert, Rotate,
 * Scale and Translate change it in place, TransformPoints rewrites the given array, and Clone
 * makes an independent copy.
 */
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing.Interfaces
{
	[DoNotUseOutsideAssembly]
	internal interface IMatrixImpl
	{
		float[] Elements { get; }
		IMatrixImpl Clone();
		void Dispose();
		void Invert();
		void Rotate(float angle);
		void RotateAt(float angle, PointF point);
		void Scale(float scaleX, float scaleY);
		void TransformPoints(PointF[] points);
		void TransformPoints(Point[] points);
		void Translate(float offsetX, float offsetY);
	}
}
