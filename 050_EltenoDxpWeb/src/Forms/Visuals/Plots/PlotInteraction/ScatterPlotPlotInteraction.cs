/*
 * Adds scatter-plot options, namely X and Y jitter and marker size, to the fitting-model plot
 * interaction. Settings are emitted only when the picked node lies under a scale axis. Jitter
 * appears only for the matching X or Y axis, and changes not handled here fall through to the base
 * class.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
    /// <summary>
    /// Represents specific plot interaction with a scatter plot.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ScatterPlotPlotInteraction : FittingModelPlotInteractionBase<ScatterPlot>
    {
        internal ScatterPlotPlotInteraction(ScatterPlot visualization, Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl)
            : base(visualization, pickInfo, formattingWebControl)
        {
        }

        protected override bool ApplyChangesCore(string property, JsonBundle bundle)
        {
            // A missing "value" sets the jitter to 0, and the request is still treated as handled.
            if ("xJitter".Equals(property))
            {
                LivePlot.XJitter = bundle.GetDouble("value", 0);

                return true;
            }

            if ("yJitter".Equals(property))
            {
                LivePlot.YJitter = bundle.GetDouble("value", 0);

                return true;
            }

            if ("markerSize".Equals(property))
            {
                // The double is narrowed to float because MarkerSize is stored as a float.
                LivePlot.MarkerSize = (float)bundle.GetDouble("value", 0);

                return true;
            }

            return base.ApplyChangesCore(property, bundle);
        }

        protected override void CreateSettingsCore(JsonBundle bundle)
        {
            ScaleAxis axis = ScaleAxis; // Even when the user has targeted a scale area, the underlying scale must be an axis for these settings to make sense, so no if-check.

            if (axis != null)
            {
                AddFormattingSettings(axis, bundle);

                AddReferenceLineSettings(axis, bundle);
                AddTimeRangeLimitSettings(axis, bundle);

                // Marker size is offered on any axis of the plot. Each jitter setting appears only
                // when the picked axis equals that plot axis.
                bundle.Add("markerSize", LivePlot.MarkerSize);

                if (axis.Equals(LivePlot.XAxis))
                {
                    bundle.Add("xJitter", LivePlot.XJitter);
                }

                if (axis.Equals(LivePlot.YAxis))
                {
                    bundle.Add("yJitter", LivePlot.YJitter);
                }
            }
        }
    }
}
