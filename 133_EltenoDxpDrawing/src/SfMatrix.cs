using System;
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Drawing
{
	/// <summary>
	/// A 3 by 2 affine matrix of the backend active when it was made.
	/// </summary>
	/// <seealso href="http://msdn.microsoft.com/en-us/library/system.drawing.drawing2d.matrix.aspx">System.Drawing.Drawing2D.Matrix</seealso>
	internal sealed class SfMatrix : IImplOwner<IMatrixImpl>, IDisposable
	{
		private readonly IMatrixImpl impl;

		/// <summary>
		/// The identity matrix.
		/// </summary>
		public SfMatrix() : this(GraphicsFactory.Current.CreateMatrix())
		{
		}

		public SfMatrix(float m11, float m12, float m21, float m22, float dx, float dy)
			: this(GraphicsFactory.Current.CreateMatrix(m11, m12, m21, m22, dx, dy))
		{
		}

		[DoNotUseOutsideAssembly]
		internal SfMatrix(IMatrixImpl impl)
		{
			this.impl = impl;
		}

		/// <summary>
		/// m11, m12, m21, m22, dx, dy.
		/// </summary>
		public float[] Elements => impl.Elements;

		public float OffsetX => impl.Elements[4];

		public float OffsetY => impl.Elements[5];

		/// <summary>
		/// True when the matrix maps every point to itself.
		/// </summary>
		public bool IsIdentity
		{
			get
			{
				var e = impl.Elements;
				return e[0] == 1f && e[1] == 0f && e[2] == 0f && e[3] == 1f && e[4] == 0f && e[5] == 0f;
			}
		}

		IMatrixImpl IImplOwner<IMatrixImpl>.Impl => impl;

		public SfMatrix Clone() => new SfMatrix(impl.Clone());

		public void Dispose() => impl.Dispose();

		public void Invert() => impl.Invert();

		public void Rotate(float angle) => impl.Rotate(angle);

		public void RotateAt(float angle, PointF point) => impl.RotateAt(angle, point);

		public void Scale(float scaleX, float scaleY) => impl.Scale(scaleX, scaleY);

		public void TransformPoints(PointF[] points) => impl.TransformPoints(points);

		public void TransformPoints(Point[] points) => impl.TransformPoints(points);

		public void Translate(float offsetX, float offsetY) => impl.Translate(offsetX, offsetY);
	}
}
