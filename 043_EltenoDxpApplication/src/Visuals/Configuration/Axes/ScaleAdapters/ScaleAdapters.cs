/*
 * Maps a chosen ScaleType onto an axis through the adapter that FromAxis returns. Each
 * multiple-scale type first enables individual scaling and then selects color, panel or line
 * grouping. Dual scales are handed to PlotHeuristics.
 */
using System;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal class ScaleAdapters
	{
		internal static void SetScaleType(ScaleAxis axis, ScaleType scaleType)
		{
			var adapter = MultipleScalingAxisAdapter.FromAxis(axis);

			void SetMultipleScales()
			{
				adapter.SetIndividualScaling();

				// Visualizations that allow multiple scales only on trellis are forced into
				// trellis mode, and the heuristics are skipped.
				if (axis.GetAncestor<Visualization>().OnlySupportsMultipleScalesOnTrellis)
				{
					axis.IndividualScalingMode = IndividualScalingMode.Trellis;
					return;
				}

				// Use the heuristics if within a TV
				var tv = axis.Context.GetAncestor<TrellisVisualization>();
				if (tv != null)
					PlotHeuristics.ChangeIndividualScalingMode(tv, axis);
			}

			switch (scaleType)
			{
				case ScaleType.SingleScale:
					adapter.SetSingleScale();
					break;
				case ScaleType.DualScale:
					PlotHeuristics.EnableDualScales(axis);
					break;
				case ScaleType.MultipleColor:
					// SetMultipleScales may pick trellis mode, but SetScaleByColor runs afterward
					// and overrides it with color.
					SetMultipleScales();
					adapter.SetScaleByColor();
					break;
				case ScaleType.MultipleTrellis:
					SetMultipleScales();
					adapter.SetScaleByPanel();
					break;
				case ScaleType.MultipleLine:
					SetMultipleScales();
					// This must follow SetMultipleScales, because SetIndividualScaling resets
					// ScaleByLine to false.
					adapter.ScaleByLine = true;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(scaleType), scaleType, null);
			}
		}
	}
}
