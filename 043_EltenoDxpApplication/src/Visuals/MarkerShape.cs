/*
 * Builds the fixed geometry of a marker from a MarkerType and answers hit tests and size queries
 * against it. The constructor picks a vertex list in a unit box centred on the origin and
 * classifies the type as a solid polygon, an outline polygon or a set of line segments. For
 * outline polygons and line types it also builds the two-point segments. HitTest maps a panel
 * point into that unit space, then tests polygon containment or segment proximity; circles are
 * tested by distance alone. Serialization stores only the marker type, and the constructor
 * rebuilds everything else from it.
 */
using System;
using HitTestUtilities = Elteno.Dxp.Internal.Utilities.HitTestUtilities;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a type of marker.
	/// </summary>
	/// <remarks><para>The points of the shapes are in the range [-0.5, 0.5].</para></remarks>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	[Immutable]
	public sealed class MarkerShape : ISerializable
	{
		/// <summary>
		/// The only persisted state; every other field is derived from it in the constructor, which
		/// is why Equals, GetHashCode and Clone look at nothing else.
		/// </summary>
		private readonly MarkerType markerType;

		/// <summary>
		/// Chooses the hit-test path (area or segments) and whether the constructor builds the
		/// lines array.
		/// </summary>
		[NonSerialized] private readonly GeometryType geometryType;
		/// <summary>
		/// Vertices in shape space. No switch case assigns this for Circle and CircleOutline, so it
		/// stays null for them. For line types, consecutive pairs are separate segments rather than
		/// a closed outline.
		/// </summary>
		[NonSerialized] private readonly PointF[] points;
		/// <summary>
		/// Two-point segments used by ContainsLineAt. Built only for outline polygons that have
		/// points and for line types; null for solid shapes and circles.
		/// </summary>
		[NonSerialized] private readonly PointF[][] lines;

		private enum GeometryType
		{
			SolidPolygon,
			OutlinePolygon,
			Lines,
		}

		/// <summary>
		/// Each property or method builds a new array on every call, so each MarkerShape owns its
		/// vertices. Vertices are listed in order around the boundary, which
		/// SplitPointsIntoOutlines relies on to produce the edges.
		/// </summary>
		private static class PolygonShapes
		{
			public static PointF[] Square
			{
				get
				{
					return new[]
					       	{
					       		new PointF(0.5f, 0.5f),
					       		new PointF(-0.5f, 0.5f),
					       		new PointF(-0.5f, -0.5f),
					       		new PointF(0.5f, -0.5f),
					       	};
				}
			}

			public static PointF[] TriangleUp
			{
				get
				{
					// The triangles span 0.8 in height and 1.0 in width, so the tip and base sit
					// at ±0.4 rather than at the box edge.
					return new[]
					       	{
					       		new PointF(0f, 0.4f),
					       		new PointF(0.5f, -0.4f),
					       		new PointF(-0.5f, -0.4f),
					       	};
				}
			}

			public static PointF[] TriangleDown
			{
				get
				{
					return new[]
					       	{
					       		new PointF(0f, -0.4f),
					       		new PointF(0.5f, 0.4f),
					       		new PointF(-0.5f, 0.4f),
					       	};
				}
			}

			public static PointF[] TriangleLeft
			{
				get
				{
					return new[]
					       	{
					       		new PointF(-0.4f, 0f),
					       		new PointF(0.4f, 0.5f),
					       		new PointF(0.4f, -0.5f),
					       	};
				}
			}

			public static PointF[] TriangleRight
			{
				get
				{
					return new[]
					       	{
					       		new PointF(0.4f, 0f),
					       		new PointF(-0.4f, 0.5f),
					       		new PointF(-0.4f, -0.5f),
					       	};
				}
			}

			public static PointF[] Diamond
			{
				get
				{
					return new[]
					       	{
					       		new PointF(0f, 0.5f),
					       		new PointF(0.5f, 0f),
					       		new PointF(0f, -0.5f),
					       		new PointF(-0.5f, -0f),
					       	};
				}
			}

			/// <summary>
			/// Returns 2·nCorners vertices that alternate outer and inner radius, starting at the
			/// top. For nCorners = 4 the increment is π/2, so the outer points are at 90°, 180°,
			/// 270° and 0°, and the inner points are at 135°, 225°, 315° and 45°. With nCorners = 0
			/// the loop does not run and the array is empty.
			/// </summary>
			public static PointF[] Star(int nCorners, float outerRadius, float innerRadius)
			{
				var points = new PointF[nCorners*2];
				double rotation = 0.0d;
				double increment = 2.0*Math.PI/nCorners;

				for (int n = 0; n < nCorners; n++)
				{
					// Adding π/2 puts the first outer vertex at (0, outerRadius), straight up.
					float xo = (float) (outerRadius*Math.Cos(Math.PI/2 + rotation));
					float yo = (float) (outerRadius*Math.Sin(Math.PI/2 + rotation));
					points[2*n] = new PointF(xo, yo);

					// Half an increment later, so each inner vertex lies midway in angle between
					// two outer tips.
					float xi = (float) (innerRadius*Math.Cos(Math.PI/2 + rotation + increment/2.0d));
					float yi = (float) (innerRadius*Math.Sin(Math.PI/2 + rotation + increment/2.0d));
					points[2*n + 1] = new PointF(xi, yi);

					rotation += increment;
				}

				return points;
			}

			/// <summary>
			/// 0.4π is 72°, one fifth of a turn, so the five vertices are evenly spaced starting
			/// from (0, radius) at the top.
			/// </summary>
			public static PointF[] Pentagon(float radius)
			{
				const int nCorners = 5;
				var points = new PointF[nCorners];
				double rotation = 0.0d;
				double increment = 0.4d*Math.PI;

				for (int n = 0; n < nCorners; n++)
				{
					float xo = (float) (radius*Math.Cos(Math.PI/2 + rotation));
					float yo = (float) (radius*Math.Sin(Math.PI/2 + rotation));
					points[n] = new PointF(xo, yo);

					rotation += increment;
				}

				return points;
			}

			/// <summary>
			/// Twelve vertices trace the plus outline clockwise. Each arm is 2·d = 0.3 thick and
			/// reaches h = 0.5 from the centre.
			/// </summary>
			public static PointF[] Plus
			{
				get
				{
					float d = 0.15f;
					float h = 0.5f;

					return new[]
					       	{
					       		new PointF(-d, h),
					       		new PointF(d, h),
					       		new PointF(d, d),
					       		new PointF(h, d),
					       		new PointF(h, -d),
					       		new PointF(d, -d),
					       		new PointF(d, -h),
					       		new PointF(-d, -h),
					       		new PointF(-d, -d),
					       		new PointF(-h, -d),
					       		new PointF(-h, d),
					       		new PointF(-d, d),
					       	};
				}
			}

			public static PointF[] Cross
			{
				get
				{
					const float d = 0.15f;
					const float h = 0.5f;
					// The diagonal arms keep the plus arm thickness, measured perpendicular to the
					// arm. With d = 0.15, √2·d ≈ 0.212, so s ≈ 0.288 is where an arm edge meets
					// the box side. t = √2·d ≈ 0.212 is where two neighbouring arm edges meet on
					// an axis, forming the inner notches.
					var s = h - (float) Math.Sqrt(2)*d;
					var t = h - s;

					return new[]
					       	{
					       		new PointF(-s, h),
					       		new PointF(0, t),
					       		new PointF(s, h),
					       		new PointF(h, s),
					       		new PointF(t, 0),
					       		new PointF(h, -s),
					       		new PointF(s, -h),
					       		new PointF(0, -t),
					       		new PointF(-s, -h),
					       		new PointF(-h, -s),
					       		new PointF(-t, 0),
					       		new PointF(-h, s),
					       	};
				}
			}

			public static PointF[] Horizontal
			{
				get
				{
					const float d = 0.15f;
					const float h = 0.5f;

					return new[]
					       	{
					       		new PointF(h, d),
					       		new PointF(-h, d),
					       		new PointF(-h, -d),
					       		new PointF(h, -d),
					       	};
				}
			}

			public static PointF[] Vertical
			{
				get
				{
					const float d = 0.15f;
					const float h = 0.5f;

					return new[]
					       	{
					       		new PointF(d, h),
					       		new PointF(-d, h),
					       		new PointF(-d, -h),
					       		new PointF(d, -h),
					       	};
				}
			}

			/// <summary>
			/// Shape-space Y points up (HitTest negates panel Y), so the tip at (0, -0.5) points
			/// down. The head is 0.8 wide along y = 0, and the shaft is 0.4 wide and runs up to y =
			/// 0.5.
			/// </summary>
			public static PointF[] DownPointingArrow
			{
				get
				{
					const float head = 0.5f;
					const float halfsize = 0.2f;
					const float halfwidth = 0.4f;
					const float bottom = 0.0f;

					return new[]
					       	{
					       		new PointF(0, -head),
					       		new PointF(halfwidth, bottom),
					       		new PointF(halfsize, bottom),
					       		new PointF(halfsize, head),
					       		new PointF(-halfsize, head),
					       		new PointF(-halfsize, bottom),
					       		new PointF(-halfwidth, bottom),
					       	};
				}
			}

			public static PointF[] RightPointingArrow
			{
				// Counterclockwise rotation by π/2 moves the tip (0, -0.5) to (0.5, 0), turning
				// the down arrow into a right arrow. π gives up and 3π/2 gives left.
				get { return MarkerShape.Rotate(DownPointingArrow, Math.PI/2); }
			}

			public static PointF[] UpPointingArrow
			{
				get { return MarkerShape.Rotate(DownPointingArrow, Math.PI/2*2); }
			}

			public static PointF[] LeftPointingArrow
			{
				get { return MarkerShape.Rotate(DownPointingArrow, Math.PI/2*3); }
			}
		}

		/// <summary>
		/// Unlike PolygonShapes, each consecutive pair of points here is an independent segment, so
		/// every array must have an even length for SplitPointsIntoLines.
		/// </summary>
		private static class LineShapes
		{
			public static PointF[] HorizontalLine
			{
				get
				{
					return new[]
					       	{
					       		new PointF(-0.5f, 0f),
					       		new PointF(0.5f, 0f),
					       	};
				}
			}

			public static PointF[] VerticalLine
			{
				get
				{
					return new[]
					       	{
					       		new PointF(0f, -0.5f),
					       		new PointF(0f, 0.5f),
					       	};
				}
			}

			public static PointF[] PlusLine
			{
				get
				{
					return new[]
					       	{
					       		new PointF(0f, -0.5f),
					       		new PointF(0f, 0.5f),
					       		new PointF(-0.5f, 0f),
					       		new PointF(0.5f, 0f),
					       	};
				}
			}

			public static PointF[] CrossLine
			{
				get
				{
					return new[]
					       	{
					       		new PointF(-0.5f, -0.5f),
					       		new PointF(0.5f, 0.5f),
					       		new PointF(-0.5f, 0.5f),
					       		new PointF(0.5f, -0.5f),
					       	};
				}
			}

			public static PointF[] StarLine
			{
				get
				{
					var outer = 0.5f;
					// x = 0.25 and y ≈ 0.433 are the cosine and sine of 60° times 0.5. The points
					// (y, x) and (-y, -x) form a diameter at 30°, and (-y, x) and (y, -x) form one
					// at 150°. Together with the vertical pair this gives three diameters and six
					// arms.
					var x = outer*(float) Math.Cos(Math.PI/3);
					var y = outer*(float) Math.Sin(Math.PI/3);

					return new[]
					       	{
					       		new PointF(0f, -outer),
					       		new PointF(0f, outer),
					       		new PointF(y, x),
					       		new PointF(-y, -x),
					       		new PointF(-y, x),
					       		new PointF(y, -x),
					       	};
				}
			}

			public static PointF[] DownPointingArrowLine
			{
				get
				{
					const float head = 0.5f;
					const float halfwidth = 0.4f;
					const float bottom = 0.0f;

					// Three segments: the shaft from tip to top, then two head strokes from the
					// tip to (-0.4, 0) and (0.4, 0).
					return new[]
					       	{
					       		new PointF(0, -head),
					       		new PointF(0f, head),
					       		new PointF(0f, -head),
					       		new PointF(-halfwidth, bottom),
					       		new PointF(0f, -head),
					       		new PointF(halfwidth, bottom),
					       	};
				}
			}

			public static PointF[] RightPointingArrowLine
			{
				get { return MarkerShape.Rotate(DownPointingArrowLine, Math.PI/2); }
			}

			public static PointF[] UpPointingArrowLine
			{
				get { return MarkerShape.Rotate(DownPointingArrowLine, Math.PI/2*2); }
			}

			public static PointF[] LeftPointingArrowLine
			{
				get { return MarkerShape.Rotate(DownPointingArrowLine, Math.PI/2*3); }
			}
		}

		/// <summary>
		/// Rejects Custom and any value outside the built-in range. It then fills points, derives
		/// the geometry type and, for non-solid kinds, precomputes the segments; all fields are
		/// readonly and set only here.
		/// </summary>
		[ApiVersion("2.0")]
		public MarkerShape(MarkerType type)
		{
			if (type == MarkerType.Custom) throw new ArgumentOutOfRangeException("type",
			                                                                     "Cannot create a marker shape of type " +
			                                                                     Enum.GetName(typeof (MarkerType),
			                                                                                  MarkerType.Custom) + ".");
			// DownPointingArrowLine is the largest built-in shape.
			if (type > MarkerType.DownPointingArrowLine || type < 0) throw new ArgumentOutOfRangeException("type");
			markerType = type;

			switch (markerType)
			{
				case MarkerType.Square:
				case MarkerType.SquareOutline:
					points = PolygonShapes.Square;
					break;

				case MarkerType.Diamond:
				case MarkerType.DiamondOutline:
					points = PolygonShapes.Diamond;
					break;

				case MarkerType.TriangleUp:
				case MarkerType.TriangleUpOutline:
					points = PolygonShapes.TriangleUp;
					break;

				case MarkerType.TriangleDown:
				case MarkerType.TriangleDownOutline:
					points = PolygonShapes.TriangleDown;
					break;

				case MarkerType.TriangleLeft:
				case MarkerType.TriangleLeftOutline:
					points = PolygonShapes.TriangleLeft;
					break;

				case MarkerType.TriangleRight:
				case MarkerType.TriangleRightOutline:
					points = PolygonShapes.TriangleRight;
					break;

				case MarkerType.StarFour:
				case MarkerType.StarFourOutline:
					points = PolygonShapes.Star(4, 0.5f, 0.5f/3);
					break;

				case MarkerType.StarFive:
				case MarkerType.StarFiveOutline:
					points = PolygonShapes.Star(5, 0.5f, 0.5f/2);
					break;

				case MarkerType.Pentagon:
				case MarkerType.PentagonOutline:
					points = PolygonShapes.Pentagon(0.5f);
					break;

				case MarkerType.Plus:
				case MarkerType.PlusOutline:
					points = PolygonShapes.Plus;
					break;

				case MarkerType.Cross:
				case MarkerType.CrossOutline:
					points = PolygonShapes.Cross;
					break;

				case MarkerType.VerticalRectangle:
				case MarkerType.VerticalRectangleOutline:
					points = PolygonShapes.Vertical;
					break;

				case MarkerType.HorizontalRectangle:
				case MarkerType.HorizontalRectangleOutline:
					points = PolygonShapes.Horizontal;
					break;

				case MarkerType.RightPointingArrow:
				case MarkerType.RightPointingArrowOutline:
					points = PolygonShapes.RightPointingArrow;
					break;

				case MarkerType.LeftPointingArrow:
				case MarkerType.LeftPointingArrowOutline:
					points = PolygonShapes.LeftPointingArrow;
					break;

				case MarkerType.UpPointingArrow:
				case MarkerType.UpPointingArrowOutline:
					points = PolygonShapes.UpPointingArrow;
					break;

				case MarkerType.DownPointingArrow:
				case MarkerType.DownPointingArrowOutline:
					points = PolygonShapes.DownPointingArrow;
					break;

				case MarkerType.HorizontalLine:
					points = LineShapes.HorizontalLine;
					break;

				case MarkerType.VerticalLine:
					points = LineShapes.VerticalLine;
					break;

				case MarkerType.PlusLine:
					points = LineShapes.PlusLine;
					break;

				case MarkerType.CrossLine:
					points = LineShapes.CrossLine;
					break;

				case MarkerType.StarSixLine:
					points = LineShapes.StarLine;
					break;

				case MarkerType.RightPointingArrowLine:
					points = LineShapes.RightPointingArrowLine;
					break;

				case MarkerType.LeftPointingArrowLine:
					points = LineShapes.LeftPointingArrowLine;
					break;

				case MarkerType.UpPointingArrowLine:
					points = LineShapes.UpPointingArrowLine;
					break;

				case MarkerType.DownPointingArrowLine:
					points = LineShapes.DownPointingArrowLine;
					break;
				
				// Circles need no vertices; HitTest and GetRadius compute them from the span
				// alone.
				case MarkerType.Circle:
				case MarkerType.CircleOutline:
					break;

				// Reached by values inside the accepted range that the switch does not list.
				default:
					throw new EnumNotImplementedException<MarkerType>(markerType);
			}

			// Must follow the switch because the branches below need both the geometry type and
			// the chosen points.
			geometryType = GetGeometryType(markerType);

			// The null check skips CircleOutline, which is an outline type without vertices; its
			// lines stay null and its hit test is handled analytically.
			if (geometryType == GeometryType.OutlinePolygon && points != null)
			{
				lines = SplitPointsIntoOutlines(points);
			}

			// Line types always have points here, since every line case in the switch assigns
			// them; PlusLine's 4 points become 2 segments.
			if (geometryType == GeometryType.Lines)
			{
				lines = SplitPointsIntoLines(points);
			}
		}

		/// <summary>
		/// Lets callers classify a MarkerType without building a shape; like GetGeometryType, it
		/// throws for values not listed there, such as Custom.
		/// </summary>
		internal static bool IsSolid(MarkerType markerType)
		{
			return GetGeometryType(markerType) == GeometryType.SolidPolygon;
		}

		private static GeometryType GetGeometryType(MarkerType markerType)
		{
			switch (markerType)
			{
				case MarkerType.Square:
				case MarkerType.Circle:
				case MarkerType.Diamond:
				case MarkerType.TriangleUp:
				case MarkerType.TriangleDown:
				case MarkerType.TriangleLeft:
				case MarkerType.TriangleRight:
				case MarkerType.StarFour:
				case MarkerType.StarFive:
				case MarkerType.Pentagon:
				case MarkerType.HorizontalRectangle:
				case MarkerType.VerticalRectangle:
				case MarkerType.Plus:
				case MarkerType.Cross:
				case MarkerType.RightPointingArrow:
				case MarkerType.LeftPointingArrow:
				case MarkerType.UpPointingArrow:
				case MarkerType.DownPointingArrow:
					return GeometryType.SolidPolygon;
				
				case MarkerType.SquareOutline:
				case MarkerType.CircleOutline:
				case MarkerType.DiamondOutline:
				case MarkerType.TriangleUpOutline:
				case MarkerType.TriangleDownOutline:
				case MarkerType.TriangleLeftOutline:
				case MarkerType.TriangleRightOutline:
				case MarkerType.StarFourOutline:
				case MarkerType.StarFiveOutline:
				case MarkerType.PentagonOutline:
				case MarkerType.HorizontalRectangleOutline:
				case MarkerType.VerticalRectangleOutline:
				case MarkerType.PlusOutline:
				case MarkerType.CrossOutline:
				case MarkerType.RightPointingArrowOutline:
				case MarkerType.LeftPointingArrowOutline:
				case MarkerType.UpPointingArrowOutline:
				case MarkerType.DownPointingArrowOutline:
					return GeometryType.OutlinePolygon;
				
				case MarkerType.HorizontalLine:
				case MarkerType.VerticalLine:
				case MarkerType.PlusLine:
				case MarkerType.CrossLine:
				case MarkerType.StarSixLine:
				case MarkerType.RightPointingArrowLine:
				case MarkerType.LeftPointingArrowLine:
				case MarkerType.UpPointingArrowLine:
				case MarkerType.DownPointingArrowLine:
					return GeometryType.Lines;

				default:
					throw new EnumNotImplementedException<MarkerType>(markerType);
			}
		}

		public MarkerType MarkerType
		{
			[ApiVersion("2.0")]
			get { return markerType; }
		}

		/// <summary>
		/// True only for SolidPolygon, and HitTest uses it to pick an area test over a segment
		/// test; IsPolygon below is also true for outlines.
		/// </summary>
		internal bool IsFilled
		{
			get { return geometryType == GeometryType.SolidPolygon; }
		}

		internal bool IsPolygon
		{
			get { return geometryType == GeometryType.SolidPolygon || geometryType == GeometryType.OutlinePolygon; }
		}

		/// <summary>
		/// Returns the stored array itself, not a copy; null for Circle and CircleOutline.
		/// </summary>
		internal PointF[] Points
		{
			get { return points; }
		}

		/// <summary>
		/// Pairs points (0,1), (2,3) and so on into segments; requires an even number of points, so
		/// four points yield two segments.
		/// </summary>
		internal static PointF[][] SplitPointsIntoLines(PointF[] points)
		{
			var lines = new PointF[points.Length/2][];
			var idx = 0;

			for (int p = 0; p < points.Length; p += 2)
			{
				var line = new[] {points[p], points[p + 1]};
				lines[idx++] = line;
			}
			return lines;
		}

		/// <summary>
		/// Builds one edge per vertex, with the last edge wrapping back to the first point to close
		/// the shape. The square's 4 vertices give 4 edges, the last running from (0.5, -0.5) back
		/// to (0.5, 0.5).
		/// </summary>
		private static PointF[][] SplitPointsIntoOutlines(PointF[] points)
		{
			var lines = new PointF[points.Length][];
			var last = points.Length - 1;
			var idx = 0;

			for (int p = 0; p < points.Length; p++)
			{
				PointF[] line;
				if (p != last)
				{
					line = new[] {points[p], points[p + 1]};
				}
				else
				{
					line = new[] {points[p], points[0]};
				}

				lines[idx++] = line;
			}
			return lines;
		}

		/// <summary>
		/// Skips the square root; callers compare against thresholds that are squared too.
		/// </summary>
		private static float SquaredDistance(PointF pointA, PointF pointB)
		{
			float dx = pointA.X - pointB.X;
			float dy = pointA.Y - pointB.Y;
			return (dx*dx) + (dy*dy);
		}

		/// <summary>
		/// Subtracts the marker location, divides by the span so the marker occupies [-0.5, 0.5],
		/// and negates Y. For example, location (100, 100), span 20 and point (105, 95) map to
		/// (0.25, 0.25).
		/// </summary>
		private static PointF TransformToShapeSpace(PointF panelSpacePoint, PointF panelSpaceShapeLocation,
		                                            float panelSpaceShapeSpan, float rotation)
		{
			var shapeSpacePoint = new PointF(1f*(panelSpacePoint.X - panelSpaceShapeLocation.X)/panelSpaceShapeSpan,
			                                -1f*(panelSpacePoint.Y - panelSpaceShapeLocation.Y)/panelSpaceShapeSpan);
			// A zero rotation skips building and applying the matrix.
			if (rotation != 0)
			{
				var matrix = new SfMatrix();
				matrix.Rotate(rotation);
				var shapeSpacePoints = new[] {shapeSpacePoint};
				matrix.TransformPoints(shapeSpacePoints);
				return shapeSpacePoints[0];
			}
			return shapeSpacePoint;
		}

		/// <summary>
		/// Scales a panel-space length by the same factor as the point, so a snap distance of 3
		/// with a span of 20 becomes 0.15.
		/// </summary>
		private static float TransformToShapeSpace(float panelSpaceSpan, float panelSpaceShapeSpan)
		{
			return 1f*panelSpaceSpan/panelSpaceShapeSpan;
		}

		/// <summary>
		/// Checks if the specified point is located within the marker shape.
		/// </summary>
		/// <param name="point">The point to make the hit test on.</param>
		/// <param name="markerShape">The marker shape to check.</param>
		/// <param name="location">The location of the specified marker shape.</param>
		/// <param name="markerSpan">The size of the marker (currently the lengths of its sides).</param>
		/// <param name="snapDistance">The maximum distance from the shape's lines the point is allowed to be.</param>
		/// <param name="rotation">How much the shape is rotated.</param>
		/// <returns>0 if the point hits the shape, otherwise the squared distance from the point to the location.</returns>
		internal static float HitTest(PointF point, MarkerShape markerShape, PointF location, float markerSpan,
		                              float snapDistance, float rotation = 0)
		{
			// Hit when the distance from the centre is below span/2, compared as squares; a span
			// of 10 gives a threshold of 25.
			if (markerShape.MarkerType == MarkerType.Circle)
			{
				if (SquaredDistance(point, location) < (markerSpan*markerSpan)/4)
				{
					return 0;
				}
			}
			else if (markerShape.MarkerType == MarkerType.CircleOutline)
			{
				var squaredDistance = SquaredDistance(point, location);

				// Accepts a ring from span/2 − snap to span/2 + snap. With span 10 and snap 2 the
				// bounds are 9 and 49, that is radius 3 to 7; points exactly on either bound miss
				// because the comparisons are strict.
				var lowSqrDst = ((markerSpan - 2*snapDistance)*(markerSpan - 2*snapDistance))/4;
				var highSqrDst = ((markerSpan + 2*snapDistance)*(markerSpan + 2*snapDistance))/4;
				
				if (squaredDistance > lowSqrDst && squaredDistance < highSqrDst)
				{
					return 0;
				}
			}
			else
			{
				// Moves the point into the same space as the stored vertices so they can be
				// compared directly.
				PointF shapePoint = TransformToShapeSpace(point, location, markerSpan, rotation);

				if (markerShape.IsFilled) // Hit area?
				{
					if (markerShape.ContainsAreaAt(shapePoint))
					{
						return 0;
					}
				}
				else // Hit line?
				{
					// The tolerance must be scaled with the point, or the snap would grow or
					// shrink with marker size.
					var shapeSnapDistance = TransformToShapeSpace(snapDistance, markerSpan);
					if (markerShape.ContainsLineAt(shapePoint, shapeSnapDistance))
					{
						return 0;
					}
				}
			}

			// Reached on every miss. It is the squared distance to the marker's location, not to
			// its outline, so callers can rank near misses; a hit is always 0.
			return SquaredDistance(point, location);
		}

		/// <summary>
		/// For vertex-based shapes, returns the farthest vertex distance from the origin times the
		/// span. A square's corners have x² + y² = 0.5, so a span of 20 gives about 14.14.
		/// </summary>
		internal float GetRadius(float markerSpan)
		{
			if (MarkerType == MarkerType.Circle || MarkerType == MarkerType.CircleOutline)
			{
				return markerSpan/2;
			}

			return (float)Math.Sqrt(points.Max(p => p.X * p.X + p.Y * p.Y))*markerSpan;
		}

		/// <summary>
		/// Tests against the stored vertex list, so it needs non-null points and is not meant for
		/// circles.
		/// </summary>
		internal bool ContainsAreaAt(PointF point)
		{
			return PolygonCalculations.Contains(point, points);
		}

		/// <summary>
		/// Returns on the first segment within the snap distance; needs lines to be built, which
		/// holds only for outline polygons with points and for line types.
		/// </summary>
		internal bool ContainsLineAt(PointF point, float snapDistance)
		{
			foreach (var line in lines)
			{
				if (HitTestUtilities.HitsLine(point, snapDistance, line[0], line[1]))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A new instance from the type alone is a full copy, since all other state derives from
		/// it.
		/// </summary>
		[ApiVersion("2.0")]
		public MarkerShape Clone()
		{
			return new MarkerShape(MarkerType);
		}

		/// <summary>
		/// Requires the exact runtime type, then compares only the marker types, so any two shapes
		/// of the same type are equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			MarkerShape other = obj as MarkerShape;
			return markerType.Equals(other.markerType);
		}

		/// <summary>
		/// Hashes the same single field Equals compares, keeping the two consistent.
		/// </summary>
		public override int GetHashCode()
		{
			return markerType.GetHashCode();
		}

		/// <summary>
		/// Rotates counterclockwise about the origin into a new array, leaving the input unchanged;
		/// with angle π, (0, -0.5) becomes (0, 0.5) up to float rounding.
		/// </summary>
		private static PointF[] Rotate(PointF[] points, double angle)
		{
			var destination = new PointF[points.Length];

			for (int i = 0; i < points.Length; i++)
			{
				PointF point = points[i];
				float x = (float) Math.Cos(angle)*point.X - (float) Math.Sin(angle)*point.Y;
				float y = (float) Math.Sin(angle)*point.X + (float) Math.Cos(angle)*point.Y;
				destination[i] = new PointF(x, y);
			}

			return destination;
		}

		/// <summary>
		/// Reads only the marker type and chains to the public constructor, so validation runs
		/// again and the non-serialized fields are rebuilt.
		/// </summary>
		private MarkerShape(SerializationInfo info, StreamingContext context)
			: this((MarkerType) info.GetValue("MarkerType", typeof (MarkerType)))
		{
		}

		[ApiVersion("2.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key must match the one the deserialization constructor reads, or the shape
			// cannot be restored.
			info.AddValue("MarkerType", markerType);
		}
	}
}
