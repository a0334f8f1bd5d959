/*
 * Connects a waterfall chart to the shared properties popout. WaterfallChartPropertiesButton gives
 * the base popout control a nested WaterfallChartProperties panel built from its content. That
 * panel watches chart, axis and formatting properties and routes any change to HandleUpdates, so a
 * visible popout can be refreshed. CreateSettingsCore writes the chart's current state into a
 * JsonBundle under fixed keys, and ApplyActionCore takes client callbacks named mostly after those
 * keys, parses the string argument and writes it back to the chart. Most callbacks ignore an
 * argument that fails to parse but still report the action as handled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Utilities;
using ColorTranslator = Elteno.Dxp.Web.Utilities.ColorTranslator;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots;

/// <summary>
/// Holds one waterfall chart and its web view id; showing, updating and closing the popout are
/// handled by the base class, and this type only chooses which panel to create.
/// </summary>
[DoNotUseOutsideAssembly]
internal sealed class WaterfallChartPropertiesButton : VisualPropertiesWebControl<WaterfallChart>
{
    public WaterfallChartPropertiesButton(WaterfallChart plot, Guid plotWebViewId)
        : base(plot, plotWebViewId)
    {
    }

    /// <summary>
    /// Both flags are ignored and a fresh panel is returned on each call; the base control disposes
    /// the previous panel before adopting the new one, so a panel is never reused across shows.
    /// </summary>
    protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
    {
        return new WaterfallChartProperties(Content);
    }

    /// <summary>
    /// The panel is created when the popout opens and disposed when it closes or is reopened, so
    /// the triggers and controls set up in its constructor belong to one popout session.
    /// </summary>
    private sealed class WaterfallChartProperties : VisualProperties<WaterfallChart>
    {
        public WaterfallChartProperties(WaterfallChart waterfallChart)
            : base(waterfallChart)
        {
            // Groups the chart's own properties that the popout displays; a change to any listed
            // name counts as a settings change.
            var xAxisSettingsChanged = Trigger.CreatePropertyTrigger(waterfallChart,
                WaterfallChart.PropertyNames.Orientation,
                WaterfallChart.PropertyNames.SortBlocksByValue,
                WaterfallChart.PropertyNames.ReverseBlockOrder,
                WaterfallChart.PropertyNames.LabelVisibility,
                WaterfallChart.PropertyNames.LabelOrientation,
                WaterfallChart.PropertyNames.MaxNumberOfLabels,
                WaterfallChart.PropertyNames.LabelRunningTotals,
                WaterfallChart.PropertyNames.LabelBlocks,
                WaterfallChart.PropertyNames.ShowConnectingLines,
                WaterfallChart.PropertyNames.ConnectingLinesColor,
                WaterfallChart.PropertyNames.WaterfallOver,
                WaterfallChart.PropertyNames.TotalBarLevel,
                WaterfallChart.PropertyNames.TotalBarColor,
                WaterfallChart.PropertyNames.RootLevelTotalBarName,
                WaterfallChart.PropertyNames.TotalBarVisibility);


            // Sub-tree triggers take a node type plus property names, here covering zoom and
            // individual scaling settings of ScaleAxisBase nodes under the chart.
            var manualZoomChanged = Trigger.CreateSubTreeTrigger(waterfallChart,
                typeof(ScaleAxisBase),
                ScaleAxisBase.PropertyNames.ManualZoom,
                ScaleAxisBase.PropertyNames.IndividualScaling,
                ScaleAxisBase.PropertyNames.IndividualScalingMode);

            var scaleModeChanged = Trigger.CreateSubTreeTrigger(
                waterfallChart,
                typeof(Axis),
                Axis.PropertyNames.AxisMode);

            var expressionChanged = Trigger.CreateSubTreeTrigger(waterfallChart,
                typeof(Axis),
                Axis.PropertyNames.Expression);

            // Combines the four triggers into one so a single handler registration covers them
            // all.
            var axisChanged = Trigger.CreateCompositeTrigger(new[]
            {
                xAxisSettingsChanged, manualZoomChanged, expressionChanged, scaleModeChanged
            });


            // A change from the composite trigger or from either scale's formatting calls
            // HandleUpdates, which lets the owning control resend settings while the popout is
            // visible.
            AddEventHandler(HandleUpdates,
                axisChanged,
                Content.YAxis.Scale.Formatting.CreateFormattingTrigger(),
                Content.XAxis.Scale.Formatting.CreateFormattingTrigger());

            AddAdditionalControl("XAxis", new AxisTrayWebViewControl(waterfallChart.XAxis));
            AddAdditionalControl("YAxis", new AxisTrayWebViewControl(waterfallChart.YAxis));
            AddAdditionalControl("ColorAxis", new AxisTrayWebViewControl(waterfallChart.ColorAxis));

            AddFormattingSettings("XAxisFormatting", waterfallChart.XAxis);
            AddFormattingSettings("YAxisFormatting", new MultipleScalesFormattingNode(waterfallChart.YAxis));
        }

        /// <summary>
        /// Dispatches on an ordinal, case-sensitive match of the callback name; each name handled
        /// here returns true even when its argument cannot be parsed, and unmatched names go to the
        /// base class.
        /// </summary>
        protected override bool ApplyActionCore(string callbackIdentifier, string? arguments)
        {
            if ("SortBlocksByValue".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // A non-boolean argument leaves the chart unchanged; the other TryParse branches
                // below follow the same pattern.
                if (bool.TryParse(arguments, out var sortBlocks))
                {
                    Content.SortBlocksByValue = sortBlocks;
                }

                return true;
            }

            if ("ReverseBlockOrder".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var reverse))
                {
                    Content.ReverseBlockOrder = reverse;
                }

                return true;
            }

            // Each of the four trellis branches toggles only its own flag and keeps the rest: for
            // example Color|X with true gives Color|X|Panels, and a later false clears just Panels
            // again.
            if ("WaterfallOverTrellisPanels".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var flag))
                {
                    if (flag)
                    {
                        Content.WaterfallOver |= WaterfallOver.Panels;
                    }
                    else
                    {
                        Content.WaterfallOver &= ~WaterfallOver.Panels;
                    }
                }

                return true;
            }

            if ("WaterfallOverTrellisPages".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var flag))
                {
                    if (flag)
                    {
                        Content.WaterfallOver |= WaterfallOver.Pages;
                    }
                    else
                    {
                        Content.WaterfallOver &= ~WaterfallOver.Pages;
                    }
                }

                return true;
            }

            if ("WaterfallOverTrellisRows".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var flag))
                {
                    if (flag)
                    {
                        Content.WaterfallOver |= WaterfallOver.Rows;
                    }
                    else
                    {
                        Content.WaterfallOver &= ~WaterfallOver.Rows;
                    }
                }

                return true;
            }

            if ("WaterfallOverTrellisColumns".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var flag))
                {
                    if (flag)
                    {
                        Content.WaterfallOver |= WaterfallOver.Columns;
                    }
                    else
                    {
                        Content.WaterfallOver &= ~WaterfallOver.Columns;
                    }
                }

                return true;
            }

            if ("ConnectingLinesColor".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                // The alpha of the parsed color is carried into ColorInfo, so a hex string without
                // alpha, such as six hex digits, yields a fully opaque value.
                var color = System.Drawing.ColorTranslator.FromHtml(arguments);
                var c = new ColorInfo(color.R, color.G, color.B, color.A);
                Content.ConnectingLinesColor = c;

                return true;
            }

            // True clears the custom color to null, which CreateSettingsCore reports back as
            // ConnectingLinesColorIsDefault; false sets a fixed opaque color rather than restoring
            // any earlier custom one.
            if ("ConnectingLinesColorIsDefault".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var b))
                {
                    if (b)
                    {
                        Content.ConnectingLinesColor = null;
                    }
                    else
                    {
                        var color = Color.FromArgb(0xFF, 38, 162, 237);
                        Content.ConnectingLinesColor = new ColorInfo(color.R, color.G, color.B, color.A);
                    }
                }

                return true;
            }

            if ("ShowConnectingLines".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var b))
                {
                    Content.ShowConnectingLines = b;
                }

                return true;
            }

            // Parsed the same way as ConnectingLinesColor, but there is no default toggle, so
            // TotalBarColor always receives the parsed color.
            if ("TotalBarColor".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                var color = System.Drawing.ColorTranslator.FromHtml(arguments);
                var c = new ColorInfo(color.R, color.G, color.B, color.A);
                Content.TotalBarColor = c;

                return true;
            }

            // SubTotalBarLevels and TotalBarLevel both write TotalBarLevel; values are 1-based to
            // match the item values built in GetSubTotalBarLevelsBundle.
            if ("SubTotalBarLevels".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (int.TryParse(arguments, out var i))
                {
                    Content.TotalBarLevel = i;
                }

                return true;
            }

            // Switching on always resets to level 1, the first level name, not to a level chosen
            // earlier; CreateSettingsCore reports sub-totals as enabled only when
            // TotalBarVisibility is true and the level is above 0.
            if ("SubTotalsEnabled".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var b))
                {
                    if (b == false)
                    {
                        Content.TotalBarLevel = 0;
                    }
                    else
                    {
                        Content.TotalBarLevel = 1;
                    }
                }

                return true;
            }

            if ("TotalBarVisibility".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var b))
                {
                    Content.TotalBarVisibility = b;
                }

                return true;
            }

            if ("TotalBarLevel".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (int.TryParse(arguments, out var i))
                {
                    Content.TotalBarLevel = i;
                }

                return true;
            }

            // The name is stored with leading and trailing whitespace trimmed.
            if ("RootLevelTotalBarName".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                Content.RootLevelTotalBarName = arguments!.Trim();

                return true;
            }

            // Sets or clears all four trellis flags together and leaves X and Color as they are;
            // ConvertTrellisPartToBool reads the result back as true when any one of them is set.
            if ("WaterfallOverTrellis".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var flag))
                {
                    if (flag)
                    {
                        Content.WaterfallOver |= WaterfallOver.Columns | WaterfallOver.Rows | WaterfallOver.Pages |
                                                 WaterfallOver.Panels;
                    }
                    else
                    {
                        Content.WaterfallOver &= ~(WaterfallOver.Columns | WaterfallOver.Rows | WaterfallOver.Pages |
                                                   WaterfallOver.Panels);
                    }
                }

                return true;
            }

            // Only the exact strings ColorAndX, X and Color change anything: X and Color each
            // clear the other flag, ColorAndX sets both, and trellis flags are untouched. Example:
            // Color|Rows with X gives X|Rows.
            if ("WaterfallOver".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (arguments!.Equals("ColorAndX", StringComparison.Ordinal))
                {
                    Content.WaterfallOver |= WaterfallOver.Color | WaterfallOver.X;
                }

                if (arguments.Equals("X", StringComparison.Ordinal))
                {
                    Content.WaterfallOver &= ~WaterfallOver.Color;
                    Content.WaterfallOver |= WaterfallOver.X;
                }

                if (arguments.Equals("Color", StringComparison.Ordinal))
                {
                    Content.WaterfallOver &= ~WaterfallOver.X;
                    Content.WaterfallOver |= WaterfallOver.Color;
                }

                return true;
            }

            // Enum.TryParse here is case-sensitive and also accepts numeric strings, and the value
            // is applied through ChangeOrientationAndPerformHeuristics rather than a property
            // setter.
            if ("Orientation".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (Enum.TryParse<WaterfallChartOrientation>(arguments, out var orient))
                {
                    Content.ChangeOrientationAndPerformHeuristics(orient);
                }

                return true;
            }

            // The axis is cast to ScaleAxisBase to reach ManualZoom; CreateSettingsCore makes the
            // same casts for both axes, so both must be scale axes.
            if ("XManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var b))
                {
                    ((ScaleAxisBase)Content.XAxis).ManualZoom = b;
                }

                return true;
            }

            if ("YManualZoom".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var b))
                {
                    ((ScaleAxisBase)Content.YAxis).ManualZoom = b;
                }

                return true;
            }

            // Scale mode is written to the Y axis only, and CreateSettingsCore reads it back from
            // the Y axis through the same helper.
            if ("ScaleMode".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (Enum.TryParse<ScaleMode>(arguments, out var scaleMode))
                {
                    ScaleModeHelper.UpdateScaleMode(Content.YAxis,
                        scaleMode);
                }

                return true;
            }

            if ("LabelVisibility".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (Enum.TryParse<LabelVisibility>(arguments, out var reverse))
                {
                    Content.LabelVisibility = reverse;
                }

                return true;
            }

            if ("LabelOrientation".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (Enum.TryParse<LabelOrientation>(arguments, out var orientation))
                {
                    Content.LabelOrientation = orientation;
                }

                return true;
            }

            if ("LabelRunningTotals".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var comb))
                {
                    Content.LabelRunningTotals = comb;
                }

                return true;
            }

            if ("LabelBlocks".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                if (bool.TryParse(arguments, out var comb))
                {
                    Content.LabelBlocks = comb;
                }

                return true;
            }

            // These two use bool.Parse, so an argument that is not a boolean throws instead of
            // being ignored as in the TryParse branches.
            if ("EvaluatePerColumn".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                Content.ColorAxis.Coloring.EvaluatePerColumn = bool.Parse(arguments!);
                return true;
            }

            if ("EvaluatePerTrellis".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                Content.ColorAxis.Coloring.EvaluatePerTrellis = bool.Parse(arguments!);
                return true;
            }

            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        /// <summary>
        /// Writes the chart's current state under the keys the callbacks above use, so the client
        /// can show current values; some flags are sent as the strings true and false rather than
        /// JSON booleans.
        /// </summary>
        protected override void CreateSettingsCore(JsonBundle bundle)
        {
            bundle["Orientation"] = Content.Orientation.ToString();
            bundle["SortBlocksByValue"] = Content.SortBlocksByValue;
            bundle["ReverseBlockOrder"] = Content.ReverseBlockOrder;
            bundle["XManualZoom"] = ((ScaleAxisBase)Content.XAxis).ManualZoom;
            bundle["YManualZoom"] = ((ScaleAxisBase)Content.YAxis).ManualZoom;
            bundle["ScaleMode"] = ScaleModeHelper.GetScaleMode(Content.YAxis).ToString();
            bundle["LabelVisibility"] = Content.LabelVisibility.ToString();
            bundle["LabelOrientation"] = Content.LabelOrientation.ToString();
            bundle["LabelRunningTotals"] = Content.LabelRunningTotals;
            bundle["LabelBlocks"] = Content.LabelBlocks;
            // WaterfallOver is split in two: the X and Color part becomes one of three strings,
            // and the trellis part becomes one overall bool plus one bool per trellis flag.
            bundle["WaterfallOver"] = ConvertNonTrellisPartToString(Content.WaterfallOver);
            bundle["WaterfallOverTrellis"] = ConvertTrellisPartToBool(Content.WaterfallOver);
            bundle["WaterfallOverTrellisPanels"] = Content.WaterfallOver.HasFlag(WaterfallOver.Panels);
            bundle["WaterfallOverTrellisPages"] = Content.WaterfallOver.HasFlag(WaterfallOver.Pages);
            bundle["WaterfallOverTrellisRows"] = Content.WaterfallOver.HasFlag(WaterfallOver.Rows);
            bundle["WaterfallOverTrellisColumns"] = Content.WaterfallOver.HasFlag(WaterfallOver.Columns);
            bundle["TotalBarLevel"] = Content.TotalBarLevel;
            // Sent as a string; for example visibility true with level 2 gives true, while level 0
            // gives false whatever the visibility.
            bundle["SubTotalsEnabled"] = Content.TotalBarVisibility && Content.TotalBarLevel > 0 ? "true" : "false";
            bundle["RootLevelTotalBarName"] = Content.RootLevelTotalBarName;
            bundle["TotalBarColor"] = ColorTranslator.ConvertToJavaScriptColor(Content.TotalBarColor.ToColor());
            bundle["TotalBarVisibility"] = Content.TotalBarVisibility;
            bundle["SubTotalBarLevels"] = GetSubTotalBarLevelsBundle();
            bundle["ShowConnectingLines"] = Content.ShowConnectingLines;
            // Also a string; when no custom color is set, Color.Empty is converted for
            // ConnectingLinesColor.
            bundle["ConnectingLinesColorIsDefault"] = Content.ConnectingLinesColor.HasValue ? "false" : "true";
            var color = Content.ConnectingLinesColor.HasValue ? Content.ConnectingLinesColor.Value.ToColor() : Color.Empty;
            bundle["ConnectingLinesColor"] = ColorTranslator.ConvertToJavaScriptColor(color);
            // These two values are only reported to the client; no callback in this panel writes
            // them.
            bundle["ColorAxisIsContinuous"] = Content.ColorAxis.PlotExpression.IsContinuous;
            bundle["IsTrellising"] = Content.Trellis.IsTrellising;
        }

        /// <summary>
        /// True when any of the four trellis flags is set, for example Rows alone; X and Color are
        /// masked out.
        /// </summary>
        private static bool ConvertTrellisPartToBool(WaterfallOver waterfallOver)
        {
            return (waterfallOver & (WaterfallOver.Columns | WaterfallOver.Rows | WaterfallOver.Pages |
                                     WaterfallOver.Panels)) != 0;
        }

        /// <summary>
        /// Both flags give ColorAndX and one flag gives its own name; with neither set it also
        /// falls back to ColorAndX, and sending that string back through the WaterfallOver callback
        /// would set both flags.
        /// </summary>
        private static string ConvertNonTrellisPartToString(WaterfallOver waterfallOver)
        {
            if (waterfallOver.HasFlag(WaterfallOver.X) &&
                waterfallOver.HasFlag(WaterfallOver.Color))
            {
                return "ColorAndX";
            }

            if (waterfallOver.HasFlag(WaterfallOver.Color))
            {
                return "Color";
            }

            if (waterfallOver.HasFlag(WaterfallOver.X))
            {
                return "X";
            }

            return "ColorAndX";
        }

        private JsonBundle GetSubTotalBarLevelsBundle()
        {
            var subTotalBarLevels = new JsonBundle();
            var levels = new List<JsonBundle>();
            subTotalBarLevels["items"] = levels;

            // Level names are numbered in enumeration order starting at 1; for example with names
            // A and B and TotalBarLevel 2, B is marked checked.
            var names = Content.GetLevelNames(out _);

            var lvl = 1;
            foreach (KeyValuePair<string, int> keyValuePair in names)
            {
                levels.Add(new JsonBundle
                {
                    { "text", keyValuePair.Key }, { "value", lvl }, { "enabled", true }, { "checked", lvl == Content.TotalBarLevel }
                });
                lvl++;
            }

            // Picks the text of the checked item; none is checked when TotalBarLevel is 0 or
            // larger than the number of names.
            var chosenOne = levels.Where(jb => jb.GetBool("checked", false))
                .Select(jb => jb.GetString("text", null)).FirstOrDefault();

            // With no checked item the first name is shown, and with no names at all a localized
            // text saying no level is chosen; levels is built from names, so First cannot run on
            // an empty list.
            subTotalBarLevels["text"] = names.Any() ? chosenOne ?? levels.First()["text"] :  WebControlResources.WaterfallChartPropertiesButton_NoHierarchyLevelChosenForSubTotalBars;

            return subTotalBarLevels;
        }
    }
}
