using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	[DoNotUseOutsideAssembly]
	internal abstract class WebRenderableMultiPointBase : WebRenderableGeometry
	{
		/// <summary>
		/// Points that renders a polyline or a polygon per collection is stored in this array.
		/// For polylines, we only support one collection per object while for polygons we support most of the complex geometries.
		/// In case of polylines, there should only be one collection. If there are more we assume that the first can be used. 
		/// For polygons, there has to be at least one polygon per array in the array.
		/// For polygons with donuts, there should be at least two polygons with the first collection having the larger polygon while the following describes the hole.
		/// In case of a multipolygon/complex polygon, there would be multiple larger polygon arrays with some of the following arrays describing holes.
		/// </summary>
		protected PointD[][] points;

		internal WebRenderableMultiPointBase(RectangleF boundingBox) : base(boundingBox)
		{ }

		/// <summary>
		/// Replaces the point arrays with the simplified arrays. This must run before the geometry
		/// is cached, because the cache relies on it being immutable.
		/// </summary>
		protected override void SimplifyCore(Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
		{
			points = SimplifyLevel(crsToGdiMatrix, simplificationSettings);
		}

		/// <summary>
		/// Snaps each ring to whole pixels, drops consecutive points that land on the same pixel,
		/// then maps the result back to CRS space. Rings below the threshold are kept as they are.
		/// </summary>
		private PointD[][] SimplifyLevel(Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
		{
			var simplified = new PointD[points.Length][];
			int simplifiedIndex = 0;
			foreach (var array in points)
			{
				PointD[] simplifiedArray = null;
				List<PointD> pixelPoints = new List<PointD>();

				// The inverse matrix does not depend on the ring, yet it is cloned and inverted
				// again for every ring. The matrix must be invertible.
				var gdiToCrsMatrix = crsToGdiMatrix.Clone();
				gdiToCrsMatrix.Invert();

				// If the amount of points is larger than the simplification threshold we can simplify
				if (array.Length >= simplificationSettings.Threshold)
				{
					foreach (var point in array)
					{
						var transformedPoint = crsToGdiMatrix.TransformPointD(point);
						var newPoint = new PointD();
						newPoint.X = Math.Round(transformedPoint.X);
						newPoint.Y = Math.Round(transformedPoint.Y);

						// Add the point if it is not the same as the previous point
						if (pixelPoints.Count > 0)
						{
							// Only adjacent duplicates are removed. A ring that leaves a pixel and
							// later returns to it keeps both visits.
							if (pixelPoints[pixelPoints.Count - 1] != newPoint)
								pixelPoints.Add(newPoint);
						}
						else
							pixelPoints.Add(newPoint);
					}

					// We need to add more points if the size is smaller than 4
					var lastPoint = pixelPoints[pixelPoints.Count - 1];
					while (pixelPoints.Count < 4)
						pixelPoints.Add(lastPoint);

					// Transform the points back to crs space
					var simplifiedPoints = new List<PointD>();
					foreach (var point in pixelPoints)
					{
						simplifiedPoints.Add(gdiToCrsMatrix.TransformPointD(point));
					}
					simplifiedArray = simplifiedPoints.ToArray();
				}
				else
					simplifiedArray = array;

				simplified[simplifiedIndex++] = simplifiedArray;
			}

			return simplified;
		}

		protected override int ByteSizeCore
		{
			get { return SizeOfPtr; }
		}

		protected override int SizeWithChildrenCore
		{
			get
			{
				int size = ByteSizeCore;
				for (int i = 0; i < points.Length; i++)
				{
					// Charges 16 bytes per point, one double each for X and Y.
					size += (points[i].Length * 8 * 2);
				}
				return size;
			}
		}
	}
}
