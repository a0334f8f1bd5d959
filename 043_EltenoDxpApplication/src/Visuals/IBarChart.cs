/*
 * Mostly read-only view of a bar chart's rendering settings: data model, axes, labels, stacking,
 * sorting and marking effects.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    internal interface IBarChart
    {
        ColorEffect MarkedEffect { get; }
        PlotDataModel PlotDataModel { get; }
        float BarWidth { get; }
        SfFont LabelFont { get; }
        LabelVisibility LabelVisibility { get; }
        int MaxNumberOfLabels { get; }
        ScaleAxis XAxis { get; }
        ScaleAxis YAxis { get; }
        ColorAxis ColorAxis { get; }
        ICategoricalRowMapper SeriesMapper { get; }
        Details Details { get; }
        bool IsHorizontal { get; }
        bool IsPotentiallyStacked { get; }
        /// <summary>
        /// Gets true if the there is only one bar segment per bar potentially plus a separate
        /// color axis segment, otherwise returns false.
        /// </summary>
        bool OneSegmentPerBar { get; }
        StackMode StackMode { get; }
        bool HundredPercentBars { get; }
        /// <summary>
        /// LabelOrientation is the only member here with a setter; everything else is read-only.
        /// </summary>
        LabelOrientation LabelOrientation { get; set; }
        int LabelPercentageDecimalDigits { get; }
        Trellis Trellis { get; }
        bool LabelCompleteBar { get; }
        bool LabelSegments { get; }
        bool SortedBars { get; }
        /// <summary>
        /// SegmentLabelInformationType picks what segment labels show, while LabelSegments and
        /// LabelCompleteBar say which labels appear.
        /// </summary>
        LabelInformationType SegmentLabelInformationType { get; }
        bool SortSegmentsBySize { get; }
        bool ReverseSegmentOrder { get; }
        /// <summary>
        /// The marked fill is one fixed effect, but the marked outline and unmarked effects are
        /// looked up per Box.
        /// </summary>
        ColorEffect GetMarkedOutlineEffect(Box box);
        ColorEffect GetUnmarkedEffect(Box box);
    }
}
