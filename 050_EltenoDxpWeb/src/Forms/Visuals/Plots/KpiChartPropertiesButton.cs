/*
 * Drives the KPI chart properties popout, switching between chart-level settings and the settings
 * of one KPI in the chart's collection. The selection lives in selectedItemIndex, a one-based
 * position where 0 means the chart itself. InitializePropertiesCore turns that selection into a
 * KpiChartProperties or KpiVisualizationProperties object, and CreateSettingsCore sends it to the
 * client with the item list. Client callbacks in ApplyActionCore select, add, remove or move KPIs,
 * keep selectedItemIndex pointing at the same KPI, and then call HandleUpdates. When the popout
 * opens context-sensitively, the KPI last right-clicked in the chart web control overrides the
 * stored selection.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.Visuals.Miniatures;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Json;
    using Elteno.Dxp.Web.Controls;

    /// <summary>
    /// Web page Kpi Chart Properties done js style
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class KpiChartPropertiesButton : VisualPropertiesWebControl<KpiChart>
    {
        /// <summary>
        /// Supplies LastRightClickedKpi, which preselects a KPI when the popout is opened from a
        /// right click.
        /// </summary>
        private readonly KpiChartWebControl kpiChartWebControl;
        private readonly KpiChart kpiChart;
        /// <summary>
        /// Difference between a zero-based collection index and the one-based selectedItemIndex.
        /// </summary>
        private const int OffsetIndex = 1;

        /// <summary>
        /// 0 selects the chart-level properties and N selects collection item N-1; values past the
        /// end are clamped when properties are initialized.
        /// </summary>
        private int selectedItemIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="KpiChartPropertiesButton"/> class.
        /// </summary>
        /// <param name="kpiChart">The source control</param>
        /// <param name="plotWebViewId">The associated plot's id</param>
        /// <param name="kpiChartWebControl">The web control presenting this Chart</param>
        public KpiChartPropertiesButton(KpiChart kpiChart, Guid plotWebViewId, KpiChartWebControl kpiChartWebControl)
            : base(kpiChart, plotWebViewId, false)
        {
            this.kpiChart = kpiChart;
            this.kpiChartWebControl = kpiChartWebControl;
            // Any change to the collection's items re-runs HandleUpdates, so the popout's item
            // list stays current.
            var kpiTrigger = Trigger.CreatePropertyTrigger(kpiChart.KpiCollection, KpiCollection.PropertyNames.Items);
            this.EventManager.AddEventHandler(this.HandleUpdates, kpiTrigger);
        }

        /// <summary>
        /// Initilialize the Visual Properties.
        /// </summary>
        protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
        {
            var right = this.kpiChartWebControl.LastRightClickedKpi;
            // Only a context-sensitive opening with a known right-clicked KPI overrides the stored
            // selection.
            if (openingPopout && contextSensitive && right != null)
            {
                // Selection is stored one-based so that 0 can mean the chart-level properties;
                // item N of the collection is selectedItemIndex N+1. If the right-clicked KPI is
                // not found, IndexOf gives -1 and the index becomes 0, so the chart-level
                // properties are shown.
                this.selectedItemIndex = 1 + this.kpiChart.KpiCollection.IndexOf(right);
                if (this.selectedItemIndex > 0)
                {
                    var currentContent = this.Content.KpiCollection[this.selectedItemIndex - 1];
                    return new KpiVisualizationProperties(currentContent.Visualization, currentContent);
                }
            }

            // Falls back to chart-level properties when nothing is selected or the chart has no
            // KPIs. Resetting the index here drops a stale value left over from a collection that
            // is now empty.
            if (this.selectedItemIndex == 0 || this.Content.KpiCollection.Count == 0)
            {
                this.selectedItemIndex = 0;
                return new KpiChartProperties(this.Content);
            }

            // A stale index past the end is clamped to the last KPI. With 3 KPIs and
            // selectedItemIndex 5, 5-1=4 is not below 3, so the index becomes 3 and collection
            // item 2 is shown.
            if (this.selectedItemIndex - 1 >= this.Content.KpiCollection.Count)
            {
                this.selectedItemIndex = this.Content.KpiCollection.Count;
            }

            var content = this.Content.KpiCollection[this.selectedItemIndex - 1];
            return new KpiVisualizationProperties(content.Visualization, content);
        }

        /// <summary>
        /// Do change
        /// </summary>
        /// <param name="callbackIdentifier">The callback identifier</param>
        /// <param name="arguments">The arguments</param>
        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            if ("PropertiesItemChanged".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // The argument is the client's one-based selection in the same numbering as
                // selectedItemIndex; Convert.ToInt32 throws FormatException on non-numeric text.
                int newSelectedItemIndex = Convert.ToInt32(arguments, CultureInfo.InvariantCulture);
                // Reselecting the current item is acknowledged without rebuilding anything.
                if (this.selectedItemIndex == newSelectedItemIndex)
                {
                    return true;
                }

                // A selection past the end is ignored: with 2 KPIs, index 3 gives 2 <= 2, so the
                // method returns with nothing changed.
                if (newSelectedItemIndex > 0 && this.Content.KpiCollection.Count <= newSelectedItemIndex - 1)
                {
                    return true;
                }

                // The new index is stored before ClearProperties and HandleUpdates, so the update
                // runs against the new selection.
                this.selectedItemIndex = newSelectedItemIndex;
                this.ClearProperties();
                this.HandleUpdates();
                return true;
            }

            if ("AddItem".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var count = this.Content.KpiCollection.Count;
                // InsertNew at Count appends a KPI and the selection moves to it. With 2 KPIs, for
                // example, the new item sits at position 2 and selectedItemIndex becomes 3.
                this.Content.KpiCollection.InsertNew(count);
                this.selectedItemIndex = count + OffsetIndex;
                this.ClearProperties();
                this.HandleUpdates();
                return true;
            }
            if ("RemoveItem".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // The argument is a zero-based collection index. GetItemIndex makes it one-based
                // so it can be compared with selectedItemIndex, and subtracting OffsetIndex
                // recovers the collection index.
                int itemIndex = GetItemIndex(Convert.ToInt32(arguments, CultureInfo.InvariantCulture));
                var index = itemIndex - OffsetIndex;
                // Out-of-range removals are acknowledged but change nothing.
                if (index < 0 || index >= this.Content.KpiCollection.Count)
                {
                    return true;
                }

                // Removing the selected KPI selects the one before it, or the chart level when the
                // first KPI is removed.
                if (itemIndex == this.selectedItemIndex)
                {
                    this.ClearProperties();
                    this.selectedItemIndex--;
                }
                else if (this.selectedItemIndex > itemIndex)
                {
                    // A selection after the removed KPI shifts down by one to stay on the same
                    // KPI. If selected is 3 and collection index 0 (itemIndex 1) is removed,
                    // selected becomes 2, which after RemoveAt(0) is still the same KPI.
                    this.selectedItemIndex--;
                }

                // The selection is adjusted before the removal, so the index is already consistent
                // if the Items trigger registered in the constructor reacts to this change.
                this.Content.KpiCollection.RemoveAt(index);
                this.HandleUpdates();
                return true;
            }
            if ("MoveItem".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // The arguments are a JSON object with zero-based fromIndex and toIndex.
                var args = JsonBundle.Deserialize(arguments);
                // Calling GetItemIndex and then subtracting OffsetIndex leaves the zero-based
                // value unchanged; Convert.ToInt16 limits both indices to the short range.
                var from = GetItemIndex(Convert.ToInt16(args["fromIndex"], CultureInfo.InvariantCulture)) - OffsetIndex;
                var to = GetItemIndex(Convert.ToInt16(args["toIndex"], CultureInfo.InvariantCulture)) - OffsetIndex;
                this.Content.KpiCollection.Move(from, to);
                // After the move, the moved KPI's visualization becomes the chart's active KPI.
                this.kpiChart.ActiveKpi = this.kpiChart.KpiCollection[to].Visualization;
                // If the selected KPI itself moved, the selection follows it to its new position.
                if (from == this.selectedItemIndex - OffsetIndex)
                {
                    this.selectedItemIndex = to + OffsetIndex;
                }
                else if (from < this.selectedItemIndex - OffsetIndex && to >= this.selectedItemIndex - OffsetIndex)
                {
                    // Moving a KPI from before the selected one to a position at or after it
                    // shifts the selection left. For [A,B,C] with B selected (2), moving 0 to 2
                    // gives [B,C,A], and the selection becomes 1.
                    this.selectedItemIndex--;
                }
                else if (from > to && from > this.selectedItemIndex - OffsetIndex && to <= this.selectedItemIndex - OffsetIndex)
                {
                    // Moving a KPI from after the selected one to a position at or before it
                    // shifts the selection right. Moving 2 to 0 in [A,B,C] gives [C,A,B], so B's
                    // selection goes from 2 to 3. With the chart level selected (0), none of these
                    // branches match.
                    this.selectedItemIndex++;
                }

                this.HandleUpdates();
                return true;
            }

            // Unrecognised callbacks go to the base class.
            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        protected override void CreateSettingsCore(JsonBundle bundle, bool openingPopout, bool createContextSensitiveSettings)
        {
            var right = this.kpiChartWebControl.LastRightClickedKpi;
            // Repeats the right-click resolution from InitializePropertiesCore so the index sent
            // to the client matches the properties shown; a right-clicked KPI that is not in the
            // collection yields 0.
            if (openingPopout && createContextSensitiveSettings && right != null)
            {
                this.selectedItemIndex = 1 + this.kpiChart.KpiCollection.IndexOf(right);
            }
            
            bundle["selectedItemIndex"] = this.selectedItemIndex;
            // -1 marks a chart-level selection; otherwise this is the selected KPI's hash code,
            // which matches one of the value entries in items.
            bundle["selectedItemHash"] = this.selectedItemIndex > 0 ? this.Content.KpiCollection.ElementAt(this.selectedItemIndex - 1).GetHashCode() : -1;
            bundle["hashCode"] = this.Content.GetHashCode();

            // Each KPI is listed in collection order, with its hash code as value and its title as
            // text.
            bundle["items"] = this.Content.KpiCollection.Select(kpiViz => new { value = kpiViz.GetHashCode(), text = kpiViz.Title }).ToArray();

            // generalTitle is sent only when the chart has a visual.
            if (this.Content.Visual != null)
            {
                bundle["generalTitle"] = this.Content.Visual.Title;
            }

            // The popout's visibility and icon controls are turned off, and its add and remove
            // controls get KPI-specific texts.
            bundle["visibilityEnabled"] = false;
            bundle["iconEnabled"] = false;
            bundle["addNewItemButtonText"] = WebControlResources.PropertiesPopoutAddNewKpi;
            bundle["addNewItemButtonClass"] = "addMapLayerButton";
            bundle["removeTooltip"] = WebControlResources.PropertiesPopoutRemoveKpi;
        }

        /// <summary>
        /// Converts a zero-based collection index to the one-based selection numbering, so 0
        /// becomes 1.
        /// </summary>
        private static int GetItemIndex(int layerIndex)
        {
            return layerIndex + OffsetIndex;
        }

        #region class KpiChartProperties

        /// <summary>
        /// Chart-level properties covering tile layout, spacing, KPI titles and sort mode for the
        /// whole KPI chart.
        /// </summary>
        private sealed class KpiChartProperties : VisualProperties<KpiChart>
        {
            private KpiChart kpiChart;

            /// <summary>
            /// Initializes a new instance of the <see cref="KpiChartProperties"/> class.
            /// </summary>
            /// <param name="kpiChart">The associated <see cref="KpiChart"/></param>
            public KpiChartProperties(KpiChart kpiChart)
                : base(kpiChart)
            {
                this.kpiChart = kpiChart;

                // Only PreferredTileWidth and SortMode changes on the chart trigger HandleUpdates
                // from here.
                var propertyTrigger = Trigger.CreatePropertyTrigger(this.kpiChart, KpiChart.PropertyNames.PreferredTileWidth, KpiChart.PropertyNames.SortMode);
                this.AddEventHandler(this.HandleUpdates, propertyTrigger);
            }

            /// <summary>
            /// <c>true</c> if you can add color rules and <c>false</c> otherwise
            /// </summary>
            protected override bool EnableAddColorRules
            {
                get
                {
                    // Adding color rules is turned off at the chart level.
                    return false;
                }
            }

            protected override bool EnableMultipleColorScales
            {
                get
                {
                    // Multiple color scales are turned off at the chart level.
                    return false;
                }
            }

            /// <summary>
            /// Do change
            /// </summary>
            /// <param name="callbackIdentifier">The callback identifier</param>
            /// <param name="arguments">The arguments</param>
            protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
            {
                // Each branch parses the argument with the invariant culture and writes one chart
                // property. int.Parse and bool.Parse throw on malformed text, and bool.Parse
                // accepts true or false in any letter case.
                if ("PreferredTileWidth".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    int prefferedIntTileWidth = int.Parse(arguments, CultureInfo.InvariantCulture);
                    this.kpiChart.PreferredIntTileWidth = prefferedIntTileWidth;
                    return true;
                }

                if ("GroupSpacing".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    int groupSpacing = int.Parse(arguments, CultureInfo.InvariantCulture);
                    this.kpiChart.AdditionalSpacingBetweenKpis = groupSpacing;
                    return true;
                }

                if ("PerRow".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    int tilesPerRow = int.Parse(arguments, CultureInfo.InvariantCulture);
                    this.kpiChart.MinTilesPerRow = tilesPerRow;
                    return true;
                }

                if ("MinVisibleTiles".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    int visibleTiles = int.Parse(arguments, CultureInfo.InvariantCulture);
                    this.kpiChart.MinVisibleTiles = visibleTiles;
                    return true;
                }

                if ("NewRowPerKpi".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool newRow = bool.Parse(arguments);
                    this.kpiChart.NewRowPerKpi = newRow;
                    return true;
                }

                if ("ShowTitle".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool showTitle = bool.Parse(arguments);
                    this.kpiChart.ShowTitlesForKpis = showTitle;
                    return true;
                }

                // Other identifiers, SortMode among them, fall through to the base class.
                return base.ApplyActionCore(callbackIdentifier, arguments);
            }

            protected override void CreateSettingsCore(JsonBundle bundle)
            {
                // The keys match the callback identifiers in ApplyActionCore, so a changed value
                // can come back under the same name; SortMode is sent as its enum name.
                bundle["SortMode"] = this.kpiChart.SortMode.ToString();
                bundle["PreferredTileWidth"] = this.kpiChart.PreferredIntTileWidth;
                bundle["PerRow"] = this.kpiChart.MinTilesPerRow;
                bundle["MinVisibleTiles"] = this.kpiChart.MinVisibleTiles;
                bundle["NewRowPerKpi"] = this.kpiChart.NewRowPerKpi;
                bundle["GroupSpacing"] = this.kpiChart.AdditionalSpacingBetweenKpis;
                bundle["ShowTitle"] = this.kpiChart.ShowTitlesForKpis;
            }
        }

        #endregion

        #region class KpiVisualizationProperties

        /// <summary>
        /// Properties of a single KPI: Content is the KPI's visualization, while kpiContent holds
        /// the KpiContent entry that carries the title expression.
        /// </summary>
        private sealed class KpiVisualizationProperties : VisualProperties<KpiVisualization>
        {
            private readonly KpiContent kpiContent;

            /// <summary>
            /// Initializes a new instance of the <see cref="KpiVisualizationProperties"/> class.
            /// </summary>
            /// <param name="kpiVisualization">The associated <see cref="KpiVisualization"/></param>
            /// <param name="kpiContent">The associated <see cref="KpiContent"/></param>
            public KpiVisualizationProperties(KpiVisualization kpiVisualization, KpiContent kpiContent)
                : base(kpiVisualization)
            {
                this.kpiContent = kpiContent;
                var titleTrigger = ((IVisual)kpiContent).GetTitleTrigger();
                var sparklineTrigger = Trigger.CreatePropertyTrigger(kpiVisualization, KpiVisualization.PropertyNames.ShowSparkline,KpiVisualization.PropertyNames.IncludeOrigin, KpiVisualization.PropertyNames.ShowSparklineScale, KpiVisualization.PropertyNames.ShowXLabelInTile);
                var individualScalingTrigger = Trigger.CreatePropertyTrigger(kpiVisualization.YAxis, SparklineYAxisBase.PropertyNames.IndividualScaling);
                var visualizationAppearanceTrigger = kpiVisualization.AppearanceTrigger;

                // A change to appearance, the sparkline flags, individual scaling, the data
                // configuration, the Y or comparative axis formatting, or the title re-runs
                // HandleUpdates.
                var trigger = Trigger.CreateCompositeTrigger(visualizationAppearanceTrigger, sparklineTrigger, individualScalingTrigger, Trigger.CreatePropertyTrigger(kpiVisualization, Visualization.PropertyNames.DataConfiguration), kpiVisualization.YAxis.Formatting.CreateFormattingTrigger(), kpiVisualization.ComparativeAxis.Formatting.CreateFormattingTrigger(), titleTrigger);

                this.AddEventHandler(this.HandleUpdates, trigger);
                // Each axis, including the sort column, gets its own tray control under a fixed
                // key, and the Y and comparative axes also get formatting settings.
                this.AddAdditionalControl("XAxis", new AxisTrayWebViewControl(kpiVisualization.XAxis));
                this.AddAdditionalControl("YAxis", new AxisTrayWebViewControl(kpiVisualization.YAxis));
                this.AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(kpiVisualization.ColorAxis));
                this.AddAdditionalControl("TileAxis", new AxisTrayWebViewControl(kpiVisualization.TileAxis));
                this.AddAdditionalControl("ComparativeAxis", new AxisTrayWebViewControl(kpiVisualization.ComparativeAxis));
                this.AddAdditionalControl("SortColumn", new AxisTrayWebViewControl(kpiVisualization.SortColumn));
                this.AddFormattingSettings("YAxisFormatting", kpiVisualization.YAxis);
                this.AddFormattingSettings("ComparativeAxisFormatting", kpiVisualization.ComparativeAxis);
            }

            /// <summary>
            /// <c>true</c> if multiple color scales are allowed and <c>false</c> otherwise
            /// </summary>
            protected override bool EnableMultipleColorScales
            {
                get
                {
                    // Multiple color scales are disabled for individual KPIs.
                    return false;
                }
            }

            /// <summary>
            /// Do change
            /// </summary>
            /// <param name="callbackIdentifier">The callback identifier</param>
            /// <param name="arguments">The arguments</param>
            protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
            {
                // Boolean callbacks use TryParse, so unparsable text leaves the property
                // unchanged, but the action still counts as handled.
                if ("ShowTimeLableInTile".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool result;
                    if (bool.TryParse(arguments, out result))
                    {
                        this.Content.ShowXLabelInTile = result;
                    }

                    return true;
                }
                if ("TitleExpression".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                        // The title expression is stored exactly as sent.
                        this.kpiContent.TitleExpression = arguments;
                    return true;
                }

                if ("ShowSparkline".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool result;
                    if (bool.TryParse(arguments, out result))
                    {
                        this.Content.ShowSparkline = result;
                    }

                    return true;
                }

                if ("ShowSparklineScale".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool result;
                    if (bool.TryParse(arguments, out result))
                    {
                        this.Content.ShowSparklineScale = result;
                    }

                    return true;
                }

                if ("IncludeSparklineOrigin".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool result;
                    if (bool.TryParse(arguments, out result))
                    {
                        this.Content.IncludeOrigin = result;
                    }

                    return true;
                }

                if ("IndividualSparklineScaling".Equals(callbackIdentifier, StringComparison.Ordinal))
                {
                    bool result;
                    if (bool.TryParse(arguments, out result))
                    {
                        this.Content.YAxis.IndividualScaling = result;
                    }

                    return true;
                }

                // Unrecognised identifiers go to the base class.
                return base.ApplyActionCore(callbackIdentifier, arguments);
            }

            protected override void CreateSettingsCore(JsonBundle bundle)
            {
                // The keys match the callback identifiers above, including the ShowTimeLableInTile
                // spelling, which maps to ShowXLabelInTile.
                bundle["TitleExpression"] = this.kpiContent.TitleExpression;
                bundle["ShowSparkline"] = this.Content.ShowSparkline;
                bundle["ShowSparklineScale"] = this.Content.ShowSparklineScale;
                bundle["IncludeSparklineOrigin"] = this.Content.IncludeOrigin;
                // IndividualSparklineScaling is sent as the string "true" or "false", unlike the
                // other flags, which go out as booleans.
                bundle["IndividualSparklineScaling"] = this.Content.YAxis.IndividualScaling ? "true" : "false";
                bundle["ShowTimeLableInTile"] = this.Content.ShowXLabelInTile;
            }
        }

        #endregion
    }
}
