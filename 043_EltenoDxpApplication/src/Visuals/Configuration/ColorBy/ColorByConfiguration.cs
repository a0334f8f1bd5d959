/*
 * Reads and writes the color-by settings of a visualization's color axis, exchanging them as
 * ColorBySettings with colors as HTML strings. Get builds a snapshot of the axis: whether an
 * expression is set, the axis mode, the color method mapped from the rule mode, continuous
 * breakpoints, categorical colors and conditional rules, each tagged with a merge key. Set applies
 * a returned settings object in one of two ways. It either copies every coloring rule from another
 * visual on the active page, or it switches the color method and then edits breakpoints and rules
 * by matching merge keys. Both methods rebuild merge keys with a fresh MergeKeyGenerator in
 * collection order, so a key sent out by Get finds the same item in Set as long as the items keep
 * the same order and values in between.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using IntervalMode = Elteno.Dxp.Application.Visuals.ConditionalColoring.IntervalMode;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.ColorBy
{
    /// <summary>
    /// Get and GetSearchStrings read the visualization passed to them, while GetAxes,
    /// GetOnChangeTrigger and Set work on the visualization given at construction.
    /// </summary>
    internal class ColorByConfiguration : ConfigurableProperty<Visualization, ColorBySettings>
    {
        private readonly Visualization visualization;

        public override PropertyInvariantName InvariantName => PropertyInvariantName.ColorBy;

        private ColorByConfiguration(Visualization visualization)
            : base(visualization)
        {
            this.visualization = visualization;
        }

        /// <summary>
        /// The constructor is private, so instances are created only through this factory.
        /// </summary>
        internal static ColorByConfiguration Create(Visualization visualization)
        {
            return new ColorByConfiguration(visualization);
        }

        public override ColorBySettings Get(Visualization visualization)
        {
            // The cast throws InvalidCastException for a visualization that does not implement
            // IColorAxis, and the same holds for every other cast below.
            ColorAxis colorAxis = ((IColorAxis)visualization).ColorAxis;
            bool hasExpression = !colorAxis.PlotExpression.IsEmpty;
            RuleMode colorMethod = colorAxis.Coloring.RuleMode;
            // GetBreakpoints returns null when there is no continuous rule or its result has no
            // color values, so Colors is then omitted from the JSON.
            ColorBreakpoint[] colorBreakpoints = GetBreakpoints(colorAxis.Coloring.GetContinuousColorRule());
            CategoricalColor[] categoricalColors = GetCategoricalColors(colorAxis);

            HighlightRuleSettings[] rules = GetRules(colorAxis.Coloring);

            // hasExpression fills the IsConfigured slot. VisualId is null when the visualization
            // has no Visual.
            return new ColorBySettings(new IgnoreObjectValueType<Guid>(visualization.Visual?.Id), hasExpression,
                colorAxis.AxisMode, ToColorMethod(colorMethod), colorBreakpoints, rules, categoricalColors, colorAxis.Expression);
        }

        public override Dictionary<AxisTrayKey, Axis> GetAxes()
        {
            // The only entry maps the card header tray to the color axis.
            return new Dictionary<AxisTrayKey, Axis>
            {
                { AxisTrayKey.CardHeader, ((IColorAxis)visualization).ColorAxis }
            };
        }

        public override Trigger GetOnChangeTrigger()
        {
            return ((IColorAxis)visualization).ColorAxis.Coloring.PropertyPageAppearanceTrigger;
        }

        /// <summary>
        /// The axis expression is taken from the snapshot, so searching matches the expression as
        /// well as the fixed panel labels.
        /// </summary>
        public override IEnumerable<string> GetSearchStrings(Visualization modelSnapshot)
        {
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
            yield return Resources.VisualizationPropertiesPanel_ColorByHeader;
            yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;

            var binding = ((IColorAxis)modelSnapshot).ColorAxis;
            yield return binding.Expression;
        }

        public override (ColorBySettings, bool) Set(ColorBySettings settings)
        {
            ColorAxis colorOnCategory = ((IColorAxis)visualization).ColorAxis;

            // A null expression leaves the axis expression unchanged. This runs before either
            // branch below, so it also applies when the copy path returns early.
            if (settings.AxisExpression != null)
            {
                colorOnCategory.Expression = settings.AxisExpression;
            }

            var visual = visualization.Visual;
            // This path is taken only when the settings name a visual other than this one. If this
            // visualization has no Visual, the settings are applied locally instead.
            if (settings.VisualId.Value is { } guid && visual != null && guid != visual.Id)
            {
                // With no active page the result is null. With an active page, First throws
                // InvalidOperationException when no visual there has the id.
                Visualization? sourceVisualization = visualization.GetService<PageManager>().ActivePage?.Visuals.First(vis => vis.Id == settings.VisualId.Value!.Value).As<Visualization>();
                if (!(sourceVisualization is IColorAxis source))
                {
                    // Nothing is copied when no source visual is found, but an expression set
                    // above stays set.
                    return (settings, false);
                }

                // The whole coloring is replaced with copies of the source's rules. ColorMethod,
                // Colors and Rules in the settings are ignored on this path.
                colorOnCategory.Coloring.Clear();
                foreach (var rule in source.ColorAxis.Coloring)
                {
                    colorOnCategory.Coloring.Add(rule.Copy());
                }
            }
            else
            {
                // The method is switched only when it differs from the current one. The switch
                // runs before the breakpoint and rule edits, so those edits act on the coloring it
                // leaves behind.
                if (settings.ColorMethod is { } colorMethod && colorMethod != ToColorMethod(colorOnCategory.Coloring.RuleMode))
                {
                    SetColorMethod(colorOnCategory, colorMethod!);
                }

                if (settings.Colors != null)
                {
                    SetColorBreakpoints(settings, colorOnCategory);
                }

                if (settings.Rules != null)
                {
                    SetRules(settings, colorOnCategory);
                }
            }

            // The second element is false on every path.
            return (settings, false);
        }

        /// <summary>
        /// Makes names unique within one generator by appending a counter suffix to repeats.
        /// Example: GenerateName("x") three times gives "x", then "x-2", then "x-2-3", because the
        /// suffix is appended to the already-suffixed name while the loop runs.
        /// </summary>
        internal class MergeKeyGenerator
        {
            private readonly Internal.Utilities.Collections.Set<string> keys = new Internal.Utilities.Collections.Set<string>();

            public string GenerateName(string name)
            {
                int i = 2;
                while (keys.Contains(name))
                {
                    name += $"-{i++}";
                }

                keys.Add(name);
                return name;
            }
        }

        /// <summary>
        /// The key is the breakpoint value written as an expression over the placeholder column.
        /// Breakpoints with equal values produce the same text and are told apart only by
        /// MergeKeyGenerator suffixes.
        /// </summary>
        private static string ColorBreakpointMergeKey(ConditionalColoring.ColorBreakpoint breakpoint)
        {
            return breakpoint.Value.CreateValueExpression(Coloring.ColoringPlaceHolderColumn);
        }

        /// <summary>
        /// Returns null when the coloring has no categorical rule.
        /// </summary>
        private static CategoricalColor[]? GetCategoricalColors(ColorAxis colorAxis)
        {
            CategoricalColorRule? categoricalColorRule = colorAxis.Coloring.GetCategoricalColorRule();
            if (categoricalColorRule is null)
            {
                return null;
            }

            List<CategoricalColor> categoricalColors = new List<CategoricalColor>();

            IEnumerable<Elteno.Dxp.Data.ICategoryKey> categoryKeys = colorAxis.GetCategoryKeys();
            // Each merge key is the category's position in key order (0, 1, 2, …), not a value
            // derived from the category itself.
            int mergeKey = 0;

            // The foreach casts each ICategoryKey to CategoryKey, and any other implementation
            // throws InvalidCastException.
            foreach (CategoryKey key in categoryKeys)
            {
                Color color = categoricalColorRule[key];
                string formattedValue = colorAxis.FormatCategoryKey(key);
                categoricalColors.Add(new CategoricalColor(ColorTranslator.ToHtml(color), formattedValue, mergeKey));
                mergeKey++;
            }

            return categoricalColors.ToArray();
        }

        private static string RuleMergeKey(HighlightRule rule, MergeKeyGenerator mergeKeys)
        {
            string ruleMergeKey = rule.StartValue.ConditionValue.CreateValueExpression(Coloring.ColoringPlaceHolderColumn);
            return mergeKeys.GenerateName(ruleMergeKey);
        }

        /// <summary>
        /// Does nothing when the coloring has no continuous rule.
        /// </summary>
        private static void SetColorBreakpoints(ColorBySettings settings, ColorAxis colorAxis)
        {
            ContinuousColorRule? continuousRule = colorAxis.Coloring.GetContinuousColorRule();
            if (continuousRule is null)
            {
                return;
            }

            // Get a list of tuples containing the breakpoint and its merge key
            var mergeKeys = new MergeKeyGenerator();
            // Keys are built in Breakpoints order, the same order GetBreakpoints uses. ToArray
            // freezes the lookup before the loop adds or removes breakpoints.
            var breakPointAndMergeKeyTuples = continuousRule.Breakpoints.Select(bp => (BreakPoint: bp, MergeKey: mergeKeys.GenerateName(ColorBreakpointMergeKey(bp)))).ToArray();

            foreach (ColorBreakpoint colorBreakpoint in settings.Colors!)
            {
                if (colorBreakpoint.Operation == ColorByOperation.Add)
                {
                    // A new breakpoint always starts at the minimum value with the requested
                    // color. The entry's expression and merge key are not used.
                    continuousRule.Breakpoints.Add(ConditionValue.MinValue, ColorTranslator.FromHtml(colorBreakpoint.Color));
                }
                else if (breakPointAndMergeKeyTuples.FirstOrDefault(bp => bp.MergeKey.Equals(colorBreakpoint.MergeKey)).BreakPoint is { } breakpoint)
                {
                    // An entry whose merge key matches nothing is skipped, because FirstOrDefault
                    // then yields a default tuple whose BreakPoint is null.
                    if (colorBreakpoint.Operation == ColorByOperation.Remove)
                    {
                        continuousRule.Breakpoints.Remove(breakpoint);
                    }
                    else
                    {
                        // Any operation other than Add or Remove updates the color and value.
                        // Expression must be non-null here.
                        breakpoint.Color = ColorTranslator.FromHtml(colorBreakpoint.Color);
                        breakpoint.Value = ConditionValue.CreateExpression(colorBreakpoint.Expression!);
                    }
                }
            }
        }

        private static void SetRules(ColorBySettings settings, ColorAxis colorAxis)
        {
            Coloring coloring = colorAxis.Coloring;

            // Get a list of tuples containing the rule and its merge key
            MergeKeyGenerator mergeKeys = new MergeKeyGenerator();
            // Keys are built from the conditional rules in coloring order, matching GetRules, and
            // frozen before any rule is removed or moved.
            var conditionalColorRuleAndMergeKeyTuples = coloring.OfType<ConditionalColorRule>()
                                                                .Select(rule => (Rule: rule, MergeKey: RuleMergeKey(rule.GetRule(), mergeKeys))).ToArray();

            // newIndex is an entry's position in settings.Rules and is also the coloring index an
            // edited rule is moved to.
            for (int newIndex = 0; newIndex < settings.Rules!.Length; newIndex++)
            {
                HighlightRuleSettings ruleSettings = settings.Rules[newIndex];

                if (ruleSettings.Operation == ColorByOperation.Add)
                {
                    // This is a new rule, use the default values
                    RuleBuilderModel ruleBuilderModel = new RuleBuilderModel(coloring, 0, true, true, false, false, false, false);
                    ruleBuilderModel.InitializeRuleTypes();
                    // The new rule is committed with type index 0 and empty start and end
                    // expressions.
                    ruleBuilderModel.CommitChanges(0, Color.Aqua,
                        null, Drawing.Enums.SfFontStyle.Regular, false, string.Empty, false,
                        ConditionValue.CreateExpression(string.Empty), null, ConditionValue.CreateExpression(string.Empty), null);
                    continue;
                }

                // Modify an existing rule. Find it by checking the mergekeys.
                if (conditionalColorRuleAndMergeKeyTuples.FirstOrDefault(b => b.MergeKey.Equals(ruleSettings.MergeKey)).Rule is ConditionalColorRule rule)
                {
                    // Found the rule
                    if (ruleSettings.Operation == ColorByOperation.Remove)
                    {
                        // Remove it
                        coloring.Remove(rule);
                    }
                    else
                    {
                        // Modify the rule
                        rule.Color = ColorTranslator.FromHtml(ruleSettings.Color);

                        // Commit those changes
                        int ruleModelIndex = coloring.IndexOf(rule);
                        // The index is read after the color change and before any move, so it is
                        // the rule's current position.
                        RuleBuilderModel ruleBuilderModel = new RuleBuilderModel(coloring, ruleModelIndex, false, true, false, false, false, false);
                        ruleBuilderModel.InitializeRuleTypes();

                        // The rule type is recommitted only when an index is given and differs
                        // from the current condition. The commit keeps the color, display name and
                        // start value, and clears the end value.
                        if (ruleSettings.SelectedTypeIndex is int typeIndex && typeIndex != ruleBuilderModel.RuleConditionToIndex(rule.RuleCondition))
                        {
                            ruleBuilderModel.CommitChanges(typeIndex, rule.Color, null, Drawing.Enums.SfFontStyle.Regular, false, rule.DisplayName, false,
                                ConditionValue.CreateExpression(rule.GetRule().StartValue.ConditionValue.CreateValueExpression(Coloring.ColoringPlaceHolderColumn)), null,
                                ConditionValue.CreateExpression(string.Empty), null);
                        }

                        // Entries are processed in settings order, so each edited rule lands at
                        // its entry's position. Earlier removals or moves can shift which rule
                        // sits at a given index.
                        if (ruleModelIndex != newIndex)
                        {
                            coloring.Move(ruleModelIndex, newIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gradient maps to Continuous and the other modes map by name. Any unmapped mode throws.
        /// </summary>
        private static ColorMethod ToColorMethod(RuleMode ruleMode)
        {
            switch (ruleMode)
            {
                case RuleMode.Fixed:
                    return ColorMethod.Fixed;

                case RuleMode.Categorical:
                    return ColorMethod.Categorical;

                case RuleMode.Gradient:
                    return ColorMethod.Continuous;

                case RuleMode.Segment:
                    return ColorMethod.Segment;

                default:
                    throw new ArgumentOutOfRangeException(nameof(ruleMode), ruleMode, null);
            }
        }

        /// <summary>
        /// This is the inverse of ToColorMethod, used when resetting the coloring to a new mode.
        /// </summary>
        private static RuleMode ToRuleMode(ColorMethod colorMethod)
        {
            switch (colorMethod)
            {
                case ColorMethod.Fixed:
                    return RuleMode.Fixed;

                case ColorMethod.Continuous:
                    return RuleMode.Gradient;

                case ColorMethod.Categorical:
                    return RuleMode.Categorical;

                case ColorMethod.Segment:
                    return RuleMode.Segment;

                default:
                    throw new ArgumentOutOfRangeException(nameof(colorMethod), colorMethod, null);
            }
        }

        /// <summary>
        /// Returns null when there is no rule, or when its result is missing or has no additional
        /// values for the "Color" key.
        /// </summary>
        private ColorBreakpoint[]? GetBreakpoints(ContinuousColorRule? rule)
        {
            if (rule is null)
            {
                return null;
            }

            var ruleKey = new Elteno.Dxp.Data.Rules.RuleResultKey(new CategoryKey("Color"));

            if (!(rule.GetResult()?.HasAdditionalValues(ruleKey) ?? false))
            {
                return null;
            }

            var mergeKeys = new MergeKeyGenerator();

            // A breakpoint is marked valid only if it appears among the ordered breakpoints for
            // the color key.
            var validColorBreakpoints = rule.GetOrderedBreakpoints(ruleKey)
                        .Select(tuple => tuple.First)
                        .ToHashSet();

            // The call below never passes value, so each produced breakpoint carries 0.
            ColorBreakpoint ToColorBreakpoint(bool valid, ConditionalColoring.ColorBreakpoint bp, double value = 0d)
            {
                return new ColorBreakpoint(
                    mergeKeys.GenerateName(ColorBreakpointMergeKey(bp)),
                    ColorTranslator.ToHtml(bp.Color),
                    bp.Value.CreateValueExpression(Coloring.ColoringPlaceHolderColumn),
                    valid,
                    value,
                    bp.DisplayName);
            }

            // Output follows Breakpoints order, not the ordered sequence, so merge keys line up
            // with SetColorBreakpoints.
            return rule.Breakpoints.Select(bp => ToColorBreakpoint(validColorBreakpoints.Contains(bp), bp)).ToArray();
        }

        private HighlightRuleSettings[] GetRules(Coloring coloring)
        {
            MergeKeyGenerator mergeKeys = new MergeKeyGenerator();

            return coloring.OfType<ConditionalColorRule>().Select(rule =>
                {
                    // Get all the settings for the rule
                    int ruleModelIndex = coloring.IndexOf(rule);
                    // A separate model is built per rule at that rule's coloring index to list the
                    // rule types available to it.
                    RuleBuilderModel ruleBuilderModel = new RuleBuilderModel(coloring, ruleModelIndex, false, true, false, false, false, false);
                    // Each rule type name is used as both fields of RuleType.
                    RuleType[] ruleTypes = ruleBuilderModel.InitializeRuleTypes()
                        .Select(r => new RuleType(r, r))
                        .ToArray();

                    HighlightRule actualRule = rule.GetRule();

                    string filterProperty = actualRule.StartValue.ConditionValue.CreateValueExpression(Coloring.ColoringPlaceHolderColumn);

                    // The last argument is the position of the rule's current condition within
                    // ruleTypes.
                    return new HighlightRuleSettings(
                        RuleMergeKey(actualRule, mergeKeys),
                        ColorTranslator.ToHtml(rule.Color),
                        rule.DisplayName,
                        filterProperty,
                        ruleTypes,
                        ruleBuilderModel.RuleConditionToIndex(rule.RuleCondition));
                })
                .ToArray();
        }

        /// <summary>
        /// A switch between Continuous and Segment keeps the existing continuous rule and only
        /// flips its interval mode. Any other change resets the background coloring to the new rule
        /// mode.
        /// </summary>
        private void SetColorMethod(ColorAxis colorAxis, ColorMethod settingsColorMethod)
        {
            var currentColorMethod = ToColorMethod(colorAxis.Coloring.RuleMode);

            if (currentColorMethod == ColorMethod.Continuous && settingsColorMethod == ColorMethod.Segment)
            {
                // The null-forgiving operator relies on a continuous rule being present whenever
                // the current mode maps to Continuous or Segment.
                ContinuousColorRule continuousColorRule = colorAxis.Coloring.GetContinuousColorRule()!;
                continuousColorRule.IntervalMode = IntervalMode.Segments;
            }
            else if (currentColorMethod == ColorMethod.Segment && settingsColorMethod == ColorMethod.Continuous)
            {
                ContinuousColorRule continuousColorRule = colorAxis.Coloring.GetContinuousColorRule()!;
                continuousColorRule.IntervalMode = IntervalMode.Gradient;
            }
            else
            {
                colorAxis.Coloring.ResetBackgroundColoring(colorAxis, ToRuleMode(settingsColorMethod));
            }
        }
    }
}
