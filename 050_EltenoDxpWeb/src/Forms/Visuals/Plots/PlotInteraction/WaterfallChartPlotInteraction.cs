/*
 * Adds waterfall-chart options to the filter-rules plot interaction. On the Y axis this is a
 * show-all-labels switch, and on the X axis the chart orientation. Changes are matched by ordinal
 * property name, and anything else is passed to the base class.
 */
using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
    /// <summary>
    /// Represents specific plot interaction with a waterfall chart.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class WaterfallChartPlotInteraction : FilterRulesPlotInteraction<WaterfallChart>
    {
        internal WaterfallChartPlotInteraction(WaterfallChart visualization, Dxp.Application.Visuals.Components.Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl)
            : base(visualization, pickInfo, formattingWebControl)
        {
        }

        protected override bool ApplyChangesCore(string property, JsonBundle args)
        {
            if ("orientation".EqualsOrdinal(property))
            {
                WaterfallChartOrientation orientation;
                // The orientation name is parsed ignoring case. Unparsable or missing text leaves
                // the orientation unchanged, yet the change still counts as handled.
                if (Enum.TryParse(args.GetString("value", null), true, out orientation))
                {
                    LivePlot.ChangeOrientationAndPerformHeuristics(orientation);
                }

                return true;
            }
            else if ("labelVisibilityShowAllBarsAndBlocks".EqualsOrdinal(property))
            {
                // The switch maps true to All and false to None. The settings side reports true
                // only for All, so any other visibility shows the switch as off.
                LivePlot.LabelVisibility = args.GetBool("value", false) ? LabelVisibility.All : LabelVisibility.None;

                return true;
            }

            return base.ApplyChangesCore(property, args);
        }

        protected override void CreateSettingsCore(JsonBundle bundle)
        {
            // Base settings are added first, and the axis-specific entries are then added to the
            // same bundle.
            base.CreateSettingsCore(bundle);

            ScaleAxis axis = ScaleAxis;

            if (axis != null)
            {
                AddFormattingSettings(axis, bundle);

                AddReferenceLineSettings(axis, bundle);
                AddTimeRangeLimitSettings(axis, bundle);

                // The picked axis is compared with the chart's Y and X axes by reference, so each
                // option appears only on its own axis.
                if (axis == LivePlot.YAxis)
                {
                    bundle.Add("labelVisibilityShowAllBarsAndBlocks", LivePlot.LabelVisibility == LabelVisibility.All);
                }

                if (axis == LivePlot.XAxis)
                {
                    bundle.Add("orientation", LivePlot.Orientation.ToString());
                }
            }
        }
    }
}
