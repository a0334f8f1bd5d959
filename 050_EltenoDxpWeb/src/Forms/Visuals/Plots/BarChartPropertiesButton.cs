/*
 * Builds the properties panel for a bar chart and keeps it in step with the chart. The outer
 * button only creates a nested properties object bound to the chart. That object registers
 * triggers so the panel refreshes when the chart's layout, sorting or label settings change, or
 * when either axis changes its manual zoom, scaling or formatting. Client callbacks arrive as an
 * identifier plus a string argument; they are parsed and written to the chart, and unknown
 * identifiers go to the base class. The settings bundle uses the same keys as the callback
 * identifiers, so the client can send a value back under the key it read it from.
 */
using System;
using System.Globalization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// The PropertiesButton for the bar chart
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class BarChartPropertiesButton : VisualPropertiesWebControl<BarChart>
    {
        /// <summary>
        /// Initializes the instance.
        /// </summary>
        /// <param name="barChart">The bar chart.</param>
        /// <param name="plotWebViewId">The id of the plot web view.</param>
        public BarChartPropertiesButton(BarChart barChart, Guid plotWebViewId)
            : base(barChart, plotWebViewId, false)
        {
        }
        /// <summary>
        /// Both flags are ignored: every call returns a new properties object bound to the chart
        /// held in Content.
        /// </summary>
        protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
        {
            return new BarChartProperties(this.Content);
        }
        /// <summary>
        /// Panel model for one bar chart; Content is the chart given to the constructor, and every
        /// read and write below goes through it.
        /// </summary>
        private sealed class BarChartProperties : VisualProperties<BarChart>
        {
            public BarChartProperties(BarChart barChart)
                : base(barChart)
            {
                // Add a trigger for events that requires creation of the properties subtrees.
                var propertyTrigger = Trigger.CreatePropertyTrigger(barChart, new[] 
                {
                    BarChart.PropertyNames.Orientation,
                    BarChart.PropertyNames.StackMode,
                    BarChart.PropertyNames.SortedBars,
                    BarChart.PropertyNames.SortSegmentsBySize,
                    BarChart.PropertyNames.ReverseSegmentOrder,
                    BarChart.PropertyNames.LabelVisibility,
                    BarChart.PropertyNames.LabelOrientation,
                    BarChart.PropertyNames.MaxNumberOfLabels,
                    BarChart.PropertyNames.LabelPercentageDecimalDigits,
                    BarChart.PropertyNames.LabelCompleteBar,
                    BarChart.PropertyNames.LabelSegments,
                    BarChart.PropertyNames.SegmentLabelInformationType
                }); 

                // update all controls if manual zoom is changed on either of x or y axis
                var zoomTrigger = Trigger.CreateSubTreeTrigger(barChart, typeof (ScaleAxisBase),
                    new[] {ScaleAxisBase.PropertyNames.ManualZoom, 
                        ScaleAxisBase.PropertyNames.IndividualScaling,
                        ScaleAxisBase.PropertyNames.IndividualScalingMode});

                // Merging the chart-level trigger with the axis subtree trigger lets one handler
                // registration cover both. The subtree trigger watches every ScaleAxisBase under
                // the chart, so the X and Y axes are both covered without listing them.
                var fullPropertyTrigger = Trigger.CreateCompositeTrigger(propertyTrigger, zoomTrigger);

                // HandleUpdates runs when the merged trigger fires, and also when number
                // formatting changes on either the Y or the X axis scale.
                this.AddEventHandler(HandleUpdates, 
                    fullPropertyTrigger, 
                    Content.YAxis.Scale.Formatting.CreateFormattingTrigger(), 
                    Content.XAxis.Scale.Formatting.CreateFormattingTrigger());

                // Each axis tray control is registered under a fixed key and built from the
                // matching axis of the chart passed in.
                this.AddAdditionalControl("XAxis", new AxisTrayWebViewControl(barChart.XAxis));
                this.AddAdditionalControl("YAxis", new AxisTrayWebViewControl(barChart.YAxis));
                this.AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(barChart.ColorAxis));

                // Only the X axis gets a single formatting entry; the Y axis goes through the
                // multiple-scales variant.
                this.AddFormattingSettings("XAxisFormatting", this.Content.XAxis);
                AddMultipleScalesFormattingSettings(this.Content.YAxis);    
            }

            /// <summary>
            /// Error bar setup waits until services are available rather than running in the
            /// constructor, and the base class is given its turn first.
            /// </summary>
            protected override void ServicesAvailable()
            {
                base.ServicesAvailable();
                // The trigger passed is the chart's orientation property trigger, so the error bar
                // settings are tied to the Y axis and refreshed whenever the chart's orientation
                // changes.
                this.ErrorBars(null, this.Content.YAxis, Trigger.CreatePropertyTrigger(this.Content, BarChart.PropertyNames.Orientation));
            }

            /// <summary>
            /// Identifiers are matched ordinally, so the match is case-sensitive. In the TryParse
            /// branches, bad argument text leaves the chart unchanged but still returns true, and
            /// the callback counts as handled.
            /// </summary>
            protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
            {
                if ("StackMode".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    StackMode stackMode;
                    // Enum.TryParse is used without ignoreCase here, so names must match exactly.
                    // It also accepts numeric text such as "7", which succeeds even when no member
                    // has that value.
                    if (Enum.TryParse(arguments, out stackMode))
                    {
                        this.Content.StackMode = stackMode;
                    }
                    return true;
                }
                else if ("Orientation".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    BarChartOrientation orientation;
                    if (Enum.TryParse(arguments, out orientation))
                    {
                        // Orientation is not set directly; the chart's own method both switches it
                        // and applies its related adjustments.
                        this.Content.ChangeOrientationAndPerformHeuristics(orientation);
                    }
                    return true;

                }
                else if ("SortedBars".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool sortedBars;
                    if (Boolean.TryParse(arguments, out sortedBars))
                    {
                        this.Content.SortedBars = sortedBars;
                    }
                    return true;
                }
                else if ("SortSegmentsBySize".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool sortSegmentsBySize;
                    if (Boolean.TryParse(arguments, out sortSegmentsBySize))
                    {
                        this.Content.SortSegmentsBySize = sortSegmentsBySize;
                    }
                    return true;
                }
                else if ("ReverseSegmentOrder".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool reverseSegmentOrder;
                    if (Boolean.TryParse(arguments, out reverseSegmentOrder))
                    {
                        this.Content.ReverseSegmentOrder = reverseSegmentOrder;
                    }
                    return true;
                }
                else if ("XManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool manualZoom;
                    if (Boolean.TryParse(arguments, out manualZoom))
                    {
                        // Manual zoom is set on each axis separately, and both flags are reported
                        // back under XManualZoom and YManualZoom.
                        this.Content.XAxis.ManualZoom = manualZoom;
                    }
                    return true;
                }
                else if ("YManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool manualZoom;
                    if (Boolean.TryParse(arguments, out manualZoom))
                    {
                        this.Content.YAxis.ManualZoom = manualZoom;
                    }
                    return true;
                }
                else if ("ScaleMode".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    ScaleMode scaleMode;
                    if (Enum.TryParse(arguments, out scaleMode))
                    {
                        // The scale mode is applied to the Y axis only, through the helper, and is
                        // read back through the same helper when settings are built.
                        ScaleModeHelper.UpdateScaleMode(Content.YAxis, scaleMode);
                    }
                    return true;
                }
                else if ("LabelVisibility".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    LabelVisibility visibility;
                    if (Enum.TryParse(arguments, out visibility))
                    {
                        this.Content.LabelVisibility = visibility;
                    }
                    return true;
                }
                else if ("LabelOrientation".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    LabelOrientation orientation;
                    if (Enum.TryParse(arguments, out orientation))
                    {
                        this.Content.LabelOrientation = orientation;
                    }
                    return true;
                }
                else if ("LabelCompleteBar".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool val;
                    if (Boolean.TryParse(arguments, out val))
                    {
                        this.Content.LabelCompleteBar = val;
                    }
                    return true;
                }
                else if ("LabelSegments".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool val;
                    if (Boolean.TryParse(arguments, out val))
                    {
                        this.Content.LabelSegments = val;
                    }
                    return true;
                }
                else if ("SegmentLabelInformationType".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    LabelInformationType val;
                    if (Enum.TryParse(arguments, out val))
                    {
                        this.Content.SegmentLabelInformationType = val;
                    }
                    return true;
                }
                else if ("MaxNumberOfLabels".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    // Unlike the TryParse branches, int.Parse throws on bad text instead of
                    // ignoring it. With the invariant culture and the default integer style, "12"
                    // gives 12, while "1,000" throws a FormatException and "99999999999" throws an
                    // OverflowException.
                    this.Content.MaxNumberOfLabels = int.Parse(arguments, CultureInfo.InvariantCulture);
                    return true;                    
                }
                else if ("LabelPercentageDecimalDigits".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    this.Content.LabelPercentageDecimalDigits = int.Parse(arguments, CultureInfo.InvariantCulture);
                    return true;                               
                }
                else if ("EvaluatePerColumn".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    // Boolean.Parse accepts "true" or "false" in any letter case with surrounding
                    // whitespace, and throws on any other text. The value goes to the color axis
                    // coloring rather than to the chart itself.
                    this.Content.ColorAxis.Coloring.EvaluatePerColumn = Boolean.Parse(arguments);
                    return true;
                }
                else if ("EvaluatePerTrellis".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    this.Content.ColorAxis.Coloring.EvaluatePerTrellis = Boolean.Parse(arguments);
                    return true;
                }

                // Any identifier not matched above is handed to the base class, which decides the
                // result.
                return base.ApplyActionCore(callbackIdentifier, arguments);
            }

            /// <summary>
            /// Enum values are sent as their member names via ToString, and Enum.TryParse in
            /// ApplyActionCore reads those names back. Booleans and integers are stored as raw
            /// values. For example, a StackMode is written as its name and returns as the same
            /// string in a "StackMode" callback.
            /// </summary>
            protected override void CreateSettingsCore(JsonBundle bundle)
            {
                bundle["StackMode"] = this.Content.StackMode.ToString();
                bundle["Orientation"] = this.Content.Orientation.ToString();
                bundle["SortedBars"] = this.Content.SortedBars;
                bundle["SortSegmentsBySize"] = this.Content.SortSegmentsBySize;
                bundle["ReverseSegmentOrder"] = this.Content.ReverseSegmentOrder;
                bundle["XManualZoom"] = this.Content.XAxis.ManualZoom;
                bundle["YManualZoom"] = this.Content.YAxis.ManualZoom;
                // The Y axis scale mode is derived through the helper, not read from a single
                // property.
                bundle["ScaleMode"] = ScaleModeHelper.GetScaleMode(Content.YAxis).ToString();
                bundle["LabelVisibility"] = this.Content.LabelVisibility.ToString();
                bundle["LabelOrientation"] = this.Content.LabelOrientation.ToString();
                bundle["LabelCompleteBar"] = this.Content.LabelCompleteBar;
                bundle["LabelSegments"] = this.Content.LabelSegments;
                bundle["SegmentLabelInformationType"] = this.Content.SegmentLabelInformationType.ToString();
                bundle["MaxNumberOfLabels"] = this.Content.MaxNumberOfLabels;
                bundle["LabelPercentageDecimalDigits"] = this.Content.LabelPercentageDecimalDigits;                               
            }
        }
    }
}
