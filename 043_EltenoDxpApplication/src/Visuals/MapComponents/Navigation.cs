using System;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;

	internal static class Navigation
	{
		/// <summary>
		/// Fraction of the current extent that will be panned in each pan step.
		/// </summary>
		private const double DefaultPanFraction = 0.15;

		/// <summary>
		/// Pans the current extent the given distance. Returns false if any "inefficiency" was detected during projecting between levels.
		/// </summary>
		/// <param name="currentExtent"></param>
		/// <param name="limitingExtent"></param>
		/// <param name="panDistance"></param>
		/// <param name="panDistanceProjection"></param>
		/// <param name="resultingExtent">The resulting extent after translation and limiting is done.</param>
		/// <param name="resultingProjection">The resulting projection after the translation is done, null if no projection change took place.</param>
		/// <returns>Returns the false if any "inefficiency" was detected during projecting between levels.</returns>
		internal static bool Pan(GeographicExtent currentExtent, GeographicExtent limitingExtent, PointD panDistance, Projection panDistanceProjection, out GeographicExtent resultingExtent, out Projection resultingProjection)
		{
			// Always reports false with a null projection, so callers that assign a projection
			// only when this returns true never change it.
			var panned = currentExtent.Offset(panDistance, panDistanceProjection);
			var limited = panned.Limit(limitingExtent);

			resultingExtent = limited;
			resultingProjection = null;
			return false;
		}

		internal static bool CanSetMapChartViewExtent(MapChart mapChart, GeographicExtent viewExtent)
		{
			// An invalid extent is reported as settable without any further check.
			if (!viewExtent.IsValid)
			{
				return true;
			}

			// With SetViewExtent always returning false, the result depends on whether the limited
			// extent differs from the current view.
			if (SetViewExtent(viewExtent, mapChart.LimitingExtent, out var limitedExtent, out _))
			{
				return true;
			}

			return !limitedExtent.IsAlmostEqualTo(mapChart.ViewExtent);
		}

		internal static bool CanZoomMapChartViewExtent(MapChart mapChart, GeographicExtent actualViewExtent, int steps)
		{
			// Zooming is refused when either extent is invalid, because Limit and the scale check
			// need valid extents.
			if (!mapChart.LimitingExtent.IsValid || !actualViewExtent.IsValid)
			{
				return false;
			}

			ZoomViewExtent(actualViewExtent, mapChart.LimitingExtent, steps, out var zoomedExtent);

			// Without a projection, zooming out is refused once no scale step can show the whole
			// limiting extent again.
			if (mapChart.Projection == Projection.None && ExceedsNoneProjectionScaleStep(mapChart, zoomedExtent))
			{
				return false;
			}

			return !zoomedExtent.IsAlmostEqualTo(mapChart.ViewExtent);
		}

		/// <summary>
		/// The invisible transaction lets continuous drags update the view without adding steps the
		/// user would see, while the plain one is a normal document change; both branches pan the
		/// same way.
		/// </summary>
		internal static void DragMapChartViewExtent(MapChart mapChart, PointD newCenter, bool useInvisibleTranscation = false)
		{
			if (useInvisibleTranscation)
			{
				mapChart.Transactions.ExecuteInvisibleTransaction(delegate
				{
					var projection = mapChart.Projection;
					var limitingExtent = mapChart.LimitingExtent;
					var viewExtent = mapChart.ViewExtent;

					// The old center is projected into the chart's projection so the pan distance
					// is measured in the same units as newCenter.
					var oldCenter = viewExtent.Projection.ProjectTo(mapChart.Projection, viewExtent.Center, clampOutliers: true);
					var panDistance = new PointD(newCenter.X - oldCenter.X, newCenter.Y - oldCenter.Y);

					if (Pan(viewExtent, limitingExtent, panDistance, projection, out var panned, out var resultingProjection))
					{
						mapChart.Projection = resultingProjection;
					}

					mapChart.ViewExtent = panned;
				});
			}
			else
			{
				mapChart.Transactions.ExecuteTransaction(delegate
				{
					var projection = mapChart.Projection;
					var limitingExtent = mapChart.LimitingExtent;
					var viewExtent = mapChart.ViewExtent;

					var oldCenter = viewExtent.Projection.ProjectTo(mapChart.Projection, viewExtent.Center, clampOutliers: true);
					var panDistance = new PointD(newCenter.X - oldCenter.X, newCenter.Y - oldCenter.Y);

					if (Pan(viewExtent, limitingExtent, panDistance, projection, out var panned, out var resultingProjection))
					{
						mapChart.Projection = resultingProjection;
					}

					mapChart.ViewExtent = panned;
				});
			}
		}

		/// <summary>
		/// Sets the view extent property of the given map chart, taking care to properly limit the extent to the limiting extent.
		/// </summary>
		/// <param name="mapChart"></param>
		/// <param name="viewExtent"></param>
		internal static void SetMapChartViewExtent(MapChart mapChart, GeographicExtent viewExtent)
		{
			mapChart.Transactions.ExecuteTransaction(delegate
			{
				if (SetViewExtent(viewExtent, mapChart.LimitingExtent, out var resultingViewExtent, out var resultingProjection))
				{
					mapChart.Projection = resultingProjection;
				}

				mapChart.ViewExtent = resultingViewExtent;
			});
		}

		/// <summary>
		/// Sets the view extent limit it to the limiting extent.
		/// </summary>
		/// <param name="newExtent"></param>
		/// <param name="limitingExtent"></param>
		/// <param name="resultingExtent"></param>
		/// <param name="resultingProjection"></param>
		/// <returns>False if any "inefficiency" was detected during projecting between levels.</returns>
		internal static bool SetViewExtent(GeographicExtent newExtent, GeographicExtent limitingExtent, out GeographicExtent resultingExtent, out Projection resultingProjection)
		{
			resultingProjection = null;
			resultingExtent = newExtent.Limit(limitingExtent);
			return false;
		}

		/// <summary>
		/// Steps the given extent horizontally by the given number of default pan steps.
		/// </summary>
		/// <param name="currentExtent"></param>
		/// <param name="limitingExtent"></param>
		/// <param name="step"></param>
		/// <param name="resultingExtent">The resulting extent after translation and limiting is done.</param>
		/// <param name="resultingProjection">The resulting projection after the translation is done, null if no projection change took place.</param>
		/// <returns>False if any "inefficiency" was detected during projecting between levels.</returns>
		internal static bool StepViewExtentHorizontally(GeographicExtent currentExtent, GeographicExtent limitingExtent, int step, out GeographicExtent resultingExtent, out Projection resultingProjection)
		{
			// Get the default "step size" to move.
			GetDefaultPanStepDistance(currentExtent, out var panDistance, out var projection);

			// We only move horizontally.
			panDistance = new PointD(panDistance.X * step, 0);

			var b = Pan(currentExtent, limitingExtent, panDistance, projection, out var resultingExtent2, out var resultingProjection2);

			resultingProjection = resultingProjection2;
			resultingExtent = resultingExtent2;

			return b;
		}

		/// <summary>
		/// Zooms the extent of the map chart.
		/// </summary>
		/// <param name="mapChart"></param>
		/// <param name="actualViewExtent"></param>
		/// <param name="steps">Number of zoom steps relative to the current resolution level. A value of 1 means that the map will be zoomed in one resolution level. A value of -1 means that the map will be zoomed out one resolution level.</param>
		internal static void ZoomMapChartViewExtent(MapChart mapChart, GeographicExtent actualViewExtent, int steps)
		{
			// No transaction is used here, and the zoomed extent is already limited to the
			// limiting extent.
			ZoomViewExtent(actualViewExtent, mapChart.LimitingExtent, steps, out var zoomedExtent);

			if (mapChart.Projection == Projection.None && ExceedsNoneProjectionScaleStep(mapChart, zoomedExtent))
			{
				return;
			}

			mapChart.ViewExtent = zoomedExtent;
		}

		/// <summary>
		/// Zooms to a specific position in the current extent. The given position is supposed to be positioned at the center of the extent after the zoom.
		/// </summary>
		/// <param name="mapChart"></param>
		/// <param name="actualViewExtent"></param>
		/// <param name="zoomSteps"></param>
		/// <param name="to"></param>
		internal static void ZoomMapChartViewExtentTo(MapChart mapChart, GeographicExtent actualViewExtent, int zoomSteps, PointD to)
		{
			mapChart.Transactions.ExecuteTransaction(delegate
			{
				// Guarded for a future projection change; today the call always returns false.
				if (ZoomViewExtentTo(actualViewExtent, to, mapChart.Projection, mapChart.LimitingExtent, zoomSteps, out var viewExtent, out var resultingProjection))
				{
					mapChart.Projection = resultingProjection;
				}

				// Returning from the delegate skips the view change but still ends the
				// transaction.
				if (mapChart.Projection == Projection.None && ExceedsNoneProjectionScaleStep(mapChart, viewExtent))
				{
					return;
				}

				mapChart.ViewExtent = viewExtent;
			});
		}

		/// <summary>
		/// Zooms the current extent with a given zoom step. Example: zoomStep = 1 means one level closer. The default step size is 2.
		/// </summary>
		/// <param name="currentExtent"></param>
		/// <param name="limitingExtent"></param>
		/// <param name="zoomStep"></param>
		/// <param name="resultingExtent">The new zoomed extent.</param>
		internal static void ZoomViewExtent(GeographicExtent currentExtent, GeographicExtent limitingExtent, int zoomStep, out GeographicExtent resultingExtent)
		{
			double inflationFactor;

			if (zoomStep > 0)
			{
				// Each step in halves the extent, so a step of 2 gives a factor of 0.25; each step
				// out doubles it, so -1 gives 2, and 0 gives 1.
				inflationFactor = Math.Pow(0.5, zoomStep);
			}
			else
			{
				inflationFactor = Math.Pow(2, -zoomStep);
			}

			var inflatedExtent = currentExtent.Inflate(inflationFactor);
			var b = inflatedExtent.Limit(limitingExtent);

			resultingExtent = b;
		}

		/// <summary>
		/// Zooms the current extent to a specific position with a given zoom factor. The value of the given position should be supplied with the given projection.
		/// </summary>
		/// <param name="currentExtent"></param>
		/// <param name="toPosition"></param>
		/// <param name="toPositionProjection"></param>
		/// <param name="limitingExtent"></param>
		/// <param name="zoomFactor"></param>
		/// <param name="resultingExtent">The resulting extent after translation, inflated and limiting is done.</param>
		/// <param name="resultingProjection">The resulting projection after the translation is done, null if no projection change took place.</param>
		/// <returns>False if any "inefficiency" was detected during projecting between levels.</returns>
		internal static bool ZoomViewExtentTo(GeographicExtent currentExtent, PointD toPosition, Projection toPositionProjection, GeographicExtent limitingExtent, double zoomFactor, out GeographicExtent resultingExtent, out Projection resultingProjection)
		{
			// The target's fraction within the current extent is kept through the inflate, then
			// the extent is shifted so the target sits at that same fraction, which anchors it
			// under the cursor rather than centering it.
			var toPositionInOrigProjection = toPositionProjection.ProjectTo(currentExtent.Projection, toPosition, clampOutliers: true);
			var frac = currentExtent.GetPositionFraction(toPosition, toPositionProjection);

			var inflated = currentExtent.Inflate(zoomFactor);

			var newPosition = inflated.GetPositionFromFraction(frac);

			var translation = new PointD(toPositionInOrigProjection.X - newPosition.X, toPositionInOrigProjection.Y - newPosition.Y);
			var translatedExtent = inflated.Offset(translation, inflated.Projection);

			var extentToUse = translatedExtent;

			// Limiting is skipped when either extent is invalid, and the unlimited extent is
			// returned.
			if (translatedExtent.IsValid && limitingExtent.IsValid)
			{
				extentToUse = translatedExtent.Limit(limitingExtent);
			}

			resultingExtent = extentToUse;
			resultingProjection = default(Projection);
			return false;
		}

		/// <summary>
		/// Zooms the current extent to a specific position with a given zoom step relative to the current resolutuion level. The value of the given position should be supplied with the given projection.
		/// </summary>
		/// <param name="currentExtent"></param>
		/// <param name="toPosition"></param>
		/// <param name="toPositionProjection"></param>
		/// <param name="limitingExtent"></param>
		/// <param name="zoomStep">Number of zoom steps relative to the current resolution level. A value of 1 means that the map will be zoomed in one resolution level. A value of -1 means that the map will be zoomed out one resolution level.</param>
		/// <param name="resultingExtent">The resulting extent after translation, inflated and limiting is done.</param>
		/// <param name="resultingProjection">The resulting projection after the translation is done, null if no projection change took place.</param>
		/// <returns>False if any "inefficiency" was detected during projecting between levels.</returns>
		internal static bool ZoomViewExtentTo(GeographicExtent currentExtent, PointD toPosition, Projection toPositionProjection, GeographicExtent limitingExtent, int zoomStep, out GeographicExtent resultingExtent, out Projection resultingProjection)
		{
			double inflationFactor;

			if (zoomStep > 0)
			{
				inflationFactor = Math.Pow(0.5, zoomStep);
			}
			else
			{
				inflationFactor = Math.Pow(2, -zoomStep);
			}

			return ZoomViewExtentTo(currentExtent, toPosition, toPositionProjection, limitingExtent, inflationFactor, out resultingExtent, out resultingProjection);
		}

		/// <summary>
		/// Gets the default "step size" that a map chart will be panned.
		/// </summary>
		/// <param name="currentExtent"></param>
		/// <param name="panDistance"></param>
		/// <param name="panProjection"></param>
		private static void GetDefaultPanStepDistance(GeographicExtent currentExtent, out PointD panDistance, out Projection panProjection)
		{
			var xPan = currentExtent.XRange.Span;
			var yPan = currentExtent.YRange.Span;

			// Example: a span of 200 by 100 gives a pan step of 30 by 15 in the extent's own
			// projection.
			panDistance = new PointD(xPan * DefaultPanFraction, yPan * DefaultPanFraction);
			panProjection = currentExtent.Projection;
		}

		private static bool ExceedsNoneProjectionScaleStep(MapChart mapChart, GeographicExtent actualViewExtent)
		{
			// The Web Mercator scale table length is used as the bound, even for charts without a
			// projection.
			var scalesLength = new ScaleStepCollection(Projection.WebMercator).Scales.Length;

			// Skipping the first scale since we always want to be able to zoom out until the whole extent is presented.
			for (int index = 1; index < scalesLength; index++)
			{
				// Doubling the inflation on each pass: index 1 tries 2x, index 2 tries 4x, and so
				// on.
				var scaleToZoomWith = Math.Pow(2, index);
				if (actualViewExtent.Inflate(scaleToZoomWith).Limit(mapChart.LimitingExtent)
						.IsAlmostEqualTo(mapChart.LimitingExtent))
				{
					return false;
				}
			}

			// If we get here no scale step zooms out far enough to cover the whole limiting extent.
			return true;
		}
	}
}
