using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    /// <summary>
    /// Adapts the functionality of a <see cref="Coloring"/> rule collection based on the invoking visualization type.
    /// </summary>
    /// <remarks>
    /// Color rules are used in many different visualization types, and different color rule modes end up being more
    /// or less appropriate depending on what kind of visualization you're coloring for.  This class serves as a
    /// "bridge" between the Coloring class itself and the visualization/axis holding those rules.
    /// </remarks>
    internal sealed class ColoringAdapter
    {
        private readonly Coloring rules;

        private readonly ColorAxis axisHost;

        private readonly ColoringCollection tableHost;

        /// <summary>
        /// Initializes a <see cref="ColoringAdapter"/>.
        /// </summary>
        /// <param name="rules">The rules to adapt.</param>
        /// <exception cref="ArgumentException">Thrown when the rules do not have a <see cref="ColorAxis"/> or
        /// <see cref="ColoringCollection"/> ancestor (which indicates they are not associated with a color axis and cannot
        /// be parsed by this class).</exception>
        public ColoringAdapter(Coloring rules)
        {
            this.rules = rules;

            // Both ancestors are looked up, and either one may be null. The constructor fails only
            // when both are missing.
            this.axisHost = rules.Context.GetAncestor<ColorAxis>();
            this.tableHost = rules.Context.GetAncestor<ColoringCollection>();

            if (this.axisHost == null && this.tableHost == null)
                throw new ArgumentException("Neither a ColorAxis nor a ColoringCollection ancestor was found.", "rules");
        }

        /// <summary>
        /// The rules being adapted by this class.
        /// </summary>
        public Coloring Rules
        {
            get { return this.rules; }
        }

        /// <summary>
        /// The first <see cref="ColorAxis"/> associated with the color rules.
        /// </summary>
        /// <remarks>
        /// This might be <c>null</c>, if the color rules are not associated with a color axis (e.g. a bar chart).
        /// </remarks>
        public ColorAxis AxisHost
        {
            get { return this.axisHost; }
        }

        /// <summary>
        /// The first <see cref="ColoringCollection"/> associated with the color rules.
        /// </summary>
        /// <remarks>
        /// This might be <c>null</c>, if the color rules are not associated with a coloring collection (e.g. you have
        /// direct access to the rules without them being loaded into a visualization).
        /// </remarks>
        public ColoringCollection TableHost
        {
            get { return this.tableHost; }
        }

        /// <summary>
        /// Gets whether these rules are hosted by a <see cref="ColorAxis"/>.
        /// </summary>
        public bool HasAxisHost
        {
            get { return this.axisHost != null; }
        }

        /// <summary>
        /// Gets whether these rules are hosted by a custom <see cref="ColoringCollection"/>.
        /// </summary>
        public bool HasTableHost
        {
            get { return this.tableHost != null; }
        }

        /// <summary>
        /// Gets whether these rules support continuous color modes, such
        /// as <see cref="RuleMode.Gradient"/> or <see cref="RuleMode.Segment"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if the rules support continuous color modes; <c>false</c> otherwise.
        /// </value>
        public bool SupportsContinuousColorModes
        {
            get
            {
                // With an axis host, continuous support depends only on the axis state. Without
                // one, string rules are excluded here and categorical rules below.
                if (this.HasAxisHost)
                {
                    // Continuous modes are not available if there is no expression on the color axis or the user selected to show no color.
                    if (string.IsNullOrEmpty(this.AxisHost.Expression) ||
                        this.AxisHost.Expression == "<>")
                        return false;
                    // A discrete axis cannot drive a gradient or segment, whatever the rule type.
                    if (this.AxisHost.AxisMode == AxisMode.Categorical)
                        return false;

                    // Not possible to have continuous axis if it has discrete plot axes (binning or boxplot)
                    if (!this.AxisHost.PlotExpression.IsEmpty &&
                        (this.AxisHost.PlotExpression.AxisExpressions[0].IsBinning ||
                         this.AxisHost.PlotExpression.AxisExpressions[0].IsBinByTimeSpan))
                        return false;

                }
                else if (this.Rules.RuleType == ColorRuleType.String)
                    return false;

                // This check also runs for axis-hosted rules, so categorical rules never report
                // continuous support.
                if (this.Rules.RuleType == ColorRuleType.String)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Gets whether these rules support categorical color modes, such
        /// as <see cref="RuleMode.Categorical"/>.
        /// </summary>
        /// <value>
        /// <c>true</c> if the rules support categorical color modes; <c>false</c> otherwise.
        /// </value>
        public bool SupportsCategoricalColorModes
        {
            get
            {
                if (this.HasAxisHost)
                {
                    // Categorical modes are not available if there is no expression on the color axis or the user selected to show no color.
                    if (string.IsNullOrEmpty(this.AxisHost.Expression) ||
                        this.AxisHost.Expression == "<>")
                        return false;

                    // Not possible to configure categorical color rules for a continuous axis in a line chart.
                    if (this.AxisHost.AxisMode == AxisMode.Continuous)
                    {
                        var plot = this.AxisHost.Context.GetService<IColorRuleVisualization>() as LineChart;
                        if (plot != null)
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Gets the color modes supported by the underlying coloring.
        /// </summary>
        public IList<RuleMode> SupportedColorModes
        {
            get
            {
                var result = new List<RuleMode>();
                bool supportsContinuous = SupportsContinuousColorModes;
                bool supportsCategorical = SupportsCategoricalColorModes;
                // The first mode in each list acts as the preferred default, so continuous-capable
                // rules lead with Gradient, and categorical-only rules lead with Categorical.
                // Fixed is always present, so the list is never empty.
                if (supportsContinuous && supportsCategorical)
                {
                    result.Add(RuleMode.Gradient);
                    result.Add(RuleMode.Segment);
                    result.Add(RuleMode.Fixed);
                    result.Add(RuleMode.Categorical);
                }
                else if (supportsCategorical)
                {
                    result.Add(RuleMode.Categorical);
                    result.Add(RuleMode.Fixed);
                }
                else if (supportsContinuous)
                {
                    result.Add(RuleMode.Gradient);
                    result.Add(RuleMode.Segment);
                    result.Add(RuleMode.Fixed);
                }
                else
                    result.Add(RuleMode.Fixed);

                return result;
            }
        }

        /// <summary>
        /// Presets listed here need extra setup before use, so the web preset list omits them.
        /// </summary>
        private static IEnumerable<ColorSchemeDefinition.PresetType> PresetsWithConfigurationNeeds
        {
            get
            {
                yield return ColorSchemeDefinition.PresetType.ThreePointGradient;
            }
        }

        /// <summary>
        /// Yields one pair per (coloring, preset). Nothing is deduplicated, so callers that need
        /// unique schemes must filter the pairs themselves.
        /// </summary>
        internal static IEnumerable<KeyValuePair<Coloring,  ColorSchemeDefinition>> GetWebAvailablePresetColorSchemes(Visualization visualization)
        {
            // Get all available Colorings for this visualization type.
            var colorings = new List<Coloring>();
            // IConditionalColorAxis is checked first; when it reports no color axis, no colorings
            // are added and the later type checks are not tried.
            IConditionalColorAxis colorAcces = visualization as IConditionalColorAxis;
            if (colorAcces != null)
            {
                if (colorAcces.HasColorAxis)
                    colorings.Add(colorAcces.ColorAxis.Coloring);
            }
            else if (visualization is IColorAxis)
                colorings.Add(((IColorAxis)visualization).ColorAxis.Coloring);
            else if (visualization is HeatMap)
                colorings.AddRange(((HeatMap)visualization).Colorings.Where(c => c.IsDefaultScheme));
            else if (visualization is CrossTablePlot)
                colorings.AddRange(((CrossTablePlot)visualization).Colorings.Where(c => c.IsDefaultScheme));
            else if (visualization is IColorRuleVisualization)
                colorings.AddRange(((IColorRuleVisualization)visualization).GetColoring());

            // Go through all colorings and get available preset color schemes for each.
            // If the same visualization (for example 2 scatter plots in same viz) is reached twice it will return the same schemes twice.
            foreach (Coloring coloring in colorings)
            {
                // This throws ArgumentException if a coloring has neither a ColorAxis nor a
                // ColoringCollection ancestor, which ends the enumeration partway.
                var adapter = new ColoringAdapter(coloring);

                foreach (ColorSchemeDefinition schemeDefinition in ColorSchemeDefinition.PresetSchemes)
                {
                    //  Check if the scheme mode is available for this coloring.
                    if (!adapter.SupportedColorModes.Contains(schemeDefinition.RuleMode))
                        continue;

                    // Skip preset schemes that has configuration needs.
                    if (PresetsWithConfigurationNeeds.Contains(schemeDefinition.SchemePresetType))
                        continue;

                    // No Continues for HeatMaps
                    if (visualization is HeatMap && schemeDefinition.PlotDefault == PlotDefault.Continuous)
                        continue;

                    // Only discrete for HeatMaps
                    if (!(visualization is HeatMap) && schemeDefinition.PlotDefault == PlotDefault.HeatMap)
                        continue;

                    yield return new KeyValuePair<Coloring, ColorSchemeDefinition>(coloring, schemeDefinition);
                }
            }
        }

        // The point of this function is to move all parsing logic for the evaluation style selection into one place.
        // In particular, the same logic must be used in all relevant dialogs.
        internal List<EvaluateColorByOption> GetEvaluateColorByOption()
        {
            var result = new List<EvaluateColorByOption>();

            Coloring rules = this.rules;
            var wrappedColoring = new ColoringAdapter(rules);

            // GetService is called without a null check here, so this method requires the rules to
            // sit under an IColorRuleVisualization; otherwise the property access throws a
            // NullReferenceException.
            bool supportsEvaluateOnColumb = rules.Context.GetService<IColorRuleVisualization>().SupportsRuleEvaluationPerColumn;
            bool supportsEvaluateOnTrellis = rules.Context.GetService<IColorRuleVisualization>().SupportsRuleEvaluationPerTrellis;
            bool crossTable = rules.Context.GetService<IColorRuleVisualization>() is HeatMap || rules.Context.GetService<IColorRuleVisualization>() is CrossTablePlot;
            
            // Discrete axes and string-typed column axes get an empty list, so callers must treat
            // an empty result as "no evaluation choice to offer" rather than as an error.
            if (wrappedColoring.HasAxisHost && wrappedColoring.AxisHost.AxisMode == AxisMode.Categorical)
                return result;
            if (wrappedColoring.HasAxisHost && wrappedColoring.AxisHost.HasColumn && wrappedColoring.AxisHost.DataType == DataType.String)
                return result;

            // A stored per-column or per-trellis flag only counts when the visualization supports
            // it, so a stale flag cannot select an option that is not shown.
            bool evaluateOnColumn = supportsEvaluateOnColumb && rules.EvaluatePerColumn;
            bool evaluateOnTrellis = supportsEvaluateOnTrellis && rules.EvaluatePerTrellis;

            // The "none" option only appears when at least one evaluation style is supported; with
            // neither supported the list stays empty.
            if (supportsEvaluateOnColumb || supportsEvaluateOnTrellis)
            {
                // Exactly one option ends up selected, because the four selected expressions cover
                // the four combinations of evaluateOnColumn and evaluateOnTrellis. For example,
                // column true and trellis false selects only the per-column entry.
                result.Add(new EvaluateColorByOption(Properties.Resources.ColorEvaluateByNone,
                                                   !evaluateOnTrellis && !evaluateOnColumn, false, false));
            }
            if (supportsEvaluateOnColumb)
            {
                // Heat maps and cross tables use different label text for the same per-column
                // meaning.
                result.Add(new EvaluateColorByOption(crossTable ? Properties.Resources.ColorEvaluateByColumnCrossTable : Properties.Resources.ColorEvaluateByColumn,
                                                   !evaluateOnTrellis && evaluateOnColumn, true, false));
            }
            if (supportsEvaluateOnTrellis)
            {
                result.Add(new EvaluateColorByOption(Properties.Resources.ColorEvaluateByTrellis,
                                                   evaluateOnTrellis && !evaluateOnColumn, false, true));
            }
            // The combined option needs both capabilities. If only one is supported and both flags
            // were stored, the masking above has already cleared the unsupported one, so a shown
            // option is still selected.
            if (supportsEvaluateOnColumb && supportsEvaluateOnTrellis)
            {
                result.Add(new EvaluateColorByOption(crossTable ? Properties.Resources.ColorEvaluateByAllCrossTable : Properties.Resources.ColorEvaluateByAll,
                                                   evaluateOnTrellis && evaluateOnColumn, true, true));
            }

            return result;
        }

        internal struct EvaluateColorByOption
        {
            private readonly string text;

            private readonly bool selected;

            private readonly bool perTrellis;

            private readonly bool perColumn;

            /// <summary>
            /// The argument order is (column, trellis), while the fields are assigned trellis
            /// first, so match callers by parameter name, not by field order.
            /// </summary>
            internal EvaluateColorByOption(string text, bool selected, bool column, bool trellis)
            {
                this.text = text;
                this.selected = selected;
                this.perTrellis = trellis;
                this.perColumn = column;
            }

            internal string DisplayText
            {
                get { return this.text; }
            }

            internal bool Selected
            {
                get { return this.selected; }
            }

            internal bool PerTrellis
            {
                get { return this.perTrellis; }
            }

            internal bool PerColumn
            {
                get { return this.perColumn; }
            }

            public override string ToString()
            {
                return this.text;
            }
        }
    }
}
