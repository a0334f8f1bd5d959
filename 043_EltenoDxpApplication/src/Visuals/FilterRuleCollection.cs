using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a collection of <see cref="FilterRule"/> rules for the filtering conditional coloring mode.
    /// </summary>
    [Serializable, PersistenceVersion(12, 0), ApiVersion("5.5.0")]
    public sealed class FilterRuleCollection : DocumentNode, IRuleCollection, IEnumerable<FilterRule>, IPlotConfigureService
    {
        /// <summary>
        /// Shared placeholder column labelled "Value"; being static, every collection refers to the
        /// same instance.
        /// </summary>
        internal static readonly PlaceHolderColumn FilterPlaceHolderColumn = new PlaceHolderColumn("Value");
        /// <summary>
        /// Created through CreateProperty so adds, removes, moves and clears go through the
        /// undoable list and raise Items property changes.
        /// </summary>
        private readonly UndoableList<FilterRule> rules;

        internal FilterRuleCollection()
        {
            // The rules list must exist before InitRuntimeProperties, because the relayed triggers
            // read the Items property.
            CreateProperty(PropertyNames.Items, out rules);
            InitRuntimeProperties();
        }

        private FilterRuleCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores the Items list saved by GetObjectData under the same property name, so both
            // sides must keep using PropertyNames.Items.
            DeserializeProperty(info, context, PropertyNames.Items, out rules);
            // Event relays are runtime-only and not serialized, so they are rebuilt after
            // deserializing just as in the normal constructor.
            InitRuntimeProperties();
        }

        Trigger IRuleCollection.AppearanceTrigger => AppearanceTrigger;

        /// <summary>
        /// Gets the number of rules in this collection.
        /// </summary>
        [ApiVersion("5.5.0")]
        public int Count
        {
            get { return rules.Count; }
        }

        int IRuleCollection.Count => Count;

        bool IRuleCollection.HasContinuousRuleMode => true;

        bool IRuleCollection.IsRequestingColorColumn
        {
            // Intentionally a no-op; filter rules never ask for a color column, so the value is
            // discarded.
            set { }
        }

        ColorRuleType IRuleCollection.RuleType
        {
            get
            {
                // Each rule carries its own condition type, so the collection has no single rule
                // type and callers must ask the individual rules.
                throw new InvalidOperationException("Ruletype decided by each individual rule in a FilterRuleCollection.");
            }
        }

        /// <summary>
        /// Fires when the list itself changes or when appearance-related state changes anywhere
        /// below this node.
        /// </summary>
        internal Trigger AppearanceTrigger
        {
            get
            {
                var itemsTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Items);
                return Trigger.CreateCompositeTrigger(itemsTrigger, FilterRule.CreateAppearanceSubTreeTrigger(this));
            }
        }

        /// <summary>
        /// Same shape as AppearanceTrigger but uses the calculation sub-tree trigger, so only
        /// changes that affect computed results fire it.
        /// </summary>
        private Trigger CalculationTrigger
        {
            get
            {
                var itemsTrigger = Trigger.CreatePropertyTrigger(this, PropertyNames.Items);
                return Trigger.CreateCompositeTrigger(itemsTrigger, FilterRule.CreateCalculationSubTreeTrigger(this));
            }
        }

        IRule IRuleCollection.this[int index] => this[index];

        /// <summary>
        /// Gets the rule at the specified index.
        /// </summary>
        [ApiVersion("5.5.0")]
        public FilterRule this[int index]
        {
            get
            {
                return rules[index];
            }
        }

        /// <summary>
        /// Adds a bottom N rule and returns the newly created <see cref="FilterRule"/>.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="value">The value that defines the bottom N rank.<br /> <br/>
        /// Use <see cref="ConditionValue.CreateLiteral"/> to create an instance of this class representing a constant value. Use <see cref="ConditionValue.CreateDynamic"/> to create an expression based value.</param>
        /// <param name="hideMatchedItems">Determines if the items matched by the rule should be filtered out of the visualization or not.</param>
        /// <returns>A <see cref="FilterRule"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/> or <paramref name="value"/> is null.</exception>
        [ApiVersion("5.5.0")]
        public FilterRule AddBottomNRule(string expression, ConditionValue value, bool hideMatchedItems)
        {
            // Passing true to TopBottomRuleCondition selects bottom N; AddTopNRule passes false.
            FilterRule fr = new FilterRule(expression, new TopBottomRuleCondition(true, value)) { HideMatchedItems = hideMatchedItems };
            Add(fr);
            return fr;
        }

        /// <summary>
        /// Adds a bottom N rule and returns the newly created <see cref="FilterRule"/>.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="rank">The value that defines the bottom N rank. Must be equal to or greater than 1.</param>
        /// <param name="hideMatchedItems">Determines if the items matched by the rule should be filtered out of the visualization or not.</param>
        /// <returns>A <see cref="FilterRule"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/> is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="rank"/> is out of range.</exception>
        [ApiVersion("5.5.0")]
        public FilterRule AddBottomNRule(string expression, int rank, bool hideMatchedItems)
        {
            // Zero and negative ranks are rejected here; the ConditionValue overload does no such
            // check, so dynamic values are not range-checked.
            if (rank <= 0)
            {
                throw new ArgumentOutOfRangeException("rank", "Rank must be equal to or greater than 1");
            }
            return AddBottomNRule(expression, ConditionValue.CreateLiteral(rank), hideMatchedItems);
        }

        /// <summary>
        /// Adds an expression rule and returns the newly created <see cref="FilterRule"/>.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="booleanExpression">A logical expression that must evaluate to True.</param>
        /// <param name="hideMatchedItems">Determines if the items matched by the rule should be filtered out of the visualization or not.</param>
        /// <returns>A <see cref="FilterRule"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/> or <paramref name="booleanExpression"/> is null.</exception>
        [ApiVersion("5.5.0")]
        public FilterRule AddExpressionRule(string expression, string booleanExpression, bool hideMatchedItems)
        {
            FilterRule fr = new FilterRule(expression, new ExpressionRuleCondition(booleanExpression)) { HideMatchedItems = hideMatchedItems };
            Add(fr);
            return fr;
        }

        /// <summary>
        /// Add a range rule and returns the newly created <see cref="FilterRule"/>.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="startValue">The start value for the numeric range. Use <see cref="ConditionValue.CreateLiteral"/> to create an instance of this class representing a constant value. Use <see cref="ConditionValue.CreateDynamic"/> to create an expression based value.</param>
        /// <param name="endValue">The end value for the numeric range. Use <see cref="ConditionValue.CreateLiteral"/> to create an instance of this class representing a constant value. Use <see cref="ConditionValue.CreateDynamic"/> to create an expression based value.</param>
        /// <param name="hideMatchedItems">Determines if the items matched by the rule should be filtered out of the visualization or not.</param>
        /// <returns>A <see cref="FilterRule"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/>, <paramref name="startValue"/> or <paramref name="endValue"/> is null.</exception>
        [ApiVersion("5.5.0")]
        public FilterRule AddRangeRule(string expression, ConditionValue startValue, ConditionValue endValue, bool hideMatchedItems)
        {
            FilterRule fr = new FilterRule(expression, new RangeRuleCondition(startValue, endValue)) { HideMatchedItems = hideMatchedItems };
            Add(fr);
            return fr;
        }

        /// <summary>
        /// Add a string rule and returns the newly created <see cref="FilterRule"/>.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="comparisonOperator">A <see cref="StringComparisonOperator"/> that all values have to match to. </param>
        /// <param name="value">The value that all tested expression values will be compared to. Use <see cref="ConditionValue.CreateLiteral"/> to create an instance of this class representing a constant value. Use <see cref="ConditionValue.CreateDynamic"/> to create an expression based value.</param>
        /// <param name="hideMatchedItems">Determines if the items matched by the rule should be filtered out of the visualization or not.</param>
        /// <returns>A <see cref="FilterRule"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/> or <paramref name="value"/> is null.</exception>
        [ApiVersion("5.5.0")]
        public FilterRule AddStringRule(string expression, StringComparisonOperator comparisonOperator, ConditionValue value, bool hideMatchedItems)
        {
            FilterRule fr = new FilterRule(expression, new StringRuleCondition(comparisonOperator, value)) { HideMatchedItems = hideMatchedItems };
            Add(fr);
            return fr;
        }

        /// <summary>
        /// Add a threshold rule and returns the newly created <see cref="FilterRule"/>.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="comparisonOperator">A <see cref="RuleComparisonOperator"/> that all values have to match to. </param>
        /// <param name="value">The value that all tested expression values will be compared to. Use <see cref="ConditionValue.CreateLiteral"/> to create an instance of this class representing a constant value. Use <see cref="ConditionValue.CreateDynamic"/> to create an expression based value.</param>
        /// <param name="hideMatchedItems">Determines if the items matched by the rule should be filtered out of the visualization or not.</param>
        /// <returns>A <see cref="FilterRule"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/> or <paramref name="value"/> is null.</exception>
        [ApiVersion("5.5.0")]
        public FilterRule AddThresholdRule(string expression, RuleComparisonOperator comparisonOperator, ConditionValue value, bool hideMatchedItems)
        {
            FilterRule fr = new FilterRule(expression, new ThresholdRuleCondition(comparisonOperator, value)) { HideMatchedItems = hideMatchedItems };
            Add(fr);
            return fr;
        }

        /// <summary>
        /// Adds a top N rule and returns the newly created <see cref="FilterRule"/>.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="value">The value that defines the top N rank.<br /> <br/>Use <see cref="ConditionValue.CreateLiteral"/> to create an instance representing a constant value. Use <see cref="ConditionValue.CreateDynamic"/> to create an expression based value.</param>
        /// <param name="hideMatchedItems">Determines if the items matched by the rule should be filtered out of the visualization or not.</param>
        /// <returns>A <see cref="FilterRule"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/> or <paramref name="value"/> is null.</exception>
        [ApiVersion("5.5.0")]
        public FilterRule AddTopNRule(string expression, ConditionValue value, bool hideMatchedItems)
        {
            FilterRule fr = new FilterRule(expression, new TopBottomRuleCondition(false, value)) { HideMatchedItems = hideMatchedItems };
            Add(fr);
            return fr;
        }

        /// <summary>
        /// Adds a top N rule and returns the newly created <see cref="FilterRule"/>.
        /// </summary>
        /// <param name="expression">An expression.</param>
        /// <param name="rank">The value that defines the top N rank. Must be equal to or greater than 1.</param>
        /// <param name="hideMatchedItems">Determines if the items matched by the rule should be filtered out of the visualization or not.</param>
        /// <returns>A <see cref="FilterRule"/> instance.</returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="expression"/> is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="rank"/> is out of range.</exception>
        [ApiVersion("5.5.0")]
        public FilterRule AddTopNRule(string expression, int rank, bool hideMatchedItems)
        {
            // Same rank check as AddBottomNRule: 0 or less throws, 1 is the smallest allowed rank.
            if (rank <= 0)
            {
                throw new ArgumentOutOfRangeException("rank", "Rank must be equal to or greater than 1");
            }
            return AddTopNRule(expression, ConditionValue.CreateLiteral(rank), hideMatchedItems);
        }

        /// <summary>
        /// Removes all the rules from the collection.
        /// </summary>
        [ApiVersion("5.5.0")]
        public void Clear()
        {
            rules.Clear();
        }

        /// <summary>
        /// Moves a rule at a specific index to a new index.
        /// </summary>
        /// <param name="fromIndex">The index of the rule to move.</param>
        /// <param name="toIndex">The new index of the rule.</param>
        [ApiVersion("5.5.0")]
        public void Move(int fromIndex, int toIndex)
        {
            rules.Move(fromIndex, toIndex);
        }

        /// <summary>
        /// Determines if this collection contains a specific rule.
        /// </summary>
        /// <param name="rule">The rule to look for.</param>
        /// <returns><code>true</code> if the rule is found in this collection; otherwise <code>false</code>.</returns>
        [ApiVersion("5.5.0")]
        public bool Contains(FilterRule rule)
        {
            return rules.Contains(rule);
        }

        /// <summary>
        /// Retrieves the index of a rule.
        /// </summary>
        /// <param name="rule">The rule to find.</param>
        /// <returns>The index of the rule; -1 if not found.</returns>
        [ApiVersion("5.5.0")]
        public int IndexOf(FilterRule rule)
        {
            return rules.IndexOf(rule);
        }

        /// <summary>
        /// Removes the specified rule.
        /// </summary>
        /// <param name="rule">The rule to be removed.</param>
        /// <returns>bool</returns>
        [ApiVersion("5.5.0")]
        public bool Remove(FilterRule rule)
        {
            return rules.Remove(rule);
        }

        /// <summary>
        /// Returns an enumerator enumerating the rules in this collection.
        /// </summary>
        [ApiVersion("5.5.0")]
        public IEnumerator GetEnumerator()
        {
            return rules.GetEnumerator();
        }

        bool IPlotConfigureService.ConfigurePlot(PlotHeuristics heuristics)
        {
            // Sets the filter preference before delegating, so it is applied even when no further
            // service is found and false is returned.
            heuristics.SetProperty("PreferFirstToCount", true);
            // The base lookup is used because GetService returns this for IPlotConfigureService,
            // so this call resolves to a base or parent service rather than to this object.
            IPlotConfigureService baseImplementation = (IPlotConfigureService)base.GetService(typeof(IPlotConfigureService));
            return baseImplementation != null && baseImplementation.ConfigurePlot(heuristics);
        }

        IEnumerator<FilterRule> IEnumerable<FilterRule>.GetEnumerator()
        {
            return rules.GetEnumerator();
        }

        IRule IRuleCollection.Add(RuleAttributes attributes, RuleCondition ruleCondition)
        {
            // Rules added without a column get an empty-expression RuleColumn.
            return ((IRuleCollection)this).Add(attributes, ruleCondition, new RuleColumn(string.Empty));
        }

        IRule IRuleCollection.Add(RuleAttributes attributes, RuleCondition ruleCondition, RuleColumn ruleColumn)
        {
            var fr = new FilterRule(ruleCondition, ruleColumn, attributes.EvaluatePerTrellis)
            {
                HideMatchedItems = attributes.HideMatchedItems
            };
            // A null or empty display name leaves ManualDisplayName unset, so the rule keeps its
            // default name.
            if (!string.IsNullOrEmpty(attributes.DisplayName))
            {
                fr.ManualDisplayName = attributes.DisplayName;
            }
            Add(fr);
            return fr;
        }


        int IRuleCollection.IndexOf(IRule rule)
        {
            // A rule that is not a FilterRule becomes null and so is reported as not found (-1).
            return IndexOf(rule as FilterRule);
        }

        void IRuleCollection.Move(int fromIndex, int toIndex)
        {
            Move(fromIndex, toIndex);
        }

        bool IRuleCollection.Remove(IRule rule)
        {
            // A rule that is not a FilterRule becomes null, so nothing is removed.
            return Remove(rule as FilterRule);
        }

        internal IEnumerable<FilterRule> GetEnabledRules()
        {
            // Only rules that are both enabled and valid take part; disabled or invalid rules are
            // skipped.
            return rules.Where(r => r.Enabled && r.IsValid);
        }

        internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, CxxSession session)
        {
            foreach (FilterRule r in rules)
            {
                r.ConfigureRuleDefinitions(configurationBuilder, session);
            }
        }

        /// <summary>
        /// Unlike GetEnabledRules, validity is not checked here, so invalid but enabled rules still
        /// contribute their columns.
        /// </summary>
        internal List<IExpressionColumn> GetExpressionColumns()
        {
            var list = new List<IExpressionColumn>();
            foreach (FilterRule col in rules)
            {
                if (col.Enabled)
                {
                    list.Add(col.RuleColumn);
                }
            }
            return list;
        }

        /// <summary>
        /// Walks the enabled rules and the plot's filter rule definitions side by side, assuming
        /// both are in the same order. Yields nothing when there is no rule definition
        /// configuration.
        /// </summary>
        internal IEnumerable<FilterRule> GetActiveFilterRules(PlotDataConfiguration plotDataConfiguration)
        {
            if (plotDataConfiguration.RuleDefinitionConfiguration != null)
            {
                IEnumerator<RuleDefinition> ruleDefs = plotDataConfiguration.RuleDefinitionConfiguration.RuleDefinitions.GetEnumerator();
                // Starts true so the first enabled rule moves to the first filter definition. The
                // definition cursor only moves forward after a match, so a rule without a matching
                // definition is skipped and the next rule is compared with the same definition.
                bool matchedLast = true;
                bool hadNext = false;
                foreach (var rule in GetEnabledRules())
                {
                    if (matchedLast)
                    {
                        do
                        {
                            hadNext = ruleDefs.MoveNext();
                        } while (hadNext && !ruleDefs.Current.IsFilterRule);
                        matchedLast = false;
                    }
                    // Once definitions run out, hadNext stays false and no later rule is yielded.
                    if (hadNext && ruleDefs.Current.RuleId == rule.DocumentNodeId)
                    {
                        matchedLast = true;
                        yield return rule;
                    }
                }
            }
        }

        internal int GetNumberOfActiveFilterRules(PlotDataConfiguration plotDataConfiguration)
        {
            // Runs the whole pairing walk each time it is called; the result is not cached.
            return GetActiveFilterRules(plotDataConfiguration).Count();
        }

        /// <summary>
        /// PropertyName class.
        /// </summary>
        [ApiVersion("5.5.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// PropertyName for Items.
            /// </summary>
            [ApiVersion("5.5.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");
            /// <summary>
            /// The triple "g" in this field name is part of the identifier used in
            /// InitRuntimeProperties; the string itself is "AppearanceTrigger".
            /// </summary>
            internal static readonly PropertyName AppearanceTriggger = CreatePropertyName("AppearanceTrigger");
            internal static readonly PropertyName CalculationTrigger = CreatePropertyName("CalculationTrigger");

            /// <summary>
            /// Constructs a new PropertyNames object.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only the rules list is written beyond the base data; the triggers are rebuilt on
            // load by InitRuntimeProperties.
            SerializeProperty(info, context, rules);
        }

        /// <inheritdoc/>
        protected override object GetService(Type serviceType)
        {
            if (serviceType == typeof(IPlotConfigureService))
            {
                return this;
            }
            return base.GetService(serviceType);
        }

        private void Add(FilterRule rule)
        {
            rules.Add(rule);
        }

        private void InitRuntimeProperties()
        {
            // Relays let listeners subscribe to a property name while the composite trigger is
            // built on demand each time it is read.
            base.CreateEventRelay(PropertyNames.CalculationTrigger, delegate { return CalculationTrigger; });
            base.CreateEventRelay(PropertyNames.AppearanceTriggger, delegate { return AppearanceTrigger; });
        }

    }
}
