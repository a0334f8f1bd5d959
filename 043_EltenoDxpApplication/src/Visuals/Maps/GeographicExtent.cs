using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Compatibility;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Maps {

	/// <summary>
	/// Defines a geographic extent, i.e. an area in the <see cref="Projection"/> of a <see cref="MapChart"/>.
	/// </summary>
	[Serializable]
	[Immutable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class GeographicExtent : ISerializable {

#region Serialization
		/// <summary>
		/// Deserialization constructor. Versions before 14.0 stored a legacy CRS and two points,
		/// High and Low. Newer versions store the projection and four named doubles. Values are
		/// read by name, so the order of reads does not matter, but the names must match those
		/// written in GetObjectData.
		/// </summary>
		private GeographicExtent(SerializationInfo info, StreamingContext context) {
			var persistedVersion = context.GetPersistedVersion(info, typeof(GeographicExtent));
			if (persistedVersion.IsLessThan(14, 0)) {
				Pre65MapChartCrs crs;
				crs = (Pre65MapChartCrs)info.GetValue("Crs", typeof(Pre65MapChartCrs));
				// The legacy CRS is converted to a Projection here so that every loaded instance
				// carries a Projection, whatever format it came from.
				projection = Pre65MapChartCrs.CreateProjection(crs);

				var high = (PointF)info.GetValue("High", typeof(PointF));
				var low = (PointF)info.GetValue("Low", typeof(PointF));

				// High holds the north-east corner and Low holds the south-west corner. Swapping
				// them would flip the extent.
				north = high.Y;
				south = low.Y;
				west = low.X;
				east = high.X;
			} else {
				projection = (Projection)info.GetValue("Projection", typeof(Projection));
				north = info.GetDouble("North");
				south = info.GetDouble("South");
				east = info.GetDouble("East");
				west = info.GetDouble("West");
			}
		}
#endregion

		internal static readonly GeographicExtent ExtendedWorldLoLa = Create(Projection.Wgs84, -396.00000000000006,  -85, 360, 85);
		internal static readonly GeographicExtent WorldLoLa = Create(Projection.Wgs84, -180,  -90, 180, 90);
		internal static readonly GeographicExtent MainlandUsMercator = Create(Projection.WebMercator, -13914936.3491591992, 2875744.62435223967, -7235766.90156277828, 6446275.84101715870);
		internal static readonly GeographicExtent WorldMercator = Create(Projection.WebMercator, -20037508.3427892439, -20037508.3427892439, 20037508.3427892439, 20037508.3427892439);

		private readonly Projection projection;
		private readonly double north;
		private readonly double south;
		private readonly double east;
		private readonly double west;

		private GeographicExtent(Projection projection, double west, double south, double east, double north) {
			this.projection = projection;
			this.north = north;
			this.south = south;
			this.east = east;
			this.west = west;
		}

		/// <summary>
		/// Gets the extent's projection.
		/// </summary>
		[ApiVersion("6.5.0")]
		public Projection Projection => projection;

		/// <summary>
		/// Gets the extent's north boundary (max latitude).
		/// </summary>
		[ApiVersion("6.5.0")]
		public double North => north;

		/// <summary>
		/// Gets the extent's south boundary (min latitude).
		/// </summary>
		[ApiVersion("6.5.0")]
		public double South => south;

		/// <summary>
		/// Gets the extent's west boundary (min longitude).
		/// </summary>
		[ApiVersion("6.5.0")]
		public double West => west;

		/// <summary>
		/// Gets the extent's east boundary (max longitude).
		/// </summary>
		[ApiVersion("6.5.0")]
		public double East => east;

		/// <summary>
		/// Gets the north east point in projection coordinates.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PointD NorthEast => new PointD(east, north);

		/// <summary>
		/// Gets the south west point in projection coordinates.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PointD SouthWest => new PointD(west, south);

		/// <summary>
		/// Gets the north west point in projection coordinates.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PointD NorthWest => new PointD(west, north);

		/// <summary>
		/// Gets the south east point in projection coordinates.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PointD SouthEast => new PointD(east, south);

		/// <summary>
		/// Gets the center point in projection coordinates.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal PointD Center => new PointD((west + east) / 2.0, south + ((north - south) / 2.0));

		/// <summary>
		/// Gets all the extent corner points in projection coordinates.
		/// </summary>
		internal IEnumerable<PointD> Corners {
			// Corners are yielded in the order SW, NW, SE, NE.
			get {
				yield return new PointD(west, south);
				yield return new PointD(west, north);
				yield return new PointD(east, south);
				yield return new PointD(east, north);
			}
		}

		/// <summary>
		/// Gets a value indicating if this extent object is valid.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal bool IsValid {
			get {
				bool result = !double.IsNaN(west);
				result &= !double.IsNaN(east);
				result &= !double.IsNaN(south);
				result &= !double.IsNaN(north);
				// Center is checked as well, because finite-or-infinite sides can still produce a
				// NaN center. For example, west −∞ and east +∞ give a center X of NaN.
				result &= !double.IsNaN(Center.X);
				result &= !double.IsNaN(Center.Y);

				return result;
			}
		}

		/// <summary>
		/// Gets a <see cref="Range"/> object that corresponds to the west and east boundaries of the extent.
		/// </summary>
		internal Range XRange {
			get {
				// A NaN boundary yields an invalid range instead of a Range built from NaN values.
				if (double.IsNaN(west) || double.IsNaN(east)) {
					return Range.CreateInvalidRange();
				}
				return new Range(west, east);
			}
		}

		/// <summary>
		/// Gets a <see cref="Range"/> object that corresponds to the north and south boundaries of the extent.
		/// </summary>
		internal Range YRange {
			get {
				if (double.IsNaN(south) || double.IsNaN(north)) {
					return Range.CreateInvalidRange();
				}
				return new Range(south, north);
			}
		}

		/// <summary>
		/// Initializes a new <see cref="GeographicExtent"/> instance.
		/// </summary>
		[ApiVersion("6.5.0")]
		public static GeographicExtent Create(Projection projection, double west, double south, double east, double north) {
			return new GeographicExtent(projection, west, south, east, north);
		}

		/// <summary>
		/// Initializes a new <see cref="GeographicExtent"/> instance from two ranges.
		/// </summary>
		[ApiVersion("6.5.0")]
		public static GeographicExtent Create(Projection projection, Range xRange, Range yRange) {
			// Each range's Low becomes the west or south boundary, and its High becomes the east
			// or north boundary.
			return new GeographicExtent(projection, xRange.Low, yRange.Low, xRange.High, yRange.High);
		}

		/// <summary>
		/// ISerializable implementation.
		/// </summary>
		[ApiVersion("6.5.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			// These keys are read back by name in the deserialization constructor for version 14.0
			// and later. Renaming one here without renaming it there breaks loading of saved
			// documents.
			info.AddValue("Projection", projection);
			info.AddValue("East", east);
			info.AddValue("South", south);
			info.AddValue("North", north);
			info.AddValue("West", west);
		}

		internal static GeographicExtent CreateInvalid(Projection projection) {
			return new GeographicExtent(projection, double.NaN, double.NaN, double.NaN, double.NaN);
		}

		/// <summary>
		/// The corners are mapped directly to boundaries, with no reordering.
		/// </summary>
		internal static GeographicExtent Create(Projection projection, PointD northEast, PointD southWest) {
			return new GeographicExtent(projection, southWest.X, southWest.Y, northEast.X, northEast.Y);
		}

		internal bool Contains(PointD point, Projection pointProjection) {
			// The point is projected, with clamping, only when the projections differ.
			if (!Projection.Equals(pointProjection)) {
				point = pointProjection.ProjectTo(Projection, point, true);
			}

			return XRange.Contains(point.X) && YRange.Contains(point.Y);
		}

		/// <summary>
		/// Creates a new extent by increasing the horizontal and vertical extent range size (span) by the specified amount.
		/// </summary>
		/// <param name="extendX">The horizontal amount (x-axis) to extend each extent range.</param>
		/// <param name="extendY">The vertical amount (y-axis) to extend each extent range.</param>
		internal GeographicExtent Extend(double extendX, double extendY) {
			Range xRange = XRange.Inflate(extendX);
			Range yRange = YRange.Inflate(extendY);

			// Each axis is widened by a fixed amount rather than by a factor. An invalid resulting
			// range makes that axis NaN.
			return WithXRange(xRange).WithYRange(yRange);
		}

		internal PointD GetPositionFraction(PointD position, Projection positionProjection) {
			// The position is always projected with clamping before the fractions are computed.
			PointD projectedPostion = positionProjection.ProjectTo(Projection, position, true);

			// Fractions run from 0 at the low bound to 1 at the high bound of each axis. Positions
			// outside the extent give values below 0 or above 1. A zero span divides by zero,
			// giving an infinite or NaN fraction.
			Range xRange = XRange.MakePositive();
			Range yRange = YRange.MakePositive();
			double xFraction = (projectedPostion.X - xRange.Low) / xRange.Span;
			double yFraction = (projectedPostion.Y - yRange.Low) / yRange.Span;

			return new PointD(xFraction, yFraction);
		}

		internal PointD GetPositionFromFraction(PointD fraction) {
			Range xRange = XRange.MakePositive();
			Range yRange = YRange.MakePositive();
			// This is the inverse of GetPositionFraction, using the same normalized ranges. The
			// returned point is in this extent's projection.
			double xPos = xRange.Low + (xRange.Span * fraction.X);
			double yPos = yRange.Low + (yRange.Span * fraction.Y);

			return new PointD(xPos, yPos);
		}

		/// <summary>
		/// Creates a new extent by increasing the horizontal and vertical extent range size (span) by a constant factor. A factor larger than one will lead to an expanded extent range, while a factor smaller than one will lead to a reduced value range. The average value will always remain the same.
		/// </summary>
		/// <param name="inflationFactor">The constant factor.</param>
		/// <returns>A new instance of this extent with its horizontal and vertical extent ranges spans inflated with a factor.</returns>
		internal GeographicExtent Inflate(double inflationFactor) {
			// This is the same zero-factor rule as in the two-factor overload, applied once for
			// both axes.
			Robustness.Validate(!FloatingPoint.AlmostEqual(inflationFactor, 0), "The inflation factor cannot be 0.");

			return Inflate(inflationFactor, inflationFactor);
		}

		/// <summary>
		/// Creates a new extent by increasing the horizontal and vertical extent range sizes (spans) by an individual constant factor. Factors larger than one will lead to expanded extent ranges, while factors smaller than one will lead to a reduced value ranges.
		/// The average value for each extent axis will always remain the same.
		/// </summary>
		/// <param name="inflationFactorX">The constant factor for the horizontal (x-axis) extent range.</param>
		/// <param name="inflationFactorY">The constant factor for the vertical (y-axis) extent range.</param>
		/// <returns>A new instance of this extent with its extent ranges spans individually inflated with a corresponding factor.</returns>
		internal GeographicExtent Inflate(double inflationFactorX, double inflationFactorY) {
			// A zero factor is rejected, since it would collapse the axis to a single value.
			Robustness.Validate(!FloatingPoint.AlmostEqual(inflationFactorX, 0), "The x inflation factor cannot be 0.");
			Robustness.Validate(!FloatingPoint.AlmostEqual(inflationFactorY, 0), "The y inflation factor cannot be 0.");
			// The amount passed to Range.Inflate is span × (factor − 1). For example, span 10 with
			// factor 2 inflates by 10, and factor 0.5 inflates by −5.
			Range xRange = XRange.Inflate(XRange.Span * (inflationFactorX - 1.0));
			Range yRange = YRange.Inflate(YRange.Span * (inflationFactorY - 1.0));

			return Create(Projection, xRange, yRange);
		}

		/// <summary>
		/// Returns a value indicating if this instance is almost equal to anohter. 
		/// </summary>
		/// <param name="extent">The other extent to compare to.</param>
		/// <returns>A value indicating if the two target extents are almost equal.</returns>
		internal bool IsAlmostEqualTo(GeographicExtent extent) {
			if (extent == null) {
				return false;
			}
			else if (!extent.Projection.CanProjectTo(Projection)) {
				return false;
			}

			// The other extent is projected into this extent's projection before the boundaries
			// are compared, so extents in different projections can still compare as equal.
			GeographicExtent otherGeographicExtent = extent.ProjectTo(Projection);

			return IsHorizontallyAlmostEqualTo(otherGeographicExtent) && IsVerticallyAlmostEqualTo(otherGeographicExtent);
		}

		/// <summary>
		/// Returns a value indicating if this instance horizontal geographic rang is almost equal to another. 
		/// </summary>
		/// <param name="extent">The other extent to compare to.</param>
		/// <returns>A value indicating if the horizontal extents are almost equal.</returns>
		internal bool IsHorizontallyAlmostEqualTo(GeographicExtent extent) {
			GeographicExtent otherGeographicExtent = extent.ProjectTo(Projection);

			return FloatingPoint.AlmostEqual(otherGeographicExtent.West, West) && FloatingPoint.AlmostEqual(otherGeographicExtent.East, East);
		}

		/// <summary>
		/// Returns a value indicating if this instance vertical geographic rang is almost equal to another. 
		/// </summary>
		/// <param name="extent">The other extent to compare to.</param>
		/// <returns>A value indicating if the vertical extents are almost equal.</returns>
		internal bool IsVerticallyAlmostEqualTo(GeographicExtent extent) {
			GeographicExtent otherGeographicExtent = extent.ProjectTo(Projection);

			return FloatingPoint.AlmostEqual(otherGeographicExtent.South, South) && FloatingPoint.AlmostEqual(otherGeographicExtent.North, North);
		}

		/// <summary>
		/// Limits all of the extent's boundaries (corners) to the specified limiting extent.
		/// </summary>
		/// <param name="limitingExtent">The extent to limit to.</param>
		internal GeographicExtent Limit(GeographicExtent limitingExtent) {
			// Limit never throws on invalid input. Any invalid operand, or a limiting extent that
			// becomes invalid after projection, returns this extent unchanged.
			if (!IsValid) {
				return this;
			}
			else if (limitingExtent == null || !limitingExtent.IsValid) {
				return this;
			}

			GeographicExtent convertedExtent = limitingExtent.ProjectTo(Projection);

			if (!convertedExtent.IsValid) {
				return this;
			}

			Range xRange = Range.Limit(XRange, convertedExtent.XRange);
			Range yRange = Range.Limit(YRange, convertedExtent.YRange);

			return Create(Projection, xRange, yRange);
		}

		/// <summary>
		/// Offsets the extent position a specified amount along the x- and y-axes
		/// </summary>
		/// <param name="offset">The offset amount in x- and y-axes.</param>
		/// <param name="offsetProjection">The projection of the offset.</param>
		/// <returns>A new instance of this extent with its corner points offset according to the specified.</returns>
		internal GeographicExtent Offset(PointD offset, Projection offsetProjection) {
			// The result is expressed in offsetProjection, not in this extent's projection,
			// because the offset is applied after projecting.
			GeographicExtent projectedExtent = ProjectTo(offsetProjection);
			Range xRange = projectedExtent.XRange.Offset(offset.X);
			Range yRange = projectedExtent.YRange.Offset(offset.Y);

			return Create(projectedExtent.Projection, xRange, yRange);
		}

		/// <summary>
		/// Projects this extent to another Projection.
		/// </summary>
		/// <param name="toProjection">The Projection object to project this extent to.</param>
		/// <param name="clampOutliers">A value indicating whether to clamp outlying points to the projection's extent range.</param>
		/// <returns>A new <see cref="GeographicExtent"/> in the toProjection, or this extent if the projections are identical.</returns>
		[DoNotUseOutsideAssembly]
		internal GeographicExtent ProjectTo(Projection toProjection, bool clampOutliers = false) {
			// The same instance is returned only when no clamping is requested. With clampOutliers
			// set, even a same-projection call projects the corners so they get clamped.
			if (Projection == toProjection && !clampOutliers) {
				return this;
			}

			// Only the north-east and south-west corners are projected, and the result is rebuilt
			// from those two points. The other two corners are never projected.
			PointD newNorthEast = projection.ProjectTo(toProjection, NorthEast, clampOutliers);
			PointD newSouthWest = projection.ProjectTo(toProjection, SouthWest, clampOutliers);

			return Create(toProjection, newNorthEast, newSouthWest);
		}

		internal RectangleF ToRectangle() {
			// The bounds are narrowed to float, which loses precision for large coordinates such
			// as Web Mercator metres. The rectangle's Top holds south and its Bottom holds north.
			return RectangleF.FromLTRB((float)west, (float)south, (float)east, (float)north);
		}

		internal GeographicExtent Transform(MapChartTransform transform) {
			return Create(Projection, transform.TransformPointD(NorthEast), transform.TransformPointD(SouthWest));
		}

		internal GeographicExtent Union(RectangleF rectangle) {
			Robustness.ValidateArgumentNotNull("rectangle", rectangle);

			// A NaN side of this extent is replaced by the rectangle's edge, so an invalid extent
			// unioned with a rectangle takes the rectangle's bounds. The rectangle's Top is
			// combined with South using Min, and Bottom with North using Max.
			var left = double.IsNaN(West) ? rectangle.Left : Math.Min(West, rectangle.Left);
			var top = double.IsNaN(South) ? rectangle.Top : Math.Min(South, rectangle.Top);
			var right = double.IsNaN(East) ? rectangle.Right : Math.Max(East, rectangle.Right);
			var bottom = double.IsNaN(North) ? rectangle.Bottom : Math.Max(North, rectangle.Bottom);

			return Create(Projection, left, top, right, bottom);
		}

		internal GeographicExtent Union(GeographicExtent other) {
			Robustness.ValidateArgumentNotNull("other", other);
			// Union never reprojects, so both extents must already share a projection.
			Robustness.ValidateArgumentSatisfiesCondition(Projection == other.Projection, "other", "Projection values must be the same.");

			// If both extents are valid, the result is their bounding box. If only one is valid,
			// that one is returned. If neither is valid, an invalid extent in this projection is
			// returned.
			if (IsValid && other.IsValid) {
				var left = Math.Min(West, other.West);
				var top = Math.Min(South, other.South);
				var right = Math.Max(East, other.East);
				var bottom = Math.Max(North, other.North);

				return Create(Projection, left, top, right, bottom);
			}

			if (IsValid) {
				return this;
			}

			return other.IsValid ? other : CreateInvalid(Projection);
		}

		/// <summary>
		/// Receive a new extent that is centered around this instance with a given aspect ratio.
		/// </summary>
		/// <param name="targetAspectRatio">The width/height ratio of the new extent.</param>
		/// <returns>A new extent that is centered within this instance with the same specified ratio.</returns>
		internal GeographicExtent WithAspectRatio(double targetAspectRatio) {
			double width = Math.Abs(East - West);
			double height = Math.Abs(North - South);

			// If the extent is too wide for the target ratio, it grows vertically; otherwise it
			// grows horizontally, so it only ever expands. For example, width 20, height 10 and
			// target 1 give a ratio of 2, which exceeds 1, so the new height is 20 and the y range
			// is inflated by 10. A zero height makes the ratio infinite or NaN. A NaN ratio takes
			// the else branch.
			if ((width / height) > targetAspectRatio) {
				double newHeight = width / targetAspectRatio;
				Range yRange = YRange.Inflate(newHeight - height);

				return WithYRange(yRange);
			} else {
				double newWidth = height * targetAspectRatio;
				Range xRange = XRange.Inflate(newWidth - width);

				return WithXRange(xRange);
			}
		}

		internal GeographicExtent WithXRange(Range xRange) {
			// An invalid range turns both sides on this axis into NaN, so the resulting extent
			// reports IsValid as false.
			double west = xRange.IsValidRange ? xRange.Low : double.NaN;
			double east = xRange.IsValidRange ? xRange.High : double.NaN;

			return new GeographicExtent(projection, west, south, east, north);
		}

		internal GeographicExtent WithYRange(Range yRange) {
			double south = yRange.IsValidRange ? yRange.Low : double.NaN;
			double north = yRange.IsValidRange ? yRange.High : double.NaN;

			return new GeographicExtent(projection, west, south, east, north);
		}

		internal bool IsExtentValid() {
			if (Projection.LimitingExtent != null) {
				// When the projection defines a limiting extent, each boundary must lie within
				// that extent's west–east or south–north span.
				if (West < Projection.LimitingExtent.West || West > Projection.LimitingExtent.East || East > Projection.LimitingExtent.East || East < Projection.LimitingExtent.West || South < Projection.LimitingExtent.South || South > Projection.LimitingExtent.North || North < Projection.LimitingExtent.South || North > Projection.LimitingExtent.North) {
					return false;
				}
			}
			// The extent must not be inverted. A zero-width or zero-height extent still passes.
			if (West > East || South > North) {
				return false;
			}
			return true;
		}
	}
}
