/*
 * Read-only view of a line chart's rendering settings: data model, axes, line and marker sizes,
 * label options, scaling and marking effects.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    internal interface ILineChart
    {
        ColorEffect MarkedEffect { get; }
        /// <summary>
        /// Marked drawing uses one fixed effect, while the unmarked effect is chosen per Box.
        /// </summary>
        ColorEffect GetUnmarkedEffect(Box box);
        PlotDataModel PlotDataModel { get; }
        int LineWidth { get; }
        bool ShowMarkers { get; }
        float MarkerSize { get; }
        SfFont LabelFont { get; }
        LabelVisibility LabelVisibility { get; }
        bool ShowMarkerLabels { get; }
        bool ShowLineLabels { get; }
        int MaxNumberOfLabels { get; }
        bool ShowIndividualScaling { get; }
        bool BreakOnEmpty { get; }
        ScaleAxis XAxis { get; }
        ScaleAxis YAxis { get; }
        ColorAxis ColorAxis { get; }
        /// <summary>
        /// LineByAxis is an IDataAxis, unlike the X and Y axes, which are ScaleAxis.
        /// </summary>
        IDataAxis LineByAxis { get; }
        Details Details { get; }
        bool SteppedLines { get; }
        PlotDataConfiguration DataConfiguration { get; }
    }
}
