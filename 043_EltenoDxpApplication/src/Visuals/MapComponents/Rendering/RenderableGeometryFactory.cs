/*
 * Turns parsed well-known-binary geometries into renderable objects for map drawing. The
 * four-argument Create reads the geometry's type tag, casts to the matching class and hands
 * points, line strings, polygons and their multi-forms, in plain, Z, M and ZM variants, to
 * helpers; every other tag yields a RenderableNullGeometry. The helpers keep only X and Y, packing
 * points into interleaved float arrays and lines or polygon rings into PointF arrays. Polygon and
 * multi-line helpers forward the map bounding box, level and simplify flag, while single lines and
 * points do not. The two-argument Create builds at level 0 with no simplification, then applies a
 * transform. CreateSpecialFromWKBPolygon rescales one ring into a size-by-size square.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	/// <summary>
	/// Stateless factory: every member is static and each call allocates new arrays and a new
	/// renderable, so results share no state between calls.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RenderableGeometryFactory
	{
		/// <summary>
		/// Entry point for callers that hold a transform; it wraps the dispatching overload and
		/// then moves the result by the given matrix.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static RenderableGeometry Create(WKBGeometry geometry, Matrix2D transform)
		{
			// A null geometry returns the empty renderable at once, so no transform is applied in
			// that case.
			if (geometry == null)
				return new RenderableNullGeometry();

			// The geometry's own extent stands in for the map bounding box, with level 0 and
			// simplification off, so whatever the renderable does with those values is based on
			// this shape alone.
			RenderableGeometry rg = Create(geometry, geometry.BoundingBox, 0, false);
			// The renderable is first built in source coordinates and only then transformed, so
			// the helpers never see the matrix.
			rg.Transform(transform);

			return rg;
		}

		/// <summary>
		/// Dispatcher used by the overload above and by other callers that supply a map extent,
		/// level and simplify flag; those three values reach only the polygon, multi-polygon and
		/// multi-line helpers.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static RenderableGeometry Create(WKBGeometry geometry, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			if (geometry == null)
				return new RenderableNullGeometry();

			// Each cast assumes the Type tag agrees with the runtime class; if they disagree the
			// explicit cast throws InvalidCastException instead of falling through to the null
			// result.
			switch (geometry.Type)
			{
				// Untyped geometries, collections, curves, surfaces, TINs and triangles, in every
				// dimension variant, are all mapped to the same empty renderable a null input
				// gets.
				case WKBType.Geometry:
					return new RenderableNullGeometry();
				case WKBType.Point:
					return CreateFromWKBPoint((WKBPoint)geometry);
				case WKBType.LineString:
					return CreateFromWKBLineString((WKBLineString)geometry);
				case WKBType.Polygon:
					// The plain and Z polygon helpers take the geometry as their last parameter,
					// whereas the M and ZM helpers take it first; keep this in mind when editing
					// calls.
					return CreateFromWKBPolygon(mapBoundingBox, level, simplify, (WKBPolygon)geometry);
				case WKBType.MultiPoint:
					return CreateFromWKBMultiPoint((WKBMultiPoint)geometry);
				case WKBType.MultiLineString:
					return CreateFromWKBMultiLineString((WKBMultiLineString)geometry, mapBoundingBox, level, simplify);
				case WKBType.MultiPolygon:
					return CreateFromWKBMultiPolygon((WKBMultiPolygon)geometry, mapBoundingBox, level, simplify);
				case WKBType.GeometryCollection:
					return new RenderableNullGeometry();
				case WKBType.CircularString:
					return new RenderableNullGeometry();
				case WKBType.CompoundCurve:
					return new RenderableNullGeometry();
				case WKBType.CurvePolygon:
					return new RenderableNullGeometry();
				case WKBType.MultiCurve:
					return new RenderableNullGeometry();
				case WKBType.MultiSurface:
					return new RenderableNullGeometry();
				case WKBType.Curve:
					return new RenderableNullGeometry();
				case WKBType.Surface:
					return new RenderableNullGeometry();
				case WKBType.PolyhedralSurface:
					return new RenderableNullGeometry();
				case WKBType.Tin:
					return new RenderableNullGeometry();
				case WKBType.Triangle:
					return new RenderableNullGeometry();
				case WKBType.GeometryZ:
					return new RenderableNullGeometry();
				case WKBType.PointZ:
					// Z variants reuse the 2D renderables; the height value never leaves the
					// helper.
					return CreateFromWKBPointZ((WKBPointZ)geometry);
				case WKBType.LineStringZ:
					return CreateFromWKBLineStringZ((WKBLineStringZ)geometry);
				case WKBType.PolygonZ:
					return CreateFromWKBPolygonZ(mapBoundingBox, level, simplify, (WKBPolygonZ)geometry);
				case WKBType.MultiPointZ:
					return CreateFromWKBMultiPointZ((WKBMultiPointZ)geometry);
				case WKBType.MultiLineStringZ:
					return CreateFromWKBMultiLineStringZ((WKBMultiLineStringZ)geometry, mapBoundingBox, level, simplify);
				case WKBType.MultiPolygonZ:
					return CreateFromWKBMultiPolygonZ((WKBMultiPolygonZ)geometry, mapBoundingBox, level, simplify);
				case WKBType.GeometryCollectionZ:
					return new RenderableNullGeometry();
				case WKBType.CircularStringZ:
					return new RenderableNullGeometry();
				case WKBType.CompoundCurveZ:
					return new RenderableNullGeometry();
				case WKBType.CurvePolygonZ:
					return new RenderableNullGeometry();
				case WKBType.MultiCurveZ:
					return new RenderableNullGeometry();
				case WKBType.MultiSurfaceZ:
					return new RenderableNullGeometry();
				case WKBType.CurveZ:
					return new RenderableNullGeometry();
				case WKBType.SurfaceZ:
					return new RenderableNullGeometry();
				case WKBType.PolyhedralSurfaceZ:
					return new RenderableNullGeometry();
				case WKBType.TinZ:
					return new RenderableNullGeometry();
				case WKBType.TriangleZ:
					return new RenderableNullGeometry();
				case WKBType.GeometryM:
					return new RenderableNullGeometry();
				case WKBType.PointM:
					// M variants behave like Z ones: the measure value is dropped and only X and Y
					// are drawn.
					return CreateFromWKBPointM((WKBPointM)geometry);
				case WKBType.LineStringM:
					return CreateFromWKBLineStringM((WKBLineStringM)geometry);
				case WKBType.PolygonM:
					return CreateFromWKBPolygonM((WKBPolygonM)geometry, mapBoundingBox, level, simplify);
				case WKBType.MultiPointM:
					return CreateFromWKBMultiPointM((WKBMultiPointM)geometry);
				case WKBType.MultiLineStringM:
					return CreateFromWKBMultiLineStringM((WKBMultiLineStringM)geometry, mapBoundingBox, level, simplify);
				case WKBType.MultiPolygonM:
					return CreateFromWKBMultiPolygonM((WKBMultiPolygonM)geometry, mapBoundingBox, level, simplify);
				case WKBType.GeometryCollectionM:
					return new RenderableNullGeometry();
				case WKBType.CircularStringM:
					return new RenderableNullGeometry();
				case WKBType.CompoundCurveM:
					return new RenderableNullGeometry();
				case WKBType.CurvePolygonM:
					return new RenderableNullGeometry();
				case WKBType.MultiCurveM:
					return new RenderableNullGeometry();
				case WKBType.MultiSurfaceM:
					return new RenderableNullGeometry();
				case WKBType.CurveM:
					return new RenderableNullGeometry();
				case WKBType.SurfaceM:
					return new RenderableNullGeometry();
				case WKBType.PolyhedralSurfaceM:
					return new RenderableNullGeometry();
				case WKBType.TinM:
					return new RenderableNullGeometry();
				case WKBType.TriangleM:
					return new RenderableNullGeometry();
				case WKBType.GeometryZM:
					return new RenderableNullGeometry();
				case WKBType.PointZM:
					return CreateFromWKBPointZM((WKBPointZM)geometry);
				case WKBType.LineStringZM:
					return CreateFromWKBLineStringZM((WKBLineStringZM)geometry);
				case WKBType.PolygonZM:
					return CreateFromWKBPolygonZM((WKBPolygonZM)geometry, mapBoundingBox, level, simplify);
				case WKBType.MultiPointZM:
					return CreateFromWKBMultiPointZM((WKBMultiPointZM)geometry);
				case WKBType.MultiLineStringZM:
					return CreateFromWKBMultiLineStringZM((WKBMultiLineStringZM)geometry, mapBoundingBox, level, simplify);
				case WKBType.MultiPolygonZM:
					return CreateFromWKBMultiPolygonZM((WKBMultiPolygonZM)geometry, mapBoundingBox, level, simplify);
				case WKBType.GeometryCollectionZM:
					return new RenderableNullGeometry();
				case WKBType.CircularStringZM:
					return new RenderableNullGeometry();
				case WKBType.CompoundCurveZM:
					return new RenderableNullGeometry();
				case WKBType.CurvePolygonZM:
					return new RenderableNullGeometry();
				case WKBType.MultiCurveZM:
					return new RenderableNullGeometry();
				case WKBType.MultiSurfaceZM:
					return new RenderableNullGeometry();
				case WKBType.CurveZM:
					return new RenderableNullGeometry();
				case WKBType.SurfaceZM:
					return new RenderableNullGeometry();
				case WKBType.PolyhedralSurfaceZM:
					return new RenderableNullGeometry();
				case WKBType.TinZM:
					return new RenderableNullGeometry();
				case WKBType.TriangleZM:
					return new RenderableNullGeometry();

				// Any tag value not listed above, including values outside the enum, also gives
				// the empty renderable.
				default:
					return new RenderableNullGeometry();
			}
		}

		/// <summary>
		/// All rings of all polygons are put into one flat list in order, so the grouping of rings
		/// per polygon is lost; for example, a polygon with one ring followed by one with two rings
		/// produces a list of three arrays.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiPolygonZM(WKBMultiPolygonZM multiPolygon, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> polys = new List<PointF[]>();
			foreach (WKBPolygonZM polygon in multiPolygon.Polygons)
			{
				foreach (LinearRingZM ring in polygon.Rings)
				{
					// Each array is sized to the ring's point count, so an empty ring gives a
					// zero-length array that is still added to the list.
					PointF[] pts = new PointF[ring.Points.Length];
					for (int i = 0; i < ring.Points.Length; i++)
						pts[i] = ring.Points[i].PointF;
					polys.Add(pts);
				}
			}
			return new RenderablePolygonGeometry(polys, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Each line string becomes its own PointF array in the list, in source order, so the lines
		/// stay separate in the renderable.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiLineStringZM(WKBMultiLineStringZM multiLineString, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> lines = new List<PointF[]>();
			foreach (WKBLineStringZM line in multiLineString.Lines)
			{
				PointF[] pts = new PointF[line.Points.Length];
				for (int i = 0; i < line.Points.Length; i++)
					pts[i] = line.Points[i].PointF;
				lines.Add(pts);
			}
			return new RenderablePolyLineGeometry(lines, mapBoundingBox, level, simplify);
		}

		private static RenderableGeometry CreateFromWKBMultiPointZM(WKBMultiPointZM multiPoint)
		{
			// Coordinates are interleaved as x0, y0, x1, y1 and so on; with three points the array
			// holds six floats, and point 2 sits at indices 4 and 5.
			float[] points = new float[multiPoint.Points.Length * 2];
			for (int i = 0; i < multiPoint.Points.Length; i++)
			{
				// The explicit casts narrow each coordinate to float, so large map coordinates can
				// lose precision in their low digits.
				points[i * 2] = (float)multiPoint.Points[i].Point.X;
				points[i * 2 + 1] = (float)multiPoint.Points[i].Point.Y;
			}
			return new RenderableMultiPointGeometry(points);
		}

		/// <summary>
		/// A single polygon gives one array per ring, with the rings kept in source order.
		/// </summary>
		private static RenderableGeometry CreateFromWKBPolygonZM(WKBPolygonZM polygon, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> polys = new List<PointF[]>();
			foreach (LinearRingZM ring in polygon.Rings)
			{
				PointF[] pts = new PointF[ring.Points.Length];
				for (int i = 0; i < ring.Points.Length; i++)
					pts[i] = ring.Points[i].PointF;
				polys.Add(pts);
			}
			return new RenderablePolygonGeometry(polys, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Single line strings use the constructor without extent, level or simplify, so they get
		/// none of the handling that multi-line strings get.
		/// </summary>
		private static RenderableGeometry CreateFromWKBLineStringZM(WKBLineStringZM lineString)
		{
			PointF[] points = new PointF[lineString.Points.Length];
			for (int i = 0; i < lineString.Points.Length; i++)
				points[i] = lineString.Points[i].PointF;
			return new RenderablePolyLineGeometry(points);
		}

		/// <summary>
		/// A lone point becomes a multi-point renderable holding one x/y pair, so points and
		/// multi-points share one renderable type.
		/// </summary>
		private static RenderableGeometry CreateFromWKBPointZM(WKBPointZM point)
		{
			return new RenderableMultiPointGeometry((float)point.Point.X, (float)point.Point.Y);
		}

		/// <summary>
		/// Same flattening as the ZM multi-polygon helper, here applied to M rings.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiPolygonM(WKBMultiPolygonM multiPolygon, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> polys = new List<PointF[]>();
			foreach (WKBPolygonM polygon in multiPolygon.Polygons)
			{
				foreach (LinearRingM ring in polygon.Rings)
				{
					PointF[] pts = new PointF[ring.Points.Length];
					for (int i = 0; i < ring.Points.Length; i++)
						pts[i] = ring.Points[i].PointF;
					polys.Add(pts);
				}
			}
			return new RenderablePolygonGeometry(polys, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Mirrors the ZM multi-line helper for M lines, keeping one PointF array per line.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiLineStringM(WKBMultiLineStringM multiLineString, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> lines = new List<PointF[]>();
			foreach (WKBLineStringM line in multiLineString.Lines)
			{
				PointF[] pts = new PointF[line.Points.Length];
				for (int i = 0; i < line.Points.Length; i++)
					pts[i] = line.Points[i].PointF;
				lines.Add(pts);
			}
			return new RenderablePolyLineGeometry(lines, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Uses the same interleaved x/y layout as the other multi-point helpers; an empty
		/// multi-point gives a zero-length array.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiPointM(WKBMultiPointM multiPoint)
		{
			float[] points = new float[multiPoint.Points.Length * 2];
			for (int i = 0; i < multiPoint.Points.Length; i++)
			{
				points[i * 2] = (float)multiPoint.Points[i].Point.X;
				points[i * 2 + 1] = (float)multiPoint.Points[i].Point.Y;
			}
			return new RenderableMultiPointGeometry(points);
		}

		/// <summary>
		/// One PointF array per ring, forwarded with the caller's extent, level and simplify flag.
		/// </summary>
		private static RenderableGeometry CreateFromWKBPolygonM(WKBPolygonM polygon, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> polys = new List<PointF[]>();
			foreach (LinearRingM ring in polygon.Rings)
			{
				PointF[] pts = new PointF[ring.Points.Length];
				for (int i = 0; i < ring.Points.Length; i++)
					pts[i] = ring.Points[i].PointF;
				polys.Add(pts);
			}
			return new RenderablePolygonGeometry(polys, mapBoundingBox, level, simplify);
		}

		private static RenderableGeometry CreateFromWKBLineStringM(WKBLineStringM lineString)
		{
			PointF[] points = new PointF[lineString.Points.Length];
			for (int i = 0; i < lineString.Points.Length; i++)
				points[i] = lineString.Points[i].PointF;
			return new RenderablePolyLineGeometry(points);
		}

		private static RenderableGeometry CreateFromWKBPointM(WKBPointM point)
		{
			return new RenderableMultiPointGeometry((float)point.Point.X, (float)point.Point.Y);
		}

		/// <summary>
		/// Z counterpart of the multi-polygon flattening; the height values are dropped when the
		/// PointF arrays are built.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiPolygonZ(WKBMultiPolygonZ multiPolygon, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> polys = new List<PointF[]>();
			foreach (WKBPolygonZ polygon in multiPolygon.Polygons)
			{
				foreach (LinearRingZ ring in polygon.Rings)
				{
					PointF[] pts = new PointF[ring.Points.Length];
					for (int i = 0; i < ring.Points.Length; i++)
						pts[i] = ring.Points[i].PointF;
					polys.Add(pts);
				}
			}
			return new RenderablePolygonGeometry(polys, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Z lines are flattened the same way as the other multi-line helpers.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiLineStringZ(WKBMultiLineStringZ multiLineString, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> lines = new List<PointF[]>();
			foreach (WKBLineStringZ line in multiLineString.Lines)
			{
				PointF[] pts = new PointF[line.Points.Length];
				for (int i = 0; i < line.Points.Length; i++)
					pts[i] = line.Points[i].PointF;
				lines.Add(pts);
			}
			return new RenderablePolyLineGeometry(lines, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Only X and Y of each Z point are written; the array length is twice the point count.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiPointZ(WKBMultiPointZ multiPoint)
		{
			float[] points = new float[multiPoint.Points.Length * 2];
			for (int i = 0; i < multiPoint.Points.Length; i++)
			{
				points[i * 2] = (float)multiPoint.Points[i].Point.X;
				points[i * 2 + 1] = (float)multiPoint.Points[i].Point.Y;
			}
			return new RenderableMultiPointGeometry(points);
		}

		/// <summary>
		/// Takes its geometry as the last parameter, matching the call order in the dispatcher.
		/// </summary>
		private static RenderableGeometry CreateFromWKBPolygonZ(BoundingBox mapBoundingBox, int level, bool simplify, WKBPolygonZ polygon)
		{
			List<PointF[]> polys = new List<PointF[]>();
			foreach (LinearRingZ ring in polygon.Rings)
			{
				PointF[] pts = new PointF[ring.Points.Length];
				for (int i = 0; i < ring.Points.Length; i++)
					pts[i] = ring.Points[i].PointF;
				polys.Add(pts);
			}
			return new RenderablePolygonGeometry(polys, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// The Z line string loses its heights in the PointF conversion, as in the other line
		/// helpers.
		/// </summary>
		private static RenderableGeometry CreateFromWKBLineStringZ(WKBLineStringZ lineString)
		{
			PointF[] points = new PointF[lineString.Points.Length];
			for (int i = 0; i < lineString.Points.Length; i++)
				points[i] = lineString.Points[i].PointF;
			return new RenderablePolyLineGeometry(points);
		}

		private static RenderableGeometry CreateFromWKBPointZ(WKBPointZ point)
		{
			return new RenderableMultiPointGeometry((float)point.Point.X, (float)point.Point.Y);
		}

		/// <summary>
		/// Plain 2D multi-polygon, handled like the other variants: all rings end up in one flat
		/// list.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiPolygon(WKBMultiPolygon multiPolygon, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> polys = new List<PointF[]>();
			foreach (WKBPolygon polygon in multiPolygon.Polygons)
			{
				foreach (LinearRing ring in polygon.Rings)
				{
					PointF[] pts = new PointF[ring.Points.Length];
					for (int i = 0; i < ring.Points.Length; i++)
						pts[i] = ring.Points[i].PointF;
					polys.Add(pts);
				}
			}
			return new RenderablePolygonGeometry(polys, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Plain 2D multi-line string, one PointF array per line.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiLineString(WKBMultiLineString multiLineString, BoundingBox mapBoundingBox, int level, bool simplify)
		{
			List<PointF[]> lines = new List<PointF[]>();
			foreach (WKBLineString line in multiLineString.Lines)
			{
				PointF[] pts = new PointF[line.Points.Length];
				for (int i = 0; i < line.Points.Length; i++)
					pts[i] = line.Points[i].PointF;
				lines.Add(pts);
			}
			return new RenderablePolyLineGeometry(lines, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Plain 2D multi-point packed into the interleaved float layout.
		/// </summary>
		private static RenderableGeometry CreateFromWKBMultiPoint(WKBMultiPoint multiPoint)
		{
			float[] points = new float[multiPoint.Points.Length * 2];
			for (int i = 0; i < multiPoint.Points.Length; i++)
			{
				points[i * 2] = (float)multiPoint.Points[i].Point.X;
				points[i * 2 + 1] = (float)multiPoint.Points[i].Point.Y;
			}
			return new RenderableMultiPointGeometry(points);
		}

		/// <summary>
		/// Plain 2D polygon, one PointF array per ring.
		/// </summary>
		private static RenderableGeometry CreateFromWKBPolygon(BoundingBox mapBoundingBox, int level, bool simplify, WKBPolygon polygon)
		{
			List<PointF[]> polys = new List<PointF[]>();
			foreach (LinearRing ring in polygon.Rings)
			{
				PointF[] pts = new PointF[ring.Points.Length];
				for (int i = 0; i < ring.Points.Length; i++)
					pts[i] = ring.Points[i].PointF;
				polys.Add(pts);
			}
			return new RenderablePolygonGeometry(polys, mapBoundingBox, level, simplify);
		}

		/// <summary>
		/// Maps the ring's extent onto a square from 0 to size on both axes: x' = size * (x - low)
		/// / width. For example, with an x range of 10 to 30 (width 20), x = 15 gives 0.25, and
		/// with size 64 the result is 16. The axes are scaled independently, so a 20-by-10 ring
		/// fills the whole square and its aspect ratio is not kept.
		/// </summary>
		internal static RenderableGeometry CreateSpecialFromWKBPolygon(LinearRing ring, float size)
		{
			List<PointF[]> polys = new List<PointF[]>();
			BoundingBox ringBound = ring.BoundingBox;
			PointF[] pts = new PointF[ring.Points.Length];
			for (int i = 0; i < ring.Points.Length; i++)
			{
				// A zero-width extent, as for a vertical or single-point ring, divides by zero in
				// floating point and gives infinity or NaN, not an exception.
				double xValue = (ring.Points[i].PointF.X - ringBound.X.Low) / ringBound.X.Width;
				double yValue = (ring.Points[i].PointF.Y - ringBound.Y.Low) / ringBound.Y.Width;
				// The y axis is not flipped: the ring's lowest y maps to 0 and its highest y maps
				// to size.
				pts[i] = new PointF((float)size * (float)xValue, (float)size * (float)yValue);
			}
			polys.Add(pts);
			// The result holds exactly one ring and uses the ring's original bounding box with
			// level 0 and simplification off; unlike the dispatched paths, no transform is applied
			// here.
			return new RenderablePolygonGeometry(polys, ringBound, 0, false);
		}

		/// <summary>
		/// Plain 2D line string, built with the constructor that takes no extent, level or simplify
		/// flag.
		/// </summary>
		private static RenderableGeometry CreateFromWKBLineString(WKBLineString lineString)
		{
			PointF[] points = new PointF[lineString.Points.Length];
			for (int i = 0; i < lineString.Points.Length; i++)
				points[i] = lineString.Points[i].PointF;
			return new RenderablePolyLineGeometry(points);
		}

		/// <summary>
		/// Plain 2D point, built as a one-entry multi-point like the Z, M and ZM variants.
		/// </summary>
		private static RenderableGeometry CreateFromWKBPoint(WKBPoint point)
		{
			return new RenderableMultiPointGeometry((float)point.Point.X, (float)point.Point.Y);
		}
	}
}
