/*
 * Backs a dialog that creates or edits one rule in a rule collection: it builds the list of
 * condition choices, configures the start and end value pickers for the chosen condition, and
 * writes the finished rule back. When each rule has its own axis, a detached expression adapter
 * holds that axis expression, and the rule kind is worked out from its type-checked data type
 * rather than from the collection. InitializeRuleTypes must run before the index-based members,
 * because it fills the index-to-condition map they all read. CommitChanges replaces or adds the
 * rule inside one transaction and returns false if the plot reports an error for a new filter
 * rule.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    internal class RuleBuilderModel
    {
        /// <summary>
        /// The collection being edited; it is cast to DocumentNode to reach its context, services
        /// and transactions.
        /// </summary>
        private readonly IRuleCollection rules;
        /// <summary>
        /// Position of the rule being edited; CommitChanges also moves the committed rule to this
        /// position.
        /// </summary>
        private readonly int selectedRuleIndex;
        /// <summary>
        /// True when a new rule is being created rather than an existing rule replaced.
        /// </summary>
        private readonly bool addRule;
        private readonly bool useForColor;
        private readonly bool useForShape;
        private readonly bool useForFontStyle;
        private readonly bool useForFilter;
        private readonly bool useOneAxisPerRule;
        /// <summary>
        /// Holds the rule's own axis expression; it is null unless useOneAxisPerRule is set, so
        /// every use of it needs that flag to be set.
        /// </summary>
        private readonly DetachedColumnExpressionAdapter adapter;

        /// <summary>
        /// Maps each position in the condition list to its condition info; null until
        /// InitializeRuleTypes runs, and rebuilt on each call.
        /// </summary>
        private IDictionary<int, RuleTypeInfo> indexToInfo;

        /// <summary>
        /// With one axis per rule, picks a starting axis expression: for a new rule it tries the Y
        /// dimension, then the first data table column, then a count() aggregate; for an edited
        /// rule it copies the rule's expression and error.
        /// </summary>
        internal RuleBuilderModel(IRuleCollection rules, int selectedRuleIndex, bool addRule, bool useForColor, bool useForShape, bool useForFontStyle, bool useForFilter, bool useOneAxisPerRule)
        {
            this.rules = rules;
            this.addRule = addRule;
            this.useForColor = useForColor;
            this.useForShape = useForShape;
            this.useForFontStyle = useForFontStyle;
            this.useForFilter = useForFilter;
            this.useOneAxisPerRule = useOneAxisPerRule;
            this.selectedRuleIndex = selectedRuleIndex;

            if (useOneAxisPerRule)
            {
                adapter = null;
                // The as-cast yields null when the collection is not a filter rule collection;
                // that null is passed to the adapter and parser as is.
                var filterRules = this.rules as FilterRuleCollection;
                if (this.addRule)
                {
                    // Reaches the owning visualization through the collection's document context
                    // to read its data table and dimensions.
                    Visualization vis = ((DocumentNode)this.rules).Context.GetAncestor<Visualization>();
                    DataTable dataTable = vis.Data.DataTableReference;
                    // Yields null when the visualization has no continuous Y dimension, which
                    // selects one of the fallback branches below.
                    DimensionDescription yDimension = vis.GetDimensions().GetContinuousDimension("Y", new List<DimensionDescription>(0));
                    adapter = new DetachedColumnExpressionAdapter(string.Empty, filterRules);
                    if (yDimension != null)
                    {
                        var yColumns = ColumnExpressionList.Create(yDimension.Expression, dataTable);
                        string typedInExpression = null;

                        // The 'typed in' expression ie the u-parse expression should preferably have a d-parse then reference expression as the first axis. This is to
                        // support re-selecting the same axis in the rule builder as the selected one in 'Color limits', rather than adding a new one.
                        if (adapter.TypeCheckContext != null && adapter.TypeCheckContext.ThenReferrableAxisNamesAndDataTypes.ContainsKey("Y"))
                        {
                            // Used only when the adapter's type-check context lists "Y" as an axis
                            // that can be referred to; otherwise the fallback below takes the
                            // first column of the Y expression.
                            typedInExpression = PlotExpressionParsed.CreateContinuousAxisThenReferenceExpression("Y").AxisExpressions[0].SyntaxTree.ToString();
                        }
                        if (typedInExpression == null)
                        {
                            typedInExpression = yColumns.First().ToString();
                        }

                        // Unlike the column fallback below, the Y-based expression is set without
                        // heuristics.
                        adapter.SetExpressionsWithoutHeuristics(PlotExpressionParsed.Create(typedInExpression, filterRules));
                    }
                    else if (dataTable != null && dataTable.Columns.Count > 0)
                    {
                        // The escaped name keeps the column name usable as expression text.
                        string columnName = dataTable.Columns[0].NameEscapedForExpression;
                        adapter.SetExpressionsWithHeuristics(PlotExpressionParsed.Create(columnName, filterRules), -1, -1);
                    }
                    else
                    {
                        // Used when there is neither a Y dimension nor any table column to start
                        // from.
                        string defaultAggExpression = "count()";
                        adapter.SetExpressionsWithoutHeuristics(PlotExpressionParsed.Create(defaultAggExpression, filterRules));
                    }
                }
                else
                {
                    // Editing requires selectedRuleIndex to address an existing rule in the
                    // collection.
                    var rule = this.rules[selectedRuleIndex];

                    adapter = new DetachedColumnExpressionAdapter(rule.RuleColumn.Expression, filterRules);
                    // A rule may or may not be valid, so we need to pass along the error message.
                    adapter.ErrorMessage = rule.RuleColumn.ErrorMessage;
                }
                // Applies to every adapter created above, for both new and edited rules.
                adapter.CannotParseError = Resources.FilterRuleConfigError;
            }
        }

        public DetachedColumnExpressionAdapter ExpressionAdapter
        {
            get { return adapter; }
        }

        /// <summary>
        /// Null while adding, because no existing rule is being edited; otherwise the rule at the
        /// selected position.
        /// </summary>
        public IRule Rule
        {
            get { return addRule ? null : rules[selectedRuleIndex]; }
        }

        public bool UseForColor
        {
            get { return useForColor; }
        }

        public bool AddRule
        {
            get { return addRule; }
        }

        public bool UseForShape
        {
            get { return useForShape; }
        }

        public bool UseForFontStyle
        {
            get { return useForFontStyle; }
        }

        public bool UseForFilter
        {
            get { return useForFilter; }
        }

        public bool UseOneAxisPerRule
        {
            get { return useOneAxisPerRule; }
        }

        public IRuleCollection Rules
        {
            get { return rules; }
        }

        /// <summary>
        /// Reports whether the filter expression type-checks to a non-empty expression. Outside
        /// filter mode both outputs stay null and the result is false; in filter mode cp gets empty
        /// properties when invalid, or the first axis's properties and column origin when valid.
        /// </summary>
        internal bool HasValidExpression(out DataColumnProperties cp, out ColumnOrigin origin)
        {
            var result = false;
            cp = null;
            origin = null;
            if (useForFilter)
            {
                cp = new DataColumnProperties();
                PlotExpressionTypeChecked te;
                if (adapter.TypeChecked.TryGetExpression(out te) && !te.IsEmpty)
                {
                    result = true;
                    var p = te.AxisExpressions[0].Properties;
                    cp = new DataColumnProperties(new WrappedPropertyContainer(p));
                    origin = te.AxisExpressions[0].TypecheckedSyntaxTree.ColumnOrigin;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true only for Top and Bottom, whose value is a count formatted as an integer.
        /// Comparison conditions take the formatter from the context's IRuleFormatter service (null
        /// if none); string and expression conditions get no formatter. selectedIndex must be a
        /// valid list position, since GetRuleInfo returns null otherwise.
        /// </summary>
        internal bool GetFormattingInfo(int selectedIndex, out IDataFormatter formatter)
        {
            bool isNumeric = false;
            formatter = null;
            RuleTypeInfo ruleTypeInfo = GetRuleInfo(selectedIndex);
            switch (ruleTypeInfo.RuleType)
            {
                case RuleType.Top:
                case RuleType.Bottom:
                    isNumeric = true;
                    formatter = DataType.Integer.Formatter;
                    break;
                case RuleType.Between:
                case RuleType.Equal:
                case RuleType.NotEqual:
                case RuleType.Greater:
                case RuleType.GreaterOrEqual:
                case RuleType.Less:
                case RuleType.LessOrEqual:
                    // The rule formatter service is looked up from the collection's document
                    // context each time.
                    IRuleFormatter ruleFormatter = ((DocumentNode)this.rules).Context.GetService<IRuleFormatter>();
                    formatter = (ruleFormatter != null) ? ruleFormatter.Formatter : null;
                    break;
                case RuleType.Contains:
                case RuleType.StartsWith:
                case RuleType.EndsWith:
                case RuleType.Expression:
                    break;
                default:
                    throw new EnumNotImplementedException<RuleType>(ruleTypeInfo.RuleType);
            }
            return isNumeric;
        }

        /// <summary>
        /// Maps an existing rule's condition back to its position in the current choice list, for
        /// preselecting it in the dialog. The result is -1 when the matching condition is not in
        /// the current list, e.g. a Top rule while the list holds string operators.
        /// </summary>
        internal int RuleConditionToIndex(RuleCondition ruleCondition)
        {
            if (ruleCondition is RangeRuleCondition)
            {
                return GetIndexFor(RuleType.Between);
            }

            StringRuleCondition stringRule = ruleCondition as StringRuleCondition;
            if (stringRule != null)
            {
                // Resolves to the StringComparisonOperator overload; the threshold branch below
                // uses the RuleComparisonOperator overload.
                return GetIndexFor(stringRule.ComparisonOperator);
            }

            ThresholdRuleCondition thresholdRule = ruleCondition as ThresholdRuleCondition;
            if (thresholdRule != null)
            {
                return GetIndexFor(thresholdRule.ComparisonOperator);
            }

            TopBottomRuleCondition topBottomRuleCondition = ruleCondition as TopBottomRuleCondition;
            if (topBottomRuleCondition != null)
            {
                return GetIndexFor(topBottomRuleCondition.IsBottom ? RuleType.Bottom : RuleType.Top);
            }

            if (ruleCondition is ExpressionRuleCondition)
            {
                return GetIndexFor(RuleType.Expression);
            }

            throw ExceptionHelper.Argument("Attempt to retrieve index of unknown rule condition.");
        }

        /// <summary>
        /// Builds rule attributes from the enabled aspects only, then inside one transaction
        /// removes the edited rule (if any), adds a new rule whose condition matches the selected
        /// choice, and moves it into place. Returns false only when a new filter rule ends up with
        /// a plot error, which is then shown on the adapter.
        /// </summary>
        internal bool CommitChanges(int selectedIndex, Color color, MarkerShape shape,
            SfFontStyle fontStyle, bool hide, string displayname,
            bool perTrellis, ConditionValue startValue, string startValueDisplayName, ConditionValue endValue, string endValueDisplayName)
        {
            RuleType? lastSel;
            var ruleAttributes = new RuleAttributes();
            if (useForColor)
            {
                ruleAttributes.Color = color;
            }
            if (useForShape)
            {
                ruleAttributes.Shape = shape;
            }
            if (useForFontStyle)
            {
                ruleAttributes.FontStyle = fontStyle;
            }
            if (useForFilter)
            {
                ruleAttributes.HideMatchedItems = hide;
            }

            // Blank or whitespace-only names become null rather than being stored.
            ruleAttributes.DisplayName = !string.IsNullOrWhiteSpace(displayname) ? displayname : null;

            RuleColumn ruleColumn = null;
            // Only the per-rule-axis mode gives the rule its own column expression and per-trellis
            // setting; otherwise ruleColumn stays null.
            if (useOneAxisPerRule)
            {
                ruleAttributes.EvaluatePerTrellis = perTrellis;
                ruleColumn = new RuleColumn(adapter.Expression);
            }

            // Read before the transaction, so the rule kind reflects the adapter's expression as
            // typed; it decides between threshold and string conditions below.
            var ruleType = GetRuleType();

            var ruleInfo = GetRuleInfo(selectedIndex);
            IRule newRule = null;
            lastSel = null;
            ((DocumentNode)rules).Transactions.ExecuteTransaction(() =>
            {
                if (!AddRule)
                {
                    var old = this.Rule;
                    rules.Remove(old);
                }

                // Each branch creates its condition, adds the rule, and only then sets the manual
                // display names on that condition object.
                if (ruleInfo.RuleType == RuleType.Top)
                {
                    TopBottomRuleCondition ruleCondition = new TopBottomRuleCondition(false, startValue);
                    newRule = rules.Add(ruleAttributes, ruleCondition, ruleColumn);
                    ruleCondition.RankManualDisplayName = startValueDisplayName;
                }
                else if (ruleInfo.RuleType == RuleType.Bottom)
                {
                    TopBottomRuleCondition ruleCondition = new TopBottomRuleCondition(true, startValue);
                    newRule = rules.Add(ruleAttributes, ruleCondition, ruleColumn);
                    ruleCondition.RankManualDisplayName = startValueDisplayName;
                }
                else if (ruleInfo.RuleType == RuleType.Between)
                {
                    var ruleCondition = new RangeRuleCondition(startValue, endValue);
                    newRule = rules.Add(ruleAttributes, ruleCondition, ruleColumn);
                    ruleCondition.StartValueManualDisplayName = startValueDisplayName;
                    ruleCondition.EndValueManualDisplayName = endValueDisplayName;
                }
                else
                {
                    // Top, Bottom and Between are handled above, so this covers Equal through
                    // LessOrEqual; Contains, StartsWith and EndsWith sort after Expression and
                    // reach the final else.
                    if (ruleInfo.RuleType <= RuleType.LessOrEqual)
                    {
                        // Categorical kinds (Multiple, String) compare as strings; all other kinds
                        // compare as thresholds.
                        if ((ruleType != ColorRuleType.Multiple) && (ruleType != ColorRuleType.String))
                        {
                            RuleComparisonOperator ruleComparisonOperator;
                            // Returns the flag set by the constructor, so no rule is added when
                            // the chosen entry carries no operator.
                            if (ruleInfo.GetRuleComparisonOperator(out ruleComparisonOperator))
                            {
                                var ruleCondition = new ThresholdRuleCondition(ruleComparisonOperator, startValue);
                                newRule = rules.Add(ruleAttributes, ruleCondition, ruleColumn);
                                ruleCondition.ThresholdManualDisplayName = startValueDisplayName;
                            }
                        }
                        else
                        {
                            StringComparisonOperator stringComparisonOperator;
                            if (ruleInfo.GetStringComparisonOperator(out stringComparisonOperator))
                            {
                                var ruleCondition = new StringRuleCondition(stringComparisonOperator, startValue);
                                newRule = rules.Add(ruleAttributes, ruleCondition, ruleColumn);
                                ruleCondition.StringValueManualDisplayName = startValueDisplayName;
                            }
                        }
                    }
                    else if (ruleInfo.RuleType == RuleType.Expression)
                    {
                        PlaceHolderColumn col;
                        // Filter rules use the filter collection's placeholder column; other rules
                        // ask the context's IRuleHost service for one.
                        if (useForFilter)
                        {
                            col = FilterRuleCollection.FilterPlaceHolderColumn;
                        }
                        else
                        {
                            col = ((DocumentNode)rules).Context.GetService<IRuleHost>().PlaceHolderColumn;
                        }
                        var ruleCondition = new ExpressionRuleCondition(startValue.CreateValueExpression(col));
                        newRule = rules.Add(ruleAttributes, ruleCondition, ruleColumn);
                        ruleCondition.ValueKeeper.ManualDisplayName = startValueDisplayName;
                    }
                    else
                    {
                        // Reached for Contains, StartsWith and EndsWith, which exist only in the
                        // string choice list, where each entry carries its string operator.
                        var ruleCondition = new StringRuleCondition(ruleInfo.StringComparisonOperator, startValue);
                        newRule = rules.Add(ruleAttributes, ruleCondition, ruleColumn);
                        ruleCondition.StringValueManualDisplayName = startValueDisplayName;
                    }
                }

                lastSel = ruleInfo.RuleType;
                // Takes the last entry, which is the one just added, to the top. Example: editing
                // the rule at index 2 of four rules removes it (three left), adds the new one at
                // index 3, moves it to 0, then moves it back to 2.
                rules.Move(rules.Count - 1, 0);

                // With index 0 the rule already sits at the top, so no second move is needed.
                if (this.selectedRuleIndex > 0)
                {
                    rules.Move(0, this.selectedRuleIndex);
                }
            });

            // Check if the filtering rule became invalid after committing.
            var cgr = newRule as FilterRule;
            if (cgr != null)
            {
                // The plot data model keys its errors by the rule's document node id as a string;
                // the check runs after the transaction so the new rule is already in the model.
                var error = ((DocumentNode)rules).Context.GetAncestor<Visualization>().PlotDataModel.GetError(cgr.DocumentNodeId.ToString());
                if (error != null)
                {
                    adapter.ErrorMessage = error;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Without per-rule axes the whole collection's rule kind applies. Otherwise the kind comes
        /// from the data type of the adapter's first axis, and from DataType.Undefined when the
        /// expression does not type-check or is empty.
        /// </summary>
        internal ColorRuleType GetRuleType()
        {
            if (!useOneAxisPerRule)
            {
                return this.rules.RuleType;
            }
            PlotExpressionTypeChecked te;
            DataType dt = DataType.Undefined;
            if (adapter.TypeChecked.TryGetExpression(out te) && !te.IsEmpty)
            {
                dt = te.AxisExpressions[0].DataType;
            }
            return Axis.RuleTypeFromDataType(dt);
        }

        /// <summary>
        /// Rebuilds the condition map and returns display texts whose positions equal the map keys.
        /// Multiple gives one entry (boolean expression); String gives six (Equal, NotEqual,
        /// Contains, StartsWith, EndsWith, Expression); all other kinds give ten (Top through
        /// LessOrEqual, then Expression). Expression is the last entry in each list.
        /// </summary>
        internal IEnumerable<string> InitializeRuleTypes()
        {
            indexToInfo = new Dictionary<int, RuleTypeInfo>();

            ColorRuleType ruleType = GetRuleType();
            List<string> choices = new List<string>();
            if (ruleType == ColorRuleType.Multiple)
            {
                // Boolean expression
                choices.Add(Resources.RuleOperatorBooleanExpression);
                indexToInfo.Add(0, new RuleTypeInfo(RuleType.Expression));
            }
            else if (ruleType == ColorRuleType.String)
            {
                // String comparisons
                choices.Add(Resources.RuleOperatorEqual);
                // String-list entries carry a StringComparisonOperator and leave the
                // RuleComparisonOperator at its default.
                indexToInfo.Add(0, new RuleTypeInfo(RuleType.Equal, StringComparisonOperator.Equal));

                choices.Add(Resources.RuleOperatorNotEqual);
                indexToInfo.Add(1, new RuleTypeInfo(RuleType.NotEqual, StringComparisonOperator.NotEqual));

                choices.Add(Resources.RuleOperatorContains);
                indexToInfo.Add(2, new RuleTypeInfo(RuleType.Contains, StringComparisonOperator.Contains));

                choices.Add(Resources.RuleOperatorStartsWith);
                indexToInfo.Add(3, new RuleTypeInfo(RuleType.StartsWith, StringComparisonOperator.StartsWith));

                choices.Add(Resources.RuleOperatorEndsWith);
                indexToInfo.Add(4, new RuleTypeInfo(RuleType.EndsWith, StringComparisonOperator.EndsWith));

                choices.Add(Resources.RuleOperatorBooleanExpression);
                indexToInfo.Add(5, new RuleTypeInfo(RuleType.Expression));
            }
            else
            {
                // Top, Bottom and Between carry no operator, so their HasComparisonOperator is
                // false.
                choices.Add(Resources.RuleOperatorTop);
                indexToInfo.Add(0, new RuleTypeInfo(RuleType.Top));

                choices.Add(Resources.RuleOperatorBottom);
                indexToInfo.Add(1, new RuleTypeInfo(RuleType.Bottom));

                choices.Add(Resources.RuleOperatorBetween);
                indexToInfo.Add(2, new RuleTypeInfo(RuleType.Between));

                choices.Add(Resources.RuleOperatorEqual);
                indexToInfo.Add(3, new RuleTypeInfo(RuleType.Equal, RuleComparisonOperator.Equal));

                choices.Add(Resources.RuleOperatorNotEqual);
                indexToInfo.Add(4, new RuleTypeInfo(RuleType.NotEqual, RuleComparisonOperator.NotEqual));

                choices.Add(Resources.RuleOperatorGreater);
                indexToInfo.Add(5, new RuleTypeInfo(RuleType.Greater, RuleComparisonOperator.Greater));

                choices.Add(Resources.RuleOperatorGreaterOrEqual);
                indexToInfo.Add(6, new RuleTypeInfo(RuleType.GreaterOrEqual, RuleComparisonOperator.GreaterOrEqual));

                choices.Add(Resources.RuleOperatorLess);
                indexToInfo.Add(7, new RuleTypeInfo(RuleType.Less, RuleComparisonOperator.Less));

                choices.Add(Resources.RuleOperatorLessOrEqual);
                indexToInfo.Add(8, new RuleTypeInfo(RuleType.LessOrEqual, RuleComparisonOperator.LessOrEqual));

                choices.Add(Resources.RuleOperatorBooleanExpression);
                indexToInfo.Add(9, new RuleTypeInfo(RuleType.Expression));
            }

            return choices;
        }

        /// <summary>
        /// Keys run from 0 to Count-1 without gaps, so the range check is enough; out-of-range
        /// input, including -1 from GetIndexFor, returns null.
        /// </summary>
        internal RuleTypeInfo GetRuleInfo(int index)
        {
            if (0 <= index && index < indexToInfo.Count)
            {
                return indexToInfo[index];
            }
            return null;
        }

        /// <summary>
        /// Each RuleType appears at most once in any list built above, so the first match is the
        /// only one; -1 means not offered.
        /// </summary>
        internal int GetIndexFor(RuleType ruleType)
        {
            foreach (var kvp in indexToInfo)
            {
                if (kvp.Value.RuleType == ruleType)
                {
                    return kvp.Key;
                }
            }

            return -1;
        }

        internal int GetIndexFor(RuleComparisonOperator ruleComparisonOperator)
        {
            foreach (var kvp in indexToInfo)
            {
                // Entries without an operator hold the default enum value, so the flag stops them
                // from matching. Each list holds only one operator family, so string entries
                // cannot match here in practice.
                if ((kvp.Value.RuleComparisonOperator == ruleComparisonOperator) && kvp.Value.HasComparisonOperator)
                {
                    return kvp.Key;
                }
            }

            return -1;
        }

        internal int GetIndexFor(StringComparisonOperator stringComparisonOperator)
        {
            foreach (var kvp in indexToInfo)
            {
                if ((kvp.Value.StringComparisonOperator == stringComparisonOperator) && kvp.Value.HasComparisonOperator)
                {
                    return kvp.Key;
                }
            }

            return -1;
        }

        /// <summary>
        /// Called when the selected condition changes and during dialog setup. It sets both pickers
        /// to boolean mode for an expression or to aggregation mode otherwise, then sets visibility
        /// and picker mode, quick-pick menus and finally initial content, in that order.
        /// </summary>
        internal void OnSelectedIndexChange(IValuePicker startPicker, IValuePicker endPicker, bool initializing, int index)
        {
            ColorRuleType ruleType = GetRuleType();
            var ruleInfo = GetRuleInfo(index);
            // update pickers
            if (ruleInfo.RuleType == RuleType.Expression)
            {
                startPicker.ExpressionMode = RuleExpressionMode.Bool;
                endPicker.ExpressionMode = RuleExpressionMode.Bool;
            }
            else
            {
                startPicker.ExpressionMode = RuleExpressionMode.Aggregation;
                endPicker.ExpressionMode = RuleExpressionMode.Aggregation;
            }
            // Multiple and String both count as categorical, which switches pickers to string
            // input and shortens the quick-pick menus.
            var isCategorical = ruleType == ColorRuleType.Multiple || ruleType == ColorRuleType.String;
            InitValuePickers(isCategorical, startPicker, endPicker, index);
            InitQuickPickerMenus(isCategorical, startPicker, endPicker, index);
            SetInitialValues(isCategorical, startPicker, endPicker, initializing, index);
        }

        /// <summary>
        /// Collects colors taken by categorical, continuous (every breakpoint) and conditional
        /// rules; other rule kinds add nothing. It returns the first free color among the palette's
        /// last eight entries, e.g. indices 12 to 19 of a 20-color palette, and otherwise defers to
        /// ColorPalette.SelectColor.
        /// </summary>
        internal Color PickUnusedColorFromPalette()
        {
            List<Color> usedColors = new List<Color>();
            foreach (var rule in Rules)
            {
                CategoricalColorRule categoricalRule = rule as CategoricalColorRule;
                ContinuousColorRule continuousRule = rule as ContinuousColorRule;
                ConditionalColorRule conditionalRule = rule as ConditionalColorRule;

                if (categoricalRule != null)
                {
                    usedColors.AddRange(categoricalRule.GetTakenColors());
                }
                else if (continuousRule != null)
                {
                    ColorBreakpointCollection breakpoints = continuousRule.Breakpoints;
                    usedColors.AddRange(breakpoints.Select(point => point.Color));
                }
                else if (conditionalRule != null)
                {
                    usedColors.Add(conditionalRule.Color);
                }
            }

            // Palettes of eight or fewer colors skip the tail search and go straight to
            // SelectColor.
            if (ColorPalette.PaletteColors.Length > 8)
            {
                for (int i = ColorPalette.PaletteColors.Length - 8; i < ColorPalette.PaletteColors.Length; i++)
                {
                    if (!usedColors.Contains(ColorPalette.PaletteColors[i]))
                    {
                        return ColorPalette.PaletteColors[i];
                    }
                }
            }

            return ColorPalette.SelectColor(ColorPalette.PaletteColors, usedColors);
        }

        /// <summary>
        /// Returns the start and end menus as a pair; an end menu exists only for Between, and
        /// Expression gets neither. The enum comparisons rely on RuleType's declared order.
        /// </summary>
        private Tuple<List<QuickPickItem>, List<QuickPickItem>> GetQuickPickLists(bool categorical, int index)
        {
            RuleTypeInfo ruleTypeInfo = GetRuleInfo(index);
            var quickPickLists = new Tuple<List<QuickPickItem>, List<QuickPickItem>>(null, null);
            if (ruleTypeInfo.RuleType != RuleType.Expression)
            {
                // Categorical lists and count or text conditions offer only a literal value or a
                // custom expression.
                if (categorical ||
                    ruleTypeInfo.RuleType == RuleType.Top ||
                    ruleTypeInfo.RuleType == RuleType.Bottom ||
                    ruleTypeInfo.RuleType == RuleType.Contains ||
                    ruleTypeInfo.RuleType == RuleType.StartsWith ||
                    ruleTypeInfo.RuleType == RuleType.EndsWith)
                {
                    quickPickLists = new Tuple<List<QuickPickItem>, List<QuickPickItem>>(
                        new List<QuickPickItem> { QuickPickItem.Value, QuickPickItem.CustomExpression },
                        null);
                }
                else if (ruleTypeInfo.RuleType == RuleType.Between)
                {
                    quickPickLists = new Tuple<List<QuickPickItem>, List<QuickPickItem>>(
                        new List<QuickPickItem> { QuickPickItem.Value, QuickPickItem.Min, QuickPickItem.Max, QuickPickItem.Average, QuickPickItem.Median, QuickPickItem.Percent, QuickPickItem.Percentile, QuickPickItem.CustomExpression },
                        new List<QuickPickItem> { QuickPickItem.Value, QuickPickItem.Min, QuickPickItem.Max, QuickPickItem.Average, QuickPickItem.Median, QuickPickItem.Percent, QuickPickItem.Percentile, QuickPickItem.CustomExpression });
                }
                else if (ruleTypeInfo.RuleType <= RuleType.LessOrEqual)
                {
                    // Only Equal and NotEqual remain here, since Top, Bottom and Between were
                    // handled above; they omit Percent, which the Greater and Less variants offer.
                    if (ruleTypeInfo.RuleType <= RuleType.NotEqual)
                    {
                        quickPickLists = new Tuple<List<QuickPickItem>, List<QuickPickItem>>(
                            new List<QuickPickItem> { QuickPickItem.Value, QuickPickItem.Min, QuickPickItem.Max, QuickPickItem.Average, QuickPickItem.Median, QuickPickItem.Percentile, QuickPickItem.CustomExpression },
                            null);
                    }
                    else
                    {
                        quickPickLists = new Tuple<List<QuickPickItem>, List<QuickPickItem>>(
                            new List<QuickPickItem> { QuickPickItem.Value, QuickPickItem.Min, QuickPickItem.Max, QuickPickItem.Average, QuickPickItem.Median, QuickPickItem.Percent, QuickPickItem.Percentile, QuickPickItem.CustomExpression },
                            null);
                    }
                }
            }
            return quickPickLists;
        }

        /// <summary>
        /// Editing an existing rule during setup leaves the pickers as the caller filled them.
        /// Otherwise defaults depend on the condition: "5" for Top and Bottom, Min to Max for
        /// Between, empty for Equal and NotEqual, Min for Greater variants and Max for Less
        /// variants.
        /// </summary>
        private void SetInitialValues(bool categorical, IValuePicker startPicker, IValuePicker endPicker, bool initializing, int index)
        {
            var ruleTypeInfo = GetRuleInfo(index);
            // Switching to Expression after setup clears the start picker to an empty expression
            // and skips the defaults below.
            if (!initializing && ruleTypeInfo.RuleType == RuleType.Expression)
            {
                startPicker.SetContent(ConditionValueType.Expression, string.Empty);
                return;
            }

            if (((AddRule && initializing) || !initializing))
            {
                if (categorical)
                {
                    startPicker.ClearContent();
                }
                else
                {
                    // Top and Bottom are the two first enum members, so this branch covers exactly
                    // them.
                    if (ruleTypeInfo.RuleType <= RuleType.Bottom)
                    {
                        startPicker.SetContent(ConditionValueType.Literal, "5");
                    }
                    else if (ruleTypeInfo.RuleType == RuleType.Between)
                    {
                        // Each picker gets an empty literal before its Min or Max marker.
                        startPicker.SetContent(ConditionValueType.Literal, string.Empty);
                        startPicker.SetContent(ConditionValueType.MinValue, Resources.RuleBuilderDialogMin);
                        endPicker.SetContent(ConditionValueType.Literal, string.Empty);
                        endPicker.SetContent(ConditionValueType.MaxValue, Resources.RuleBuilderDialogMax);
                    }
                    else if (ruleTypeInfo.RuleType <= RuleType.NotEqual)
                    {
                        startPicker.ClearContent();
                    }
                    else if (ruleTypeInfo.RuleType <= RuleType.GreaterOrEqual)
                    {
                        startPicker.SetContent(ConditionValueType.MinValue, Resources.RuleBuilderDialogMin);
                    }
                    else if (ruleTypeInfo.RuleType <= RuleType.LessOrEqual)
                    {
                        startPicker.SetContent(ConditionValueType.MaxValue, Resources.RuleBuilderDialogMax);
                    }
                }
            }
        }

        /// <summary>
        /// The end picker's menu is only shown when the start picker has one and the pair carries
        /// an end list; with no start list both menus are hidden.
        /// </summary>
        private void InitQuickPickerMenus(bool categorical, IValuePicker startPicker, IValuePicker endPicker, int index)
        {
            var quickPickLists = GetQuickPickLists(categorical, index);
            if (quickPickLists.Item1 != null)
            {
                startPicker.ShowQuickPicker = true;
                startPicker.InitMenuItems(quickPickLists.Item1);
                if (quickPickLists.Item2 != null)
                {
                    endPicker.ShowQuickPicker = true;
                    endPicker.InitMenuItems(quickPickLists.Item2);
                }
                else
                {
                    endPicker.ShowQuickPicker = false;
                }
            }
            else
            {
                startPicker.ShowQuickPicker = false;
                endPicker.ShowQuickPicker = false;
            }
        }

        /// <summary>
        /// The end picker is visible only for Between. Categorical comparisons set string mode on
        /// the start picker only; Top and Bottom are numeric; Between through LessOrEqual follow
        /// the rule kind's temporal type (numeric otherwise); anything else, including Expression,
        /// gets expression mode on the start picker.
        /// </summary>
        private void InitValuePickers(bool categorical, IValuePicker startPicker, IValuePicker endPicker, int index)
        {
            RuleTypeInfo ruleTypeInfo = GetRuleInfo(index);
            // Init pickers
            if (ruleTypeInfo.RuleType == RuleType.Between)
            {
                startPicker.Visible = true;
                endPicker.Visible = true;
            }
            else
            {
                startPicker.Visible = true;
                endPicker.Visible = false;
            }
            if (categorical && ruleTypeInfo.RuleType != RuleType.Expression)
            {
                startPicker.PickerMode = PickerMode.String;
            }
            else if (ruleTypeInfo.RuleType <= RuleType.Bottom)
            {
                startPicker.PickerMode = PickerMode.Numeric;
                endPicker.PickerMode = PickerMode.Numeric;
            }
            else if (ruleTypeInfo.RuleType > RuleType.Bottom && ruleTypeInfo.RuleType < RuleType.Expression)
            {
                ColorRuleType ruleType = GetRuleType();
                if (ruleType == ColorRuleType.Date)
                {
                    startPicker.PickerMode = PickerMode.Date;
                    endPicker.PickerMode = PickerMode.Date;
                }
                else if (ruleType == ColorRuleType.Time)
                {
                    startPicker.PickerMode = PickerMode.Time;
                    endPicker.PickerMode = PickerMode.Time;
                }
                else if (ruleType == ColorRuleType.DateTime)
                {
                    startPicker.PickerMode = PickerMode.DateTime;
                    endPicker.PickerMode = PickerMode.DateTime;
                }
                else if (ruleType == ColorRuleType.TimeSpan)
                {
                    startPicker.PickerMode = PickerMode.TimeSpan;
                    endPicker.PickerMode = PickerMode.TimeSpan;
                }
                else
                {
                    startPicker.PickerMode = PickerMode.Numeric;
                    endPicker.PickerMode = PickerMode.Numeric;
                }
            }
            else
            {
                startPicker.PickerMode = PickerMode.Expression;
            }
        }

        /// <summary>
        /// Pairs a condition with at most one operator. Only one operator field is set, the other
        /// keeps its default, and HasComparisonOperator tells whether either was given.
        /// </summary>
        internal class RuleTypeInfo
        {
            private readonly RuleType ruleType;
            private readonly bool hasComparisonOperator;
            private readonly RuleComparisonOperator ruleComparisonOperator;
            private readonly StringComparisonOperator stringComparisonOperator;

            public RuleTypeInfo(RuleType ruleType)
            {
                this.ruleType = ruleType;
            }

            public RuleTypeInfo(RuleType ruleType, RuleComparisonOperator ruleComparisonOperator)
            {
                this.ruleType = ruleType;
                this.hasComparisonOperator = true;
                this.ruleComparisonOperator = ruleComparisonOperator;
            }

            public RuleTypeInfo(RuleType ruleType, StringComparisonOperator stringComparisonOperator)
            {
                this.ruleType = ruleType;
                this.hasComparisonOperator = true;
                this.stringComparisonOperator = stringComparisonOperator;
            }

            public bool HasComparisonOperator { get { return hasComparisonOperator; } }

            public RuleType RuleType { get { return ruleType; } }

            public RuleComparisonOperator RuleComparisonOperator { get { return ruleComparisonOperator; } }

            public StringComparisonOperator StringComparisonOperator { get { return stringComparisonOperator; } }

            /// <summary>
            /// Returns the flag for any operator, so an entry built with a string operator yields
            /// true here along with a default RuleComparisonOperator; callers must pick the getter
            /// matching the list type.
            /// </summary>
            public bool GetRuleComparisonOperator(out RuleComparisonOperator ruleComparisonOperator)
            {
                ruleComparisonOperator = this.ruleComparisonOperator;
                return hasComparisonOperator;
            }

            public bool GetStringComparisonOperator(out StringComparisonOperator stringComparisonOperator)
            {
                stringComparisonOperator = this.stringComparisonOperator;
                return hasComparisonOperator;
            }
        }

        /// <summary>
        /// Member order matters: other methods compare values with &lt;, &lt;= and &gt;, so Top and
        /// Bottom must stay first and Contains, StartsWith and EndsWith must stay after Expression.
        /// </summary>
        internal enum RuleType
        {
            Top,
            Bottom,
            Between,
            Equal,
            NotEqual,
            Greater,
            GreaterOrEqual,
            Less,
            LessOrEqual,
            Expression,
            Contains,
            StartsWith,
            EndsWith
        }
    }
}
