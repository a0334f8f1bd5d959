/*
 * Base for geometries that are kept in a data cache and drawn onto an SfGraphics surface. It holds
 * a fixed bounding box, declares the hit tests and the drawing hooks that subclasses override, and
 * routes Simplify to an overridable SimplifyCore whose default does nothing. Subclasses draw by
 * mapping their coordinates through GetTransformedPoints and report GDI+ OutOfMemoryExceptions
 * through LogOutOfMemoryError. Cache sizes add one pointer to what each subclass reports.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;
using Matrix2D = Elteno.Dxp.Application.Visuals.Components.Matrix2D;
using System.Text;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	[DoNotUseOutsideAssembly]
	internal abstract class WebRenderableGeometry : IDataCacheValueType
	{
		private readonly RectangleF boundingBox;
		/// <summary>
		/// The size of one reference, used as the per-object overhead in the cache size estimates.
		/// </summary>
		protected static int SizeOfPtr = Marshal.SizeOf(typeof(IntPtr));

		private static readonly ILog Log = LogManager.GetLogger(typeof(WebRenderableGeometry));
		/// <summary>
		/// Static, so the cap of MaxLoggedExceptions warnings applies across all instances for the
		/// lifetime of the type, not per geometry.
		/// </summary>
		private static int loggedExceptions = 0;
		private const int MaxLoggedExceptions = 10;

		protected WebRenderableGeometry(RectangleF boundingBox)
		{
			this.boundingBox = boundingBox;
		}

		internal RectangleF BoundingBox
		{
			get { return boundingBox; }
		}

		[DoNotUseOutsideAssembly]
		internal abstract FeatureType FeatureType { get; }

		[DoNotUseOutsideAssembly]
		internal bool Intersects(IList<PointF> polygon)
		{
			// Converts the float polygon to PointD so that each subclass implements only the
			// double-precision test.
			return Intersects(polygon.Select(p => new PointD(p.X, p.Y)).ToArray());
		}

		[DoNotUseOutsideAssembly]
		internal abstract bool Intersects(IList<PointD> polygon);

		[DoNotUseOutsideAssembly]
		internal abstract bool Contains(PointD point);

		[DoNotUseOutsideAssembly]
		internal virtual void Render(SfGraphics graphics, SfPen reusablePen, SfSolidBrush reusableBrush, Color penColor, float penWidth, Color fillColor, Action<PointF[]> mapCrsToGdiTransform) { }

		[DoNotUseOutsideAssembly]
		internal virtual void RenderHighlight(SfGraphics graphics, SfPen thickPen, SfPen thinPen, Action<PointF[]> mapCrsToGdiTransform) { }

		[DoNotUseOutsideAssembly]
		internal void Simplify(Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings)
		{
			SimplifyCore(crsToGdiMatrix, simplificationSettings);
		}

		protected virtual void SimplifyCore(Matrix2D crsToGdiMatrix, GeometrySimplificationSettings simplificationSettings) { }

		protected static PointF[] GetTransformedPoints(PointD[] points, Action<PointF[]> mapCrsToGdiTransform)
		{
			PointF[] transformedPoints = new PointF[points.Length];
			for (int i = 0; i < points.Length; i++)
				transformedPoints[i] = points[i].AsPointF;

			// The callback is expected to transform the array in place; the same array is then
			// returned.
			mapCrsToGdiTransform(transformedPoints);
			return transformedPoints;
		}

		/// <summary>
		/// GDI+ has a known issue when DrawPolygon throws an OutOfMemoryException. 
		/// While a geometry generally is simplified based on the size of the visual, it can also be a single point or a very small polygon.
		/// This method tries to collect some information about when and where it arise.
		/// </summary>
		/// <param name="points">Points that failed to render</param>
		/// <param name="e">The OutOfMemoryException thrown</param>
		protected static void LogOutOfMemoryError(IReadOnlyList<PointD> points, OutOfMemoryException e)
		{
			// Once the cap is reached, later failures are dropped silently.
			if (loggedExceptions >= MaxLoggedExceptions)
				return;

			var pointsText = new StringBuilder();
			var isFirst = true;
			// At most the first 100 points are listed, while the message still reports the full
			// count.
			for (var i = 0; i < Math.Min(points.Count, 100); i++)
			{
				if (!isFirst)
					pointsText.Append(", ");
				else
					isFirst = false;
				pointsText.AppendFormat(Localization.InvariantCulture, "({0},{1})", points[i].X, points[i].Y);
			}
			loggedExceptions++;

			// Points are formatted with the invariant culture, so decimal separators don't depend
			// on the server locale.
			Log.Warn(Localization.FormatInvariant("This warning is most likely not caused by out of memory but a result of known issues in GDI+ that is used to render. Failed to render {0} points: {1}", points.Count, pointsText), e);
		}

		#region IDataCacheValueType

		int IDataCacheValueType.ByteSize
		{
			// One pointer for this object plus the subclass's own estimate; even a subclass
			// reporting 0 costs SizeOfPtr.
			get { return SizeOfPtr + ByteSizeCore; }
		}

		bool IDataCacheValueType.Immutable
		{
			// Reported to the cache as immutable.
			get { return true; }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get { return SizeOfPtr + SizeWithChildrenCore; }
		}

		protected abstract int ByteSizeCore { get; }

		protected abstract int SizeWithChildrenCore { get; }

		#endregion IDataCacheValueType
	}
}
