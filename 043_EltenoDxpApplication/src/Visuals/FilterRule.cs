/*
 * Keeps a filter rule as a document node that pairs a RuleCondition with a RuleColumn. Undoable
 * flags control whether matched items are hidden, whether the rule runs per trellis and whether it
 * is enabled. The node gives a display name built from these parts, answers service lookups for
 * IRule, IRuleFormatter and RuleColumn, and builds triggers that react when the rule's properties
 * change. When enabled, ConfigureRuleDefinitions hands the condition a result column and
 * type-check context for the matching data column. Every property is written in GetObjectData and
 * read back by name in the deserialization constructor, so the two must use the same names.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.Visuals {
    /// <summary>
    /// Represents a rule that results in showing/hiding marker items. DEPRECATED, only here to support old .dxp documents.
    /// </summary>
    [Serializable, PersistenceVersion(12, 0), ApiVersion("5.5.0")]
    public sealed class FilterRule : DocumentNode, IRule, IRuleFormatter {
        /// <summary>
        /// Null means GetDisplayName builds the name from the action, condition and column.
        /// </summary>
        private readonly UndoableProperty<string> manualDisplayName;
        /// <summary>
        /// Set once, by the constructor or by deserialization, and never replaced; only its
        /// contents can change.
        /// </summary>
        private readonly RuleCondition ruleCondition;
        private readonly UndoableProperty<bool> hideMatchedItems;
        private readonly RuleColumn ruleColumn;
        private readonly UndoableProperty<bool> evaluatePerTrellis;
        private readonly UndoableProperty<bool> enabled;

        /// <summary>
        /// Condition and column are stored as read-only child properties. The flags start with
        /// hiding off, enabled on, and the given per-trellis value.
        /// </summary>
        internal FilterRule(RuleCondition ruleCondition, RuleColumn ruleColumn, bool evaluatePerTrellis) {
            CreateReadOnlyProperty(PropertyNames.RuleCondition, ruleCondition, out this.ruleCondition);
            CreateReadOnlyProperty(PropertyNames.RuleColumn, ruleColumn, out this.ruleColumn);
            CreateProperty(PropertyNames.ManualDisplayName, out manualDisplayName);
            CreateProperty(PropertyNames.HideMatchedItems, out hideMatchedItems, false);
            CreateProperty(PropertyNames.EvaluatePerTrellis, out this.evaluatePerTrellis, evaluatePerTrellis);
            CreateProperty(PropertyNames.Enabled, out enabled, true);
        }

        /// <summary>
        /// Wraps the expression string in a new RuleColumn, so each rule built this way owns its
        /// own column.
        /// </summary>
        internal FilterRule(string expression, RuleCondition ruleCondition, bool evaluatePerTrellis = false) : this(ruleCondition, new RuleColumn(expression), evaluatePerTrellis) {
        }

        /// <summary>
        /// Restores each property under the same name that GetObjectData writes; a name mismatch
        /// would lose that value.
        /// </summary>
        private FilterRule(SerializationInfo info, StreamingContext context) : base(info, context) {
            DeserializeReadOnlyProperty(info, context, PropertyNames.RuleCondition, out ruleCondition);
            DeserializeReadOnlyProperty(info, context, PropertyNames.RuleColumn, out ruleColumn);
            DeserializeProperty(info, context, PropertyNames.ManualDisplayName, out manualDisplayName);
            DeserializeProperty(info, context, PropertyNames.HideMatchedItems, out hideMatchedItems);
            DeserializeProperty(info, context, PropertyNames.EvaluatePerTrellis, out evaluatePerTrellis);
            DeserializeProperty(info, context, PropertyNames.Enabled, out enabled);
        }

        /// <summary>
        /// Should the matching items be hidden instead of shown?
        /// </summary>
        [ApiVersion("5.5.0")]
        public bool HideMatchedItems {
            [ApiVersion("5.5.0")]
            get { return hideMatchedItems.Value; }

            [ApiVersion("5.5.0")]
            set { hideMatchedItems.Value = value; }
        }

        /// <summary>
        /// Gets or sets the manually set display name. If null the name is auto generated.
        /// </summary>
        public string ManualDisplayName {
            [ApiVersion("5.5.0")]
            get { return manualDisplayName.Value; }

            [ApiVersion("5.5.0")]
            set { manualDisplayName.Value = value; }
        }

        /// <summary>
        /// Gets the <see cref="RuleCondition"/>.
        /// </summary>
        public RuleCondition RuleCondition {
            [ApiVersion("5.5.0")]
            get { return ruleCondition; }
        }

        /// <summary>
        /// Gets or sets the expression. Only used to support old .dxp documents. Throws <c>ExpressionBindingException</c> if the expression is invalid when applied. After <see cref="RuleColumn"/> is accessed, this property will always return <see cref="RuleColumn"/>.Expression.
        /// </summary>
        public string Expression {
            // Both accessors go through RuleColumn, so the expression lives on the column object
            // and not on this node.
            [ApiVersion("5.5.0")]
            get { return RuleColumn.Expression; }

            [ApiVersion("5.5.0")]
            set { RuleColumn.Expression = value; }
        }

        /// <summary>
        /// Is the rule enabled?
        /// </summary>
        public bool Enabled {
            [ApiVersion("5.5.0")]
            get { return enabled.Value; }

            [ApiVersion("5.5.0")]
            set { enabled.Value = value; }
        }

        /// <summary>
        /// Gets or sets if the rule should be evaluated per trellis or for the whole dataset.
        /// </summary>
        public bool EvaluatePerTrellis {
            [ApiVersion("5.5.0")]
            get { return evaluatePerTrellis.Value; }

            [ApiVersion("5.5.0")]
            set { evaluatePerTrellis.Value = value; }
        }


        /// <summary>
        /// Gets the display name of the rule.
        /// </summary>
        public string DisplayName {
            // Passes false, so the condition's name is built without a result key for the column.
            [ApiVersion("5.5.0")]
            get { return GetDisplayName(false); }
        }


        RuleColumn IRule.RuleColumn => RuleColumn;
        bool IRule.EvaluatePerTrellis => evaluatePerTrellis.Value;
        /// <summary>
        /// This member and the FontStyle and Shape members below throw, so code that reaches this
        /// rule through IRule must not read or set them. Shape throws InvalidOperationException,
        /// while the other two throw NotSupportedException.
        /// </summary>
        System.Drawing.Color IRule.Color { get => throw new NotSupportedException("No Color in a FilterRule"); set => throw new NotSupportedException("No Color in a FilterRule"); }
        string IRule.DisplayName => DisplayName;
        SfFontStyle IRule.FontStyle {
            get => throw new NotSupportedException("No FontStyle in a FilterRule");
            set => throw new NotSupportedException("No FontStyle in a FilterRule");
        }
        MarkerShape IRule.Shape { get => throw new InvalidOperationException("No marker shape in a FilterRule"); set => throw new InvalidOperationException("No marker shape in a FilterRule"); }
        bool IRule.ShowResetToolStrip => false;
        /// <summary>
        /// The rule type is derived from the column's data type through Axis.RuleTypeFromDataType.
        /// </summary>
        ColorRuleType IRule.RuleType => Axis.RuleTypeFromDataType(RuleColumn.DataType);

        /// <summary>
        /// Yields null when the column is not bound, because of the null-conditional access.
        /// </summary>
        IDataFormatter IRuleFormatter.Formatter => RuleColumn.Column?.Properties.Formatter;

        internal string DisplayNameWithValue {
            // Passes true, so the condition's name is built with a result key for this rule's
            // column.
            get { return GetDisplayName(true); }
        }

        internal bool IsValid {
            get { return ruleColumn.IsValid; }
        }

        internal RuleColumn RuleColumn {
            get { return ruleColumn; }
        }

        /// <summary>
        /// Does nothing; this rule has no state to reset.
        /// </summary>
        void IRule.Reset() { }

        RuleResult IRule.GetResult() {
            // Looks up the result under this node's id; returns null when the context has no
            // PlotDataModel service.
            return Context.GetService<PlotDataModel>()?.GetRuleResult(DocumentNodeId);
        }

        /// <summary>
        /// Combines this rule's own appearance properties with the column's and the condition's
        /// subtree triggers. EvaluatePerTrellis is not listed here, though the calculation trigger
        /// lists it.
        /// </summary>
        internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor) {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(ancestor, typeof(FilterRule), PropertyNames.Enabled, PropertyNames.HideMatchedItems, PropertyNames.ManualDisplayName, PropertyNames.RuleColumn),
                RuleColumn.CreateSubTreeAppearanceTrigger(ancestor),
                RuleCondition.CreateAppearanceSubTreeTrigger(ancestor));
        }

        /// <summary>
        /// Also covers EvaluatePerTrellis, because it is passed to the condition's rule
        /// definitions. ManualDisplayName is not listed.
        /// </summary>
        internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode ancestor) {
            return Trigger.CreateCompositeTrigger(
                RuleCondition.CreateCalculationSubTreeTrigger(ancestor),
                RuleColumn.CreateCalculationSubTreeTrigger(ancestor),
                Trigger.CreateSubTreeTrigger(ancestor, typeof(FilterRule), PropertyNames.Enabled, PropertyNames.HideMatchedItems, PropertyNames.Enabled, PropertyNames.EvaluatePerTrellis, PropertyNames.RuleColumn));
        }

        internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, CxxSession session) {
            // A disabled rule adds no rule definitions at all.
            if (enabled.Value) {
                // The result column is keyed by the rule column's id and uses the filter
                // placeholder column.
                var resultColumn = RuleDefinitionContextBuilder.CreateForSingleColumn(DocumentNodeId, new CategoryKey(RuleColumn.Id), FilterRuleCollection.FilterPlaceHolderColumn, true);
                // Only the first data column whose name equals the rule column's id is used. If
                // none matches, the rule configures nothing.
                foreach (var column in configurationBuilder.DataConfiguration.ValidExpressionColumns) {
                    if (column.ColumnName.Name == RuleColumn.Id) {
                        resultColumn.NeedsColumnNamesSmearing = column.NeedsColumnSmearingForRules;
                        // The condition is type-checked against a copy of the builder's context
                        // that gains the matched column as a fake column.
                        var typeCheckContext = new QualifiedTypeCheckContext(configurationBuilder.TypeCheckContext);
                        typeCheckContext.AddAdditionalFakeColumn(column.ColumnName, column.DataType.DefaultProperties, column.Origin);
                        // The hide and per-trellis flags go to the condition here, so it can build
                        // the definitions that show or hide items.
                        RuleCondition.ConfigureRuleDefinitions(configurationBuilder, resultColumn.Build(), DocumentNodeId, null, evaluatePerTrellis.Value, typeCheckContext, hideMatchedItems.Value);
                        break;
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Base data is written first, then this rule's properties under the names the
            // deserialization constructor reads.
            base.GetObjectData(info, context);

            SerializeReadOnlyProperty(info, context, PropertyNames.RuleCondition, ruleCondition);
            SerializeProperty(info, context, manualDisplayName);
            SerializeReadOnlyProperty(info, context, PropertyNames.RuleColumn, ruleColumn);
            SerializeProperty(info, context, hideMatchedItems);
            SerializeProperty(info, context, evaluatePerTrellis);
            SerializeProperty(info, context, enabled);
        }

        /// <inheritdoc />
        protected override object GetService(Type serviceType) {
            // IRule and IRuleFormatter are answered by this node and RuleColumn by its column. Any
            // other type falls through to the base class.
            if (serviceType.Equals(typeof(IRule))) {
                return this;
            }
            if (serviceType == typeof(RuleColumn)) {
                return ruleColumn;
            }
            if (serviceType == typeof(IRuleFormatter)) {
                return this;
            }
            return base.GetService(serviceType);
        }

        private string GetDisplayName(bool useActualValue) {
            // Any non-null manual name wins, including an empty string.
            if (ManualDisplayName != null) {
                return ManualDisplayName;
            }
            // A result key is only built when the actual value is wanted. Otherwise the condition
            // receives null.
            var resultKey = useActualValue ? new RuleResultKey(new CategoryKey(ruleColumn.Id)) : null;
            var action = hideMatchedItems.Value ? Resources.FilterRuleHide : Resources.FilterRuleShow;
            var condition = RuleCondition.GetDisplayName(resultKey, null);
            // An invalid column is shown with the "none" resource text instead of its display
            // name.
            var column = ruleColumn.IsValid ? ruleColumn.DisplayName : Resources.AxisSelectorMenuNone;
            // The action and the condition are joined with no separator, then a colon and the
            // column follow. With action A, condition C and column X the result is "AC: X".
            return Localization.FormatInvariant("{0}{1}: {2}", action, condition, column);
        }

        /// <summary>
        /// Property names for <see cref="FilterRule"/>.
        /// </summary>
        [ApiVersion("5.5.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames {
            /// <summary>
            /// Gets the property name for <see cref="ManualDisplayName"/>.
            /// </summary>
            [ApiVersion("5.5.0")]
            public static readonly PropertyName ManualDisplayName = CreatePropertyName(nameof(ManualDisplayName));

            /// <summary>
            /// Gets the property name for <see cref="HideMatchedItems"/>.
            /// </summary>
            [ApiVersion("5.5.0")]
            public static readonly PropertyName HideMatchedItems = CreatePropertyName(nameof(HideMatchedItems));

            /// <summary>
            /// Gets the property name for <see cref="EvaluatePerTrellis"/>.
            /// </summary>
            [ApiVersion("5.5.0")]
            public static readonly PropertyName EvaluatePerTrellis = CreatePropertyName(nameof(EvaluatePerTrellis));

            /// <summary>
            /// Gets the property name for <see cref="Enabled"/>.
            /// </summary>
            [ApiVersion("5.5.0")]
            public static readonly PropertyName Enabled = CreatePropertyName(nameof(Enabled));

            /// <summary>
            /// These two names are internal because they serve only the read-only child properties.
            /// The new modifier on RuleColumn hides a base member of the same name.
            /// </summary>
            internal static readonly PropertyName RuleCondition = CreatePropertyName(nameof(RuleCondition));
            internal static new readonly PropertyName RuleColumn = CreatePropertyName(nameof(RuleColumn));
        }
    }
}
