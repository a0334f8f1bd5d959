/*
 * Holds a 2-D affine transform as a Skia matrix and exposes it with GDI+-style element order and
 * operations. Each Rotate, Scale and Translate call pre-concatenates, so the newest operation is
 * applied to points first.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Drawing.Internal;
using Elteno.Dxp.Internal;
using SkiaSharp;

namespace Elteno.Dxp.Drawing.Skia
{
	[DoNotUseOutsideAssembly]
	internal sealed class SkiaMatrix : IMatrixImpl, IImplOwner<SKMatrix>
	{
		private SKMatrix impl;

		public SkiaMatrix() : this(SKMatrix.Identity)
		{
		}

		public SkiaMatrix(SKMatrix impl)
		{
			this.impl = impl;
		}

		/// <param name="m11">Element M11 of the matrix</param>
		/// <param name="m12">Element M12 of the matrix</param>
		/// <param name="m21">Element M21 of the matrix</param>
		/// <param name="m22">Element M22 of the matrix</param>
		/// <param name="dx">Element DX of the matrix</param>
		/// <param name="dy">Element DY of the matrix</param>
		public SkiaMatrix(float m11, float m12, float m21, float m22, float dx, float dy)
		{
			// SKMatrix takes its values row by row, so m12 becomes SkewY and m21 becomes SkewX;
			// (1, 2, 3, 4, 5, 6) fills the rows (1, 3, 5) and (2, 4, 6).
			impl = new SKMatrix(m11, m21, dx, m12, m22, dy, 0, 0, 1);
		}

		public float[] Elements
		{
			get
			{
				var m = impl;
				// Returned in the same order the six-value constructor accepts, so the elements
				// survive a round trip.
				return new[] { m.ScaleX, m.SkewY, m.SkewX, m.ScaleY, m.TransX, m.TransY };
			}
		}

		SKMatrix IImplOwner<SKMatrix>.Impl => impl;

		public IMatrixImpl Clone()
		{
			return new SkiaMatrix(impl);
		}

		public void Dispose()
		{
		}

		public void Invert()
		{
			// A singular matrix throws and leaves the current value unchanged.
			if (!impl.TryInvert(out var invertedMatrix))
				throw new ArgumentException("Matrix is not invertible.");

			impl = invertedMatrix;
		}

		public void Rotate(float angle)
		{
			// Skia is in radians, SF in degrees
			impl = impl.PreConcat(SKMatrix.CreateRotation(angle * (float) Math.PI / 180));
		}

		public void RotateAt(float angle, PointF point)
		{
			impl = impl.PreConcat(SKMatrix.CreateRotation(angle * (float) Math.PI / 180, point.X, point.Y));
		}

		public void Scale(float scaleX, float scaleY)
		{
			impl = impl.PreConcat(SKMatrix.CreateScale(scaleX, scaleY));
		}

		public void TransformPoints(PointF[] points)
		{
			var skiaPoints = impl.MapPoints(points.ToSkia());
			for (var i = 0; i < points.Length; i++)
			{
				points[i].X = skiaPoints[i].X;
				points[i].Y = skiaPoints[i].Y;
			}
		}

		public void TransformPoints(Point[] points)
		{
			var skiaPoints = impl.MapPoints(points.ToSkia());
			for (var i = 0; i < points.Length; i++)
			{
				// Results are rounded to the nearest integer, with midpoints rounded to even, so
				// 2.5 becomes 2.
				points[i].X = (int) Math.Round(skiaPoints[i].X);
				points[i].Y = (int) Math.Round(skiaPoints[i].Y);
			}
		}

		public void Translate(float offsetX, float offsetY)
		{
			impl = impl.PreConcat(SKMatrix.CreateTranslation(offsetX, offsetY));
		}
	}
}
