/*
 * Translates between ScaleMode choices and the scaling properties of a line chart or scale axis:
 * GetScaleMode reads the current mode and UpdateScaleMode writes one back. The LineChart overloads
 * handle the line-only mode and hand the rest to the Y axis.
 */
using System;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal static class ScaleModeHelper
	{
		internal static ScaleMode GetScaleMode(LineChart lineChart)
		{
			// Line takes precedence: with ShowIndividualScaling on, the Y axis settings are not
			// consulted at all.
			if (lineChart.ShowIndividualScaling)
			{
				return ScaleMode.Line;
			}
			return GetScaleMode(lineChart.YAxis);
		}

		internal static ScaleMode GetScaleMode(ScaleAxis scaleAxis)
		{
			if (scaleAxis.IndividualScaling)
			{
				if (scaleAxis.IndividualScalingMode == IndividualScalingMode.Dual)
				{
					return ScaleMode.Dual;
				}
				else if (scaleAxis.IndividualScalingMode == IndividualScalingMode.Color)
				{
					return ScaleMode.Color;
				}
				// Any individual scaling mode other than Dual or Color reads as Trellis.
				return ScaleMode.Trellis;
			}
			return ScaleMode.Single;
		}

		internal static void UpdateScaleMode(LineChart lineChart, ScaleMode multipleScaleState)
		{
			lineChart.Transactions.ExecuteTransaction(() =>
			{
				// ShowIndividualScaling is true only for Line, so choosing any other mode turns it
				// off before the axis is updated.
				lineChart.ShowIndividualScaling = multipleScaleState == ScaleMode.Line;
				UpdateScaleMode(lineChart.YAxis, multipleScaleState);
			});
		}

		internal static void UpdateScaleMode(ScaleAxis scaleAxis, ScaleMode multipleScaleState)
		{
			if (multipleScaleState == ScaleMode.Single)
			{
				// Single only clears the flag and leaves IndividualScalingMode as it was; Color
				// and Trellis set both values again when chosen later.
				scaleAxis.IndividualScaling = false;
			}
			else if (multipleScaleState == ScaleMode.Dual)
			{
				PlotHeuristics.EnableDualScales(scaleAxis);
			}
			else if (multipleScaleState == ScaleMode.Color)
			{
				scaleAxis.Transactions.ExecuteTransaction(() =>
				{
					scaleAxis.IndividualScaling = true;
					scaleAxis.IndividualScalingMode = IndividualScalingMode.Color;
				});
			}
			else if (multipleScaleState == ScaleMode.Trellis)
			{
				scaleAxis.Transactions.ExecuteTransaction(() =>
				{
					scaleAxis.IndividualScaling = true;
					scaleAxis.IndividualScalingMode = IndividualScalingMode.Trellis;
				});
			}

			// Line leaves the axis unchanged and logs nothing; every other mode logs the change
			// after applying it.
			if (multipleScaleState != ScaleMode.Line)
			{
				scaleAxis.LogChangeScaleModeUserAction(false);
			}
		}
	}
}
