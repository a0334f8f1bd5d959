/*
 * Pans and zooms a map chart by moving the visible XZoom and YZoom windows of its zoom background
 * inside the full XRange and YRange. The internal MapChart methods forward to private overloads on
 * the chart's ZoomBackground, and screen points are made panel-relative before TryMapPoint
 * converts them. Zooming rescales the windows around an anchor, and panning shifts them. Both
 * clamp a window into its range by sliding it back before cutting it. ZoomRectangle leaves the map
 * as it is and writes its result into a ZoomState.
 */
using System;
using System.Drawing;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Utility class containing methods for zooming in on the parent map chart.
	/// </summary>
	internal class MapZoomUtilities
	{
		internal static double GetZoomMagnitude(MapChart mapChart)
		{
			return GetZoomMagnitude(mapChart.ZoomBackground);
		}

		internal static void ZoomAroundPoint(MapChart mapChart, Plot2dViewContext viewContext, double magnitude, bool relative, Point point)
		{
			ZoomAroundPoint(mapChart.ZoomBackground, viewContext, magnitude, relative, point);
		}

		internal static void Zoom(MapChart mapChart, double magnitude, bool relative)
		{
			Zoom(mapChart.ZoomBackground, magnitude, relative);
		}

		/// <summary>
		/// Sets XZoom and YZoom to XExtent and YExtent inside one ExecuteTransaction call, so both
		/// axes change together.
		/// </summary>
		internal static void ResetZoom(MapChart mapChart)
		{
			mapChart.Transactions.ExecuteTransaction(() =>
			{
				mapChart.XZoom = mapChart.XExtent;
				mapChart.YZoom = mapChart.YExtent;
			});			
		}

		internal static void Drag(MapChart mapChart, Plot2dViewContext viewContext, Point toPoint, Point fromPoint)
		{
			Drag(mapChart.ZoomBackground, viewContext, toPoint, fromPoint);
		}

		internal static void SetXZoomCenter(MapChart mapChart, double position, bool relative)
		{
			SetXZoomCenter(mapChart.ZoomBackground, position, relative);
		}

		internal static void SetYZoomCenter(MapChart mapChart, double position, bool relative)
		{
			SetYZoomCenter(mapChart.ZoomBackground, position, relative);
		}

		internal static void ZoomRectangle(MapChart mapChart, Plot2dViewContext viewContext, RectangleF bounds, RectangleF rectangle, ZoomState state)
		{
			ZoomRectangle(mapChart.ZoomBackground, viewContext, bounds, rectangle, state);
		}

		private static void Zoom(IZoomBackground map, double magnitude, bool relative)
		{
			// The anchor is the midpoint of the current window, so the view shrinks or grows about
			// its center.
			SetZoomMagnitude(map, magnitude, relative, new Geometries.Point(map.XZoom.Midpoint, map.YZoom.Midpoint));
		}

		private static void ZoomAroundPoint(IZoomBackground map, Plot2dViewContext viewContext, double magnitude, bool relative, Point point)
		{
			// If the point lies in no panel, or cannot be mapped, nothing is zoomed.
			Plot2dPanel panel = viewContext.PlotLayout.PanelFromPoint(point);

			if (panel != null)
			{
				if (map.TryMapPoint(viewContext, new PointF(point.X - panel.InnerBounds.X, point.Y - panel.InnerBounds.Y), out var geo))
				{
					SetZoomMagnitude(map, magnitude, relative, geo);
				}
			}
		}

		private static void Drag(IZoomBackground map, Plot2dViewContext viewContext, Point toPoint, Point fromPoint)
		{
			// The panel comes from fromPoint, and its inner bounds offset both points, so the end
			// point is measured in the start panel's coordinates.
			Plot2dPanel panel = viewContext.PlotLayout.PanelFromPoint(fromPoint);

			if (panel != null)
			{
				bool toPointMapped = map.TryMapPoint(viewContext, new PointF(toPoint.X - panel.InnerBounds.X, toPoint.Y - panel.InnerBounds.Y), out var toPoint2d);
				bool fromPointMapped = map.TryMapPoint(viewContext, new PointF(fromPoint.X - panel.InnerBounds.X, fromPoint.Y - panel.InnerBounds.Y), out var fromPoint2d);

				if (toPointMapped && fromPointMapped)
				{
					// From minus to is added to the window's low end, so the content follows the
					// cursor: a drag from map x 40 to x 50 shifts the window by -10.
					SetXZoomCenter(map, fromPoint2d.X - toPoint2d.X, true);
					SetYZoomCenter(map, fromPoint2d.Y - toPoint2d.Y, true);
				}
			}
		}

		private static void SetXZoomCenter(IZoomBackground map, double position, bool relative)
		{
			double low;

			if (relative)
			{
				low = map.XZoom.Low + position;
			}
			else
			{
				double w = map.XZoom.Width / 2;
				low = position - w;
			}

			// With XRange [0,100], width 30 and absolute position 90, low is 75 and high 105, so
			// low slides to 70 and high becomes 100. A window wider than the range ends as
			// [XRange.Low, XRange.High].
			low = Math.Max(low, map.XRange.Low);
			double high = low + map.XZoom.Width;

			if (high > map.XRange.High)
			{
				low = Math.Max(low - (high - map.XRange.High), map.XRange.Low);
				high = map.XRange.High;
			}

			map.XZoom = new Range(low, high);
		}

		private static double GetZoomMagnitude(IZoomBackground map)
		{
			// Takes the smaller ratio of range width to window width. A range width of 200 over a
			// window width of 50 gives 4, and a full view gives 1.
			return Math.Min(map.XRange.Width / map.XZoom.Width, map.YRange.Width / map.YZoom.Width);
		}

		private static void SetYZoomCenter(IZoomBackground map, double position, bool relative)
		{
			double low;

			if (relative)
			{
				low = map.YZoom.Low + position;
			}
			else
			{
				double w = map.YZoom.Width / 2;
				low = position - w;
			}

			low = Math.Max(low, map.YRange.Low);
			double high = low + map.YZoom.Width;

			if (high > map.YRange.High)
			{
				low = Math.Max(low - (high - map.YRange.High), map.YRange.Low);
				high = map.YRange.High;
			}

			map.YZoom = new Range(low, high);
		}

		private static void SetZoomMagnitude(IZoomBackground map, double magnitude, bool relative, Geometries.Point point)
		{
			// This is the anchor's fractional position in the window, and the new window keeps it.
			// With XZoom [0,100] and point 25, xDiv is 0.25.
			double xDiv = (point.X - map.XZoom.Low) / map.XZoom.Width;
			double yDiv = (point.Y - map.YZoom.Low) / map.YZoom.Width;

			double xWidth;
			double yWidth;

			// A relative magnitude divides the current window width, and an absolute one divides
			// the full range. Relative 2 on [0,100] at point 25 gives width 50 and window
			// [12.5,62.5], which keeps 25 at one quarter.
			if (relative)
			{
				xWidth = Math.Abs(map.XZoom.Width / magnitude);
				yWidth = Math.Abs(map.YZoom.Width / magnitude);
			}
			else
			{
				xWidth = Math.Abs(map.XRange.Width / magnitude);
				yWidth = Math.Abs(map.YRange.Width / magnitude);
			}

			double xLow = Math.Max(point.X - xWidth * xDiv, map.XRange.Low);
			double yLow = Math.Max(point.Y - yWidth * yDiv, map.YRange.Low);

			double xHigh = xLow + xWidth;
			double yHigh = yLow + yWidth;

			if (xHigh > map.XRange.High)
			{
				xLow = Math.Max(xLow - (xHigh - map.XRange.High), map.XRange.Low);
				xHigh = map.XRange.High;
			}

			if (yHigh > map.YRange.High)
			{
				yLow = Math.Max(yLow - (yHigh - map.YRange.High), map.YRange.Low);
				yHigh = map.YRange.High;
			}

			map.XZoom = new Range(xLow, xHigh);
			map.YZoom = new Range(yLow, yHigh);
		}

		private static void ZoomRectangle(IZoomBackground map, Plot2dViewContext viewContext, RectangleF bounds, RectangleF rectangle, ZoomState state)
		{
			// The non-short-circuit & runs both TryMapPoint calls every time. The corners are
			// offset by bounds before they are mapped.
			if (map.TryMapPoint(viewContext, new PointF(rectangle.Location.X - bounds.X, rectangle.Location.Y - bounds.Y), out Geometries.Point topLeft) &
				map.TryMapPoint(viewContext, new PointF(rectangle.Right - bounds.X, rectangle.Bottom - bounds.Y), out Geometries.Point bottomRight))
			{
				var xr = new Range(topLeft.X, bottomRight.X);
				var yr = new Range(bottomRight.Y, topLeft.Y);

				// Swapping the ends when Width is negative lets the rectangle be drawn in any
				// direction.
				if (xr.Width < 0)
				{
					xr = new Range(xr.High, xr.Low);
				}

				if (yr.Width < 0)
				{
					yr = new Range(yr.High, yr.Low);
				}

				// Intersecting with the full ranges keeps the selection inside the map.
				state.XRange = Range.Intersection(map.XRange, xr);
				state.YRange = Range.Intersection(map.YRange, yr);
			}
		}
	}
}
