/*
 * Adds line chart toggles for markers, marker labels and line labels on top of the shared
 * formatting, reference line and time range handling. CreateSettingsCore writes the shared
 * settings for the picked axis, and adds marker flags only when that axis is the Y axis.
 * ApplyChangesCore handles the three toggles itself and passes every other property to the base
 * class.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
	[DoNotUseOutsideAssembly]
	internal class LineChartPlotInteraction : FittingModelPlotInteractionBase<LineChart>
	{
		internal LineChartPlotInteraction(LineChart visualization, Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl)
			: base(visualization, pickInfo, formattingWebControl)
		{
		}

		protected override bool ApplyChangesCore(string property, JsonBundle args)
		{
			if ("showMarkers".Equals(property, System.StringComparison.Ordinal))
			{
				// Set directly, outside a transaction; a missing value turns markers off.
				LivePlot.ShowMarkers = args.GetBool("value", false);
				return true;
			}
			else if ("showMarkerLabels".Equals(property, System.StringComparison.Ordinal))
			{
				LivePlot.Transactions.ExecuteTransaction(new Executor(() =>
				{
					LivePlot.ShowMarkerLabels = args.GetBool("value", false);
					// Turning marker labels on or off also sets labels to show for marked items. Both
					// changes happen in one transaction.
					LivePlot.LabelVisibility = LabelVisibility.Marked;
				}));

				return true;
			}
			else if ("showLineLabels".Equals(property, System.StringComparison.Ordinal))
			{
				// A missing value turns line labels off.
				LivePlot.ShowLineLabels = args.GetBool("value", false);
				return true;
			}
			return base.ApplyChangesCore(property, args);
		}

		protected override void CreateSettingsCore(JsonBundle bundle)
		{
			var axis = ScaleAxis;

			// With no picked axis the bundle stays empty, so no settings are offered.
			if (axis != null)
			{
				AddFormattingSettings(axis, bundle);

				AddReferenceLineSettings(axis, bundle);

				AddTimeRangeLimitSettings(axis, bundle);

				// Marker flags belong to the Y axis panel only; an X axis pick never shows them.
				if (LivePlot.YAxis == axis)
				{
					bundle.Add("showMarkers", LivePlot.ShowMarkers);
					bundle.Add("showMarkerLabels", LivePlot.ShowMarkerLabels);
				}
			}
		}
	}
}
