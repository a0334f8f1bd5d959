using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	/// <summary>
	/// A renderable geometry.
	/// </summary>
	/// <remarks>
	/// Instances of this class are cached in memory to avoid recalculation.
	/// The size of these objects affects the total cache space being used.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal abstract class RenderableGeometry : IDataCacheValueType
	{
		/// <summary>
		/// Pointer size of the running process (4 or 8 bytes), used as the per-object reference
		/// overhead in cache size estimates.
		/// </summary>
		protected static int SizeOfPtr = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr));

		/// <summary>
		/// Renders the geomtry.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual void Render(SfGraphics graphics, SfPen reusablePen, SfSolidBrush reusableBrush, Color penColor,
			float penWidth, Color fillColor)
		{
		}

		/// <summary>
		/// Renders a highlight for the geometry.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen)
		{
		}

		/// <summary>
		/// Coarsens the stored points in place by snapping them to a grid whose cell count per axis
		/// doubles with each level.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void Simplify(BoundingBox viewBoundingBox, int level)
		{
			SimplifyCore(viewBoundingBox, level);
		}

		protected virtual void SimplifyCore(BoundingBox viewBoundingBox, int level)
		{
		}

		/// <summary>
		/// Maps the stored coordinates in place; the geometry is changed rather than copied, so a
		/// cached instance must only be transformed once.
		/// </summary>
		public abstract void Transform(Matrix2D matrix);

		int IDataCacheValueType.ByteSize
		{
			// Adds one pointer for the reference the cache holds to this object.
			get { return SizeOfPtr + this.ByteSizeCore; }
		}

		protected abstract int ByteSizeCore { get; }

		bool IDataCacheValueType.Immutable
		{
			// Reported as immutable to the cache even though Simplify and Transform rewrite the
			// points; callers must finish those before the value is cached.
			get { return true; }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get { return SizeOfPtr + this.SizeWithChildrenCore; }
		}

		protected abstract int SizeWithChildrenCore { get; }
	}

	/// <summary>
	/// A renderable geometry with no points.
	/// </summary>
	/// <remarks>
	/// Instances of this class are cached in memory to avoid recalculation.
	/// The size of these objects affects the total cache space being used.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class RenderableNullGeometry : RenderableGeometry
	{
		internal RenderableNullGeometry()
		{
		}

		protected override int ByteSizeCore
		{
			get { return 0; }
		}

		/// <summary>
		/// A null geometry holds no points, so it adds nothing beyond the base pointer.
		/// </summary>
		protected override int  SizeWithChildrenCore
		{
			get { return 0; }
		}

		public override void Transform(Matrix2D matrix)
		{
		}
	}

	/// <summary>
	/// A renderable geometry with multiple points.
	/// </summary>
	/// <remarks>
	/// Instances of this class are cached in memory to avoid recalculation.
	/// The size of these objects affects the total cache space being used.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class RenderableMultiPointGeometry : RenderableGeometry
	{
		private float[] points;

		internal RenderableMultiPointGeometry(float[] points)
		{
			this.points = points;
		}

		internal RenderableMultiPointGeometry(float x, float y)
		{
			this.points = new float[2];
			this.points[0] = x;
			this.points[1] = y;
		}

		internal override void Render(SfGraphics graphics, SfPen reusablePen, SfSolidBrush reusableBrush, Color penColor,
			float penWidth, Color fillColor)
		{
			// An odd trailing value in the flat x,y array is ignored because the count is rounded
			// down.
			var count = this.points.Length / 2;
			reusablePen.Color = fillColor;
			reusablePen.Width = penWidth;
			reusablePen.LineJoin = SfLineJoin.Round;
			// Radius is 2.5 times the pen width; with penWidth 2 each point becomes a circle of
			// radius 5 and diameter 10.
			var radius = penWidth*5/2f;
			for (int i = 0; i < count * 2; i += 2)
			{
				var x = this.points[i];
				var y = this.points[i + 1];
				// Render all points as circles with a diameter of 5*penWidth
				graphics.DrawEllipse(reusablePen, x - radius, y - radius, radius + radius, radius + radius);
			}
		}

		internal override void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen)
		{
			var count = this.points.Length / 2;
			// Each highlight ring is 5 pen widths across, so the thick pen's ring is wider than
			// the thin pen's and the thin ring draws on top.
			var thickDiameter = thickPen.Width*5;
			var thinDiameter = thinPen.Width*5;
			for (int i = 0; i < count * 2; i += 2)
			{
				var x = this.points[i];
				var y = this.points[i + 1];
				graphics.DrawEllipse(thickPen, x - thickDiameter / 2, y - thickDiameter / 2, thickDiameter, thickDiameter);
				graphics.DrawEllipse(thinPen, x - thinDiameter / 2, y - thinDiameter / 2, thinDiameter, thinDiameter);
			}
		}

		public override void Transform(Matrix2D matrix)
		{
			var count = this.points.Length / 2;
			for (int i = 0; i < count * 2; i += 2)
			{
				var transformedPoint = matrix.TransformPointDToPointF(new PointD(this.points[i], this.points[i + 1]));
				this.points[i] = transformedPoint.X;
				this.points[i + 1] = transformedPoint.Y;
			}
		}

		public float[] GetPoints()
		{
			// Returns a copy so callers cannot alter the cached coordinates.
			return this.points.ToArray();
		}

		protected override int ByteSizeCore
		{
			get { return SizeOfPtr; }
		}

		protected override int SizeWithChildrenCore
		{
			// Each float takes 4 bytes; 10 floats (5 points) add 40 bytes.
			get { return this.ByteSizeCore + this.points.Length * 4; }
		}
	}

	/// <summary>
	/// Base class for geometries with multiple points.
	/// </summary>
	/// <remarks>
	/// Instances of this class are cached in memory to avoid recalculation.
	/// The size of these objects affects the total cache space being used.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal abstract class RenderableMultiPointBase : RenderableGeometry
	{
		protected PointF[][] points;

		internal RenderableMultiPointBase()
		{
		}

		protected override void SimplifyCore(BoundingBox viewBoundingBox, int level)
		{
			// level 3 gives 8 grid cells across the view's width and height.
			var levelSize = (int)Math.Pow(2, level);
			this.points = SimplifyLevel(viewBoundingBox, levelSize);
		}

		private PointF[][] SimplifyLevel(BoundingBox viewBoundingBox, int levelSize)
		{
			var result = new PointF[this.points.Length][];
			int polygonIndex = 0;
			foreach (var polygon in this.points)
			{
				PointF[] simplifiedPoints = null;
				var simplifiedPointList = new List<PointF>();
				// Grid cells are measured from the view box, so a given level coarsens less as the
				// view gets smaller.
				float gridSizeX = (float) (viewBoundingBox.X.Width/levelSize);
				float gridSizeY = (float) (viewBoundingBox.Y.Width/levelSize);
				//small geometries are just not simplified
				if (polygon.Length > 4)
				{
					foreach (var point in polygon)
					{
						var newPoint = new PointF();
						newPoint.X = (float)(Math.Round(point.X / gridSizeX)) * gridSizeX;
						newPoint.Y = (float)(Math.Round(point.Y / gridSizeY)) * gridSizeY;
						if (simplifiedPointList.Count > 0)
						{
							// Only consecutive duplicates are removed; a point that returns to an
							// earlier cell later is kept again.
							if (simplifiedPointList[simplifiedPointList.Count - 1] != newPoint)
								simplifiedPointList.Add(newPoint);
						}

						else
						{
							simplifiedPointList.Add(newPoint);
						}
					}
					//make sure the geometry is complete by adding the last point as many times as needed
					var last = simplifiedPointList[simplifiedPointList.Count - 1];
					// Pads to at least 4 points by repeating the last one, so a polygon collapsed
					// into one cell still has enough points to be drawn. Five points all in one
					// cell become four copies of that cell's point.
					while (simplifiedPointList.Count < 4)
						simplifiedPointList.Add(last);
					simplifiedPoints = simplifiedPointList.ToArray();
				}
				else
				{
					simplifiedPoints = polygon;
				}
				result[polygonIndex++] = simplifiedPoints;
			}
			return result;
		}

		/// <summary>
		/// Double transforms this geometry.
		/// </summary>
		/// <param name="matrix">The matrix to use for transformation.</param>
		public override void Transform(Matrix2D matrix)
		{
			foreach (var pointArray in this.points)
			{
				for (int pIndex = 0; pIndex < pointArray.Length; pIndex++)
				{
					var point = pointArray[pIndex];
					pointArray[pIndex] = matrix.TransformPointDToPointF(new PointD(point.X, point.Y));
				}
			}
		}

		/// <summary>
		/// The list of points representing the geometry.
		/// </summary>
		/// <returns>The list of points.</returns>
		public IEnumerable<PointF[]> GetPoints()
		{
			foreach (var polygon in points)
			{
				// Each ring is copied so callers cannot change the cached arrays.
				yield return polygon.ToArray();
			}
		}

		protected override int ByteSizeCore
		{
			get { return SizeOfPtr; }
		}

		protected override int SizeWithChildrenCore
		{
			get
			{
				int result = ByteSizeCore;
				for (int i = 0; i < this.points.Length; i++)
				{
					// Each PointF is two 4-byte floats; a 100-point ring adds 800 bytes.
					result += this.points[i].Length * 4 * 2; // sizeof(PointF) is 8
				}

				return result;
			}
		}
	}

	/// <summary>
	/// A renderable polygon geometry.
	/// </summary>
	/// <remarks>
	/// Instances of this class are cached in memory to avoid recalculation.
	/// The size of these objects affects the total cache space being used.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class RenderablePolygonGeometry : RenderableMultiPointBase
	{
		/// <summary>
		/// Creates a new polygon geometry with holes given by lists of polygonpoints.
		/// </summary>
		internal RenderablePolygonGeometry(List<PointF[]> polygons, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			// The outer array is copied, but the point arrays themselves are shared with the
			// caller's list.
			this.points = polygons.ToArray();
			if (simplify)
			{
				Simplify(mapBoundingBox, level);
			}
		}

		internal override void Render(SfGraphics graphics, SfPen reusablePen, SfSolidBrush reusableBrush, Color penColor,
			float penWidth, Color fillColor)
		{
			using(SfGraphicsPath path = new SfGraphicsPath())
			{
				foreach (var polygon in points)
				{
					//it takes three points to create a polygon, so silenty ignore smaller polygons
					if (polygon.Length >= 3)
					{
						path.AddPolygon(polygon);	
					}
				}

				try
				{
					reusableBrush.Color = fillColor;
					graphics.FillPath(reusableBrush, path);
					// A zero or negative width skips the outline; only the fill is drawn.
					if (penWidth > 0)
					{
						reusablePen.Width = penWidth;
						reusablePen.Color = penColor;
						reusablePen.LineJoin = SfLineJoin.Round;
						reusablePen.EndCap = SfLineCap.Round;
						reusablePen.StartCap = SfLineCap.Round;
						try
						{
							// The method DrawPath could fail if the graphics path has too many points.
							graphics.DrawPath(reusablePen, path);
						}
						catch (OutOfMemoryException)
						{
							// Draw the polygons individually instead.
							foreach (var polygon in this.points)
							{
								// This fallback draws every ring, including those under 3 points
								// that were left out of the path.
								graphics.DrawPolygon(reusablePen, polygon);
							}
						}
					}
				}
				catch (OverflowException)
				{
				}
			}
		}

		internal override void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen)
		{
			foreach (var polygon in this.points)
			{
				try
				{
					// The thick pen goes first so the thin line lies on top. DrawLines does not
					// close the ring, so the closing edge appears only if the ring repeats its
					// first point.
					if (polygon.Length > 1)
					{
						graphics.DrawLines(thickPen, polygon);
						graphics.DrawLines(thinPen, polygon);
					}
				}
				catch (OverflowException)
				{
				}
			}
		}
	}

	/// <summary>
	/// A renderable polyline geometry.
	/// </summary>
	/// <remarks>
	/// Instances of this class are cached in memory to avoid recalculation.
	/// The size of these objects affects the total cache space being used.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal sealed class RenderablePolyLineGeometry : RenderableMultiPointBase
	{
		internal RenderablePolyLineGeometry(List<PointF[]> lines, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			this.points = lines.ToArray();
			if (simplify)
			{
				Simplify(mapBoundingBox, level);
			}
		}

		internal RenderablePolyLineGeometry(PointF[] line)
		{
			this.points = new PointF[1][];
			this.points[0] = line;
		}

		internal override void Render(SfGraphics graphics, SfPen reusablePen, SfSolidBrush reusableBrush, Color penColor,
			float penWidth, Color fillColor)
		{
			reusablePen.Width = penWidth;
			// Lines are stroked with the fill colour; penColor is not used here.
			reusablePen.Color = fillColor;
			reusablePen.LineJoin = SfLineJoin.Round;
			reusablePen.EndCap = SfLineCap.Round;
			reusablePen.StartCap = SfLineCap.Round;
			try
			{
				foreach (var line in this.points)
				{
					// DrawLines needs at least two points, so single-point lines are skipped.
					if(line.Length > 1)
					{
						graphics.DrawLines(reusablePen, line);
					}
				}
			}
			catch (OverflowException)
			{
			}
		}

		internal override void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen)
		{
			foreach (var line in this.points)
			{
				try
				{
					if (line.Length > 1)
					{
						graphics.DrawLines(thickPen, line);
						graphics.DrawLines(thinPen, line);
					}
				}
				catch (OverflowException)
				{
				}
			}
		}
	}
}
