using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Defines a px/unit ration and displacement along each axis.
	/// </summary>
	[Serializable]
	[Immutable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class MapChartTransform : ISerializable
	{
		/// <summary>The identity scaling, i.e. 1px/unit and no displacement.</summary>
		[ApiVersion("6.5.0")]
		public static readonly MapChartTransform Identity = new MapChartTransform(new Matrix2D());

		/// <summary>Creates a transform with a specific scaling along each axis.</summary>
		/// <param name="x">The scaling along the x-axis. Unit: [pixels/unit].</param>
		/// <param name="y">The scaling along the y-axis. Unit: [pixels/unit].</param>
		[ApiVersion("6.5.0")]
		public static MapChartTransform FromScales(double x, double y)
		{
			// The matrix starts as the identity, so only scaling is applied and there is no
			// displacement. For example, FromScales(2, 3) maps the point (10, 10) to (20, 30).
			var matrix = new Matrix2D();
			matrix.Scale(x, y);
			return new MapChartTransform(matrix);
		}

		private readonly Matrix2D matrix;

		internal double XScale
		{
			get { return matrix.XScale; }
		}

		internal double YScale
		{
			get { return matrix.YScale; }
		}

		/// <summary>
		/// The matrix is stored as given, not copied, so the caller must not change it afterwards
		/// or the transform changes with it.
		/// </summary>
		internal MapChartTransform(Matrix2D matrix)
		{
			this.matrix = matrix;
		}

		private MapChartTransform(SerializationInfo info, StreamingContext context)
		{
			// The key must match the one written by GetObjectData or saved documents cannot be
			// read back.
			this.matrix = (Matrix2D)info.GetValue("Matrix", typeof(Matrix2D));
		}

		#region ISerializable members
		#pragma warning disable 1591
		[ApiVersion("6.5.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		#pragma warning restore 1591
		{
			info.AddValue("Matrix", this.matrix);
		}
		#endregion //ISerializable members

		internal PointF TransformPoint(PointF point)
		{
			return matrix.TransformPointF(point);
		}

		/// <summary>
		/// Transforms a point.
		/// </summary>
		/// <param name="point">The point to transform.</param>
		/// <returns>The input point, transformed by this object.</returns>
		internal PointD TransformPointD(PointD point)
		{
			return matrix.TransformPointD(point);
		}

		/// <summary>
		/// Converts this object to a matrix.
		/// </summary>
		/// <returns>An equivalent matrix.</returns>
		internal Matrix2D ToMatrix()
		{
			// A clone is returned so callers cannot change this transform's matrix.
			return matrix.Clone();
		}
	}
}
