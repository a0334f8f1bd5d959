using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// A 2D affine transformation in double precision, laid out as System.Drawing's Matrix: a point
	/// (x, y) maps to (x * M11 + y * M21 + OffsetX, x * M12 + y * M22 + OffsetY). As there,
	/// <see cref="Translate"/> and <see cref="Scale"/> prepend their operation, so it applies to a
	/// point before the transformation built so far; <see cref="PostMultiply"/> and
	/// <see cref="TranslateUnscaled"/> append, so they apply after it.
	/// </summary>
	[Serializable]
	internal sealed class Matrix2D : ISerializable
	{
		private double m11;
		private double m12;
		private double m21;
		private double m22;
		private double offsetX;
		private double offsetY;

		/// <summary>
		/// Creates the identity transformation.
		/// </summary>
		public Matrix2D()
		{
			this.Reset();
		}

		private Matrix2D(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
		{
			this.m11 = m11;
			this.m12 = m12;
			this.m21 = m21;
			this.m22 = m22;
			this.offsetX = offsetX;
			this.offsetY = offsetY;
		}

		private Matrix2D(SerializationInfo info, StreamingContext context)
		{
			var elements = (double[])info.GetValue("Elements", typeof(double[]));
			this.SetElements(elements[0], elements[1], elements[2], elements[3], elements[4], elements[5]);
		}

		/// <summary>
		/// Gets the six elements: M11, M12, M21, M22, OffsetX, OffsetY.
		/// </summary>
		public double[] Elements
		{
			get { return new[] { this.m11, this.m12, this.m21, this.m22, this.offsetX, this.offsetY }; }
		}

		/// <summary>
		/// Gets the factor that x is scaled by (M11).
		/// </summary>
		public double XScale
		{
			get { return this.m11; }
		}

		/// <summary>
		/// Gets the factor that y is scaled by (M22).
		/// </summary>
		public double YScale
		{
			get { return this.m22; }
		}

		/// <summary>
		/// Gets whether this is the identity transformation.
		/// </summary>
		public bool IsIdentity
		{
			get { return this.m11 == 1 && this.m12 == 0 && this.m21 == 0 && this.m22 == 1 && this.offsetX == 0 && this.offsetY == 0; }
		}

		/// <summary>
		/// Makes this the identity transformation.
		/// </summary>
		public void Reset()
		{
			this.SetElements(1, 0, 0, 1, 0, 0);
		}

		/// <summary>
		/// Gets a copy of this transformation.
		/// </summary>
		public Matrix2D Clone()
		{
			return new Matrix2D(this.m11, this.m12, this.m21, this.m22, this.offsetX, this.offsetY);
		}

		/// <summary>
		/// Prepends a translation by (<paramref name="dx"/>, <paramref name="dy"/>), given in the
		/// units of the points transformed.
		/// </summary>
		public void Translate(double dx, double dy)
		{
			this.offsetX += dx * this.m11 + dy * this.m21;
			this.offsetY += dx * this.m12 + dy * this.m22;
		}

		/// <summary>
		/// Appends a translation by (<paramref name="dx"/>, <paramref name="dy"/>), given in the
		/// units of the transformed points.
		/// </summary>
		public void TranslateUnscaled(double dx, double dy)
		{
			this.offsetX += dx;
			this.offsetY += dy;
		}

		/// <summary>
		/// Prepends a scaling by <paramref name="sx"/> along x and <paramref name="sy"/> along y.
		/// </summary>
		public void Scale(double sx, double sy)
		{
			this.m11 *= sx;
			this.m12 *= sx;
			this.m21 *= sy;
			this.m22 *= sy;
		}

		/// <summary>
		/// Appends <paramref name="other"/>, so that it applies to the points this transformation
		/// gives.
		/// </summary>
		public void PostMultiply(Matrix2D other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			this.SetElements(
				this.m11 * other.m11 + this.m12 * other.m21,
				this.m11 * other.m12 + this.m12 * other.m22,
				this.m21 * other.m11 + this.m22 * other.m21,
				this.m21 * other.m12 + this.m22 * other.m22,
				this.offsetX * other.m11 + this.offsetY * other.m21 + other.offsetX,
				this.offsetX * other.m12 + this.offsetY * other.m22 + other.offsetY);
		}

		/// <summary>
		/// Makes this the inverse transformation.
		/// </summary>
		/// <exception cref="InvalidOperationException">The transformation cannot be inverted (it
		/// maps the plane onto a line or a point).</exception>
		public void Invert()
		{
			double determinant = this.m11 * this.m22 - this.m12 * this.m21;
			if (determinant == 0 || double.IsNaN(determinant) || double.IsInfinity(determinant))
			{
				throw new InvalidOperationException("The matrix is not invertible.");
			}

			double i11 = this.m22 / determinant;
			double i12 = -this.m12 / determinant;
			double i21 = -this.m21 / determinant;
			double i22 = this.m11 / determinant;
			this.SetElements(
				i11,
				i12,
				i21,
				i22,
				-(this.offsetX * i11 + this.offsetY * i21),
				-(this.offsetX * i12 + this.offsetY * i22));
		}

		/// <summary>
		/// Transforms the point (<paramref name="x"/>, <paramref name="y"/>).
		/// </summary>
		public void TransformPointD(double x, double y, out double transformedX, out double transformedY)
		{
			transformedX = x * this.m11 + y * this.m21 + this.offsetX;
			transformedY = x * this.m12 + y * this.m22 + this.offsetY;
		}

		/// <summary>
		/// Transforms <paramref name="point"/>.
		/// </summary>
		public PointD TransformPointD(PointD point)
		{
			this.TransformPointD(point.X, point.Y, out double x, out double y);
			return new PointD(x, y);
		}

		/// <summary>
		/// Transforms <paramref name="point"/> and rounds the result to single precision.
		/// </summary>
		public PointF TransformPointDToPointF(PointD point)
		{
			this.TransformPointD(point.X, point.Y, out double x, out double y);
			return new PointF((float)x, (float)y);
		}

		/// <summary>
		/// Transforms the point (<paramref name="x"/>, <paramref name="y"/>) and rounds the result to
		/// single precision.
		/// </summary>
		public PointF TransformPointF(double x, double y)
		{
			this.TransformPointD(x, y, out double transformedX, out double transformedY);
			return new PointF((float)transformedX, (float)transformedY);
		}

		/// <summary>
		/// Transforms <paramref name="point"/>.
		/// </summary>
		public PointF TransformPointF(PointF point)
		{
			return this.TransformPointF(point.X, point.Y);
		}

		/// <summary>
		/// Creates a transformer that applies this transformation, as it is now, to arrays of
		/// points.
		/// </summary>
		public PointFTransformer CreateTransformer()
		{
			return new PointFTransformer(this.Clone());
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Elements", this.Elements);
		}

		private void SetElements(double newM11, double newM12, double newM21, double newM22, double newOffsetX, double newOffsetY)
		{
			this.m11 = newM11;
			this.m12 = newM12;
			this.m21 = newM21;
			this.m22 = newM22;
			this.offsetX = newOffsetX;
			this.offsetY = newOffsetY;
		}

		/// <summary>
		/// Transforms arrays of points in place with a fixed transformation.
		/// </summary>
		internal sealed class PointFTransformer
		{
			private readonly Matrix2D matrix;

			internal PointFTransformer(Matrix2D matrix)
			{
				this.matrix = matrix;
			}

			/// <summary>
			/// Replaces each point of <paramref name="points"/> with its transformed point.
			/// </summary>
			public void TransformPointsF(PointF[] points)
			{
				for (int i = 0; i < points.Length; i++)
				{
					points[i] = this.matrix.TransformPointF(points[i]);
				}
			}
		}
	}
}
