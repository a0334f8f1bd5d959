/*
 * Turns pointer gestures into zoom operations on plot axes. ZoomRectangle maps a device rectangle
 * into data ranges for each axis. It wraps the per-axis zoom actions in a ZoomState, whose Apply
 * runs X and then Y; nothing changes until Apply is invoked. ZoomAroundPoint finds where the
 * pointer sits, as a fraction, in the panel along each manually zoomable axis. It passes that
 * fraction and the zoom factor to the result collector. GetYZoomDeviceMapper picks the mapper for
 * the vertical direction, taking individual axis scaling into account.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly()]
	internal static class ZoomUtilities
	{
		public static bool CanZoom(IZoomable xZoomable, IZoomable yZoomable)
		{
			// Both arguments are dereferenced here, so neither may be null, unlike in
			// ZoomRectangle.
			return xZoomable.CanZoom || yZoomable.CanZoom;
		}

		public static ZoomState ZoomRectangle(RectangleF rectangle, DeviceMapper xMapper, IZoomable xZoomable, DeviceMapper yMapper, IZoomable yZoomable)
		{
            // A no-op default lets Apply call both actions unconditionally when an axis is
            // missing, cannot zoom or has no mapper.
            Action zoomX = () => { };
			if (xZoomable != null && xZoomable.CanZoom && xMapper != null)
			{
                double left = xMapper.MapFromDevice(rectangle.Left);
                double right = xMapper.MapFromDevice(rectangle.Right);

                // Device-to-data mapping may run backwards, so the ends are ordered to keep Low <=
                // High, e.g. left mapping to 50 and right to 10 gives Range(10, 50).
                Range xRange = left >= right
                    ? new Range(right, left)
                    : new Range(left, right);
                zoomX = xZoomable.CreateZoomAction(NullableRange.FromRange(xRange));
			}
            Action zoomY = () => { };
			if (yZoomable != null && yZoomable.CanZoom && yMapper != null)
			{
				double top = yMapper.MapFromDevice(rectangle.Top);
                double bottom = yMapper.MapFromDevice(rectangle.Bottom);

                // Device Y grows downward, so top usually maps to the larger value; ordering turns
                // top 80 and bottom 20 into Range(20, 80).
                Range yRange = top >= bottom
                    ? new Range(bottom, top)
                    : new Range(top, bottom);
                zoomY = yZoomable.CreateZoomAction(NullableRange.FromRange(yRange));
			}

            return new ZoomState()
            {
                Apply = () =>
                {
                    zoomX();
                    zoomY();
                }
            };
		}

		public static DeviceMapper GetYZoomDeviceMapper(ScaleAxis axis, Plot2dPanel panel)
		{
			if (!axis.IndividualScaling)
			{
				return panel.YDeviceMapper;
			}
			// With individual scaling, the axis's own numeric range is mapped onto the panel's
			// inner span from Bottom to Top, so larger values lie higher on screen.
			var range = new RangeF(panel.InnerBounds.Bottom, panel.InnerBounds.Top);
			return new DeviceMapper(axis.RowMapper.NumericRange, range);
		}

		public static void ZoomAroundPoint(IPlot2dZoomAroundPointResult zoomResult, Plot2dPanel panel, PointF point, double zoomFactor, ScaleAxis xAxis, ScaleAxis yAxis)
		{
			Robustness.ValidateArgumentNotNull("panel", panel);
			Robustness.ValidateArgumentNotNull("xAxis", xAxis);
			Robustness.ValidateArgumentNotNull("yAxis", yAxis);

			// On a transposed axis the roles swap: the axis that drives horizontal pixel positions
			// is the other one.
			var mapperXAxis = xAxis.IsTransposed ? yAxis : xAxis;
			var mapperYAxis = yAxis.IsTransposed ? xAxis : yAxis;

			// Points outside the panel's outer bounds produce no zoom entries.
			if (!panel.OuterBounds.Contains(point))
			{
				return;
			}

			if (!mapperXAxis.ManualZoom && !mapperYAxis.ManualZoom)
			{
				return;
			}

			RectangleF bounds = panel.InnerBounds;

			
			if (mapperXAxis.ManualZoom)
			{
				if (mapperXAxis.AxisMode == AxisMode.Categorical) 
				{
					// on a mapper axis we dont want to zoom in on a subrow
					// find the exact bounds in pixels for the row the currently 
					// have mouse over, and use that for the specific dimension
					// but keep the relative zoom factors intact.
					DeviceMapper mapper = mapperXAxis.IsTransposed ? panel.YDeviceMapper : panel.XDeviceMapper;
					// The ceiling of Low and the floor of High give the first and last whole rows
					// visible, e.g. 2.3 to 7.8 gives rows 3 and 7. The bounds are narrowed to the
					// pixel span between them; if that span is empty, the inner bounds stay in
					// use.
					var lowRowDisplayed = Math.Ceiling(mapper.NumericRange.Low);
					var lowRowPixelPosition = mapper.MapToDevice(lowRowDisplayed);
					var highRowDisplayed = Math.Floor(mapper.NumericRange.High);
					var highRowPixelPosition = mapper.MapToDevice(highRowDisplayed);

					var lowBound = (float) Math.Min(lowRowPixelPosition, highRowPixelPosition);
					var highBound = (float)Math.Max(lowRowPixelPosition, highRowPixelPosition);
					if (highBound > lowBound)
						bounds = new RectangleF(lowBound, bounds.Y, highBound - lowBound, bounds.Height);
				}

				IZoomable zoomableX = mapperXAxis;
				// Fraction of the way across the bounds, e.g. x = 150, X = 100, Width = 200 gives
				// 0.25, or 0.75 on a reversed axis.
				var value = (point.X - bounds.X) / bounds.Width;
				zoomResult.Add(mapperXAxis, zoomableX.Reversed ? 1 - (double) value : (double) value, zoomFactor);
			}

            if (mapperYAxis.ManualZoom)
            {
                if (mapperYAxis.AxisMode == AxisMode.Categorical) 
                {
                    // on a mapper axis we dont want to zoom in on a subrow
                    // find the exact bounds in pixels for the row the currently 
                    // have mouse over, and use that for the specific dimension
                    // but keep the relative zoom factors intact.
                    DeviceMapper mapper = mapperYAxis.IsTransposed ? panel.XDeviceMapper : panel.YDeviceMapper;
                    var lowRowDisplayed = Math.Ceiling(mapper.NumericRange.Low);
                    var lowRowPixelPosition = mapper.MapToDevice(lowRowDisplayed);
                    var highRowDisplayed = Math.Floor(mapper.NumericRange.High);
                    var highRowPixelPosition = mapper.MapToDevice(highRowDisplayed);

                    var lowBound = (float)Math.Min(lowRowPixelPosition, highRowPixelPosition);
                    var highBound = (float)Math.Max(lowRowPixelPosition, highRowPixelPosition);
                    if (highBound > lowBound)
                        bounds = new RectangleF(bounds.X, lowBound, bounds.Width, highBound - lowBound);
                }
                IZoomable zoomableY = mapperYAxis;
                var value = (point.Y - bounds.Y) / bounds.Height;
                // The inversion is the opposite of X because device Y grows downward. A
                // non-reversed axis gets 1 - value, so a pointer near the top gives a fraction
                // near 1.
                zoomResult.Add(mapperYAxis, zoomableY.Reversed ? (double)value :  1 - (double)value, zoomFactor);
            }
		}
	}
}
