/*
 * Models a rule condition that matches values lying between a start and an end bound, inclusive at
 * both ends. Each bound lives in a ConditionValueKeeper held as a read-only child property, and
 * the public StartValue, EndValue and manual display name properties read and write through those
 * keepers. Each constructor creates or restores both keepers and then calls InitEventRelays, which
 * reports keeper changes as changes to this node's own property names. ConfigureRuleDefinitions
 * turns both bounds into expressions and adds one rule definition that joins two <= comparisons
 * against the placeholder column.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents a rule condition that is fulfilled when the values are positioned between two values
    /// </summary>
    [Serializable]
    [ApiVersion("4.0.0")]
    [PersistenceVersion(9, 0)]
    public sealed class RangeRuleCondition : RuleCondition
    {
        /// <summary>
        /// These shared declarers map each public property to a trigger on the matching keeper
        /// property, and InitEventRelays hands them to CreateEventRelay, so every instance reuses
        /// the same delegates.
        /// </summary>
        static readonly StatelessDependencyDeclarer StartValueKeeperTrigger = StartValueKeeperTrigger_;
        static readonly StatelessDependencyDeclarer EndValueKeeperTrigger = EndValueKeeperTrigger_;
        static readonly StatelessDependencyDeclarer StartValueManualDisplayNameTrigger = StartValueManualDisplayNameTrigger_;
        static readonly StatelessDependencyDeclarer EndValueManualDisplayNameTrigger = EndValueManualDisplayNameTrigger_;

        /// <summary>
        /// Each keeper owns one bound's value and its optional manual display name, and is assigned
        /// once in a constructor through CreateReadOnlyProperty or DeserializeReadOnlyProperty.
        /// </summary>
        readonly ConditionValueKeeper startValue;
        readonly ConditionValueKeeper endValue;


        /// <summary>
        /// InitEventRelays runs last, after both keepers are assigned, because its trigger
        /// declarers read the keeper fields.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal RangeRuleCondition(ConditionValue startValue, ConditionValue endValue)
        {
            CreateReadOnlyProperty(PrivatePropertyNames.StartValueKeeper, new ConditionValueKeeper(startValue), out this.startValue);
            CreateReadOnlyProperty(PrivatePropertyNames.EndValueKeeper, new ConditionValueKeeper(endValue), out this.endValue);
            InitEventRelays();
        }

        /// <summary>
        /// Rebuilds the bounds from library XML by reading the single child of the StartValue and
        /// EndValue containers that SerializeToLibraryXml writes, then wraps each bound in a new
        /// keeper.
        /// </summary>
        internal RangeRuleCondition(LibraryXmlDeserializationNode node)
            : base(node)
        {
            ConditionValue s = node.DeserializeSingleChildContainer<ConditionValue>("StartValue");
            ConditionValue e = node.DeserializeSingleChildContainer<ConditionValue>("EndValue");
            CreateReadOnlyProperty(PrivatePropertyNames.StartValueKeeper, new ConditionValueKeeper(s), out this.startValue);
            CreateReadOnlyProperty(PrivatePropertyNames.EndValueKeeper, new ConditionValueKeeper(e), out this.endValue);
            InitEventRelays();
        }

        /// <summary>
        /// This is the counterpart of GetObjectData, and it reads the keepers back under the same
        /// private property names they were stored with, so those names must stay in step.
        /// </summary>
        internal RangeRuleCondition(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.StartValueKeeper, out startValue);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.EndValueKeeper, out endValue);
            InitEventRelays();
        }


        /// <summary>
        /// Start value of the range
        /// </summary>
        public ConditionValue StartValue
        {
            [ApiVersion("4.0.0")]
            get { return this.startValue.ConditionValue; }
            [ApiVersion("4.0.0")]
            set { this.startValue.ConditionValue = value; }
        }

        /// <summary>
        /// The manual display name of the start value. Is null when none is applied.
        /// </summary>
        public string StartValueManualDisplayName
        {
            // Null means no manual name is set, and GetDisplayName then falls back to the keeper's
            // automatic text or its value string.
            [ApiVersion("4.0.0")]
            get { return startValue.ManualDisplayName; }
            [ApiVersion("4.0.0")]
            set { startValue.ManualDisplayName = value; }
        }


        /// <summary>
        /// End value of the range 
        /// </summary>
        public ConditionValue EndValue
        {
            [ApiVersion("4.0.0")]
            get { return this.endValue.ConditionValue; }
            [ApiVersion("4.0.0")]
            set { this.endValue.ConditionValue = value; }
        }

        /// <summary>
        /// The manual display name of the end value. Is null when none is applied.
        /// </summary>
        public string EndValueManualDisplayName
        {
            [ApiVersion("4.0.0")]
            get { return endValue.ManualDisplayName; }
            [ApiVersion("4.0.0")]
            set { endValue.ManualDisplayName = value; }
        }


        /// <summary>
        /// These return the automatic name of each bound and ignore any manual name.
        /// </summary>
        internal string StartValueDisplayName
        {
            get { return startValue.AutomaticDisplayName; }
        }

        internal string EndValueDisplayName
        {
            get { return endValue.AutomaticDisplayName; }
        }

        internal ConditionValueKeeper StartValueKeeper
        {
            get { return this.startValue; }
        }

        internal ConditionValueKeeper EndValueKeeper
        {
            get { return this.endValue; }
        }


        /// <summary>
        /// Fires when either manual display name changes or, through the calculation trigger, when
        /// either bound changes on range conditions below the ancestor, since both change the text
        /// shown for the rule.
        /// </summary>
        internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor)
        {
            Trigger saV = Trigger.CreateSubTreeTrigger(ancestor, typeof(RangeRuleCondition), RangeRuleCondition.PropertyNames.StartValueManualDisplayName, RangeRuleCondition.PropertyNames.EndValueManualDisplayName);
            Trigger calc = CreateCalculationSubTreeTrigger(ancestor);
            return Trigger.CreateCompositeTrigger(saV, calc);
        }

        /// <summary>
        /// Fires only on StartValue or EndValue changes below the coloring ancestor; display names
        /// are left out because they do not affect the rule expression.
        /// </summary>
        internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode coloringAncestor)
        {
            return Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(RangeRuleCondition), RangeRuleCondition.PropertyNames.StartValue, RangeRuleCondition.PropertyNames.EndValue);
        }

        /// <summary>
        /// The condition's own manual name wins. Without a result key, each bound contributes its
        /// automatic name. With a key, each bound contributes its manual name, or its display and
        /// value string for that key when the manual name is null. The two texts are then placed
        /// into the between-operator resource string using invariant formatting.
        /// </summary>
        internal override string GetDisplayName(RuleResultKey ruleResultKey, string manualDisplayName)
        {
            if (manualDisplayName != null)
                return manualDisplayName; // Respect manual display name if set.

            string startDisplayName;
            string endDisplayName;
            if (ruleResultKey == null)
            {
                startDisplayName = startValue.AutomaticDisplayName;
                endDisplayName = endValue.AutomaticDisplayName;
            }
            else
            {
                startDisplayName = startValue.ManualDisplayName ?? startValue.GetDisplayAndValueString(ruleResultKey);
                endDisplayName = endValue.ManualDisplayName ?? endValue.GetDisplayAndValueString(ruleResultKey);
            }
            return Localization.FormatInvariant(Properties.Resources.ColorRuleOperatorBetween, startDisplayName, endDisplayName);
        }


        /// <summary>
        /// The template reads start &lt;= column and column &lt;= end, so both bounds are
        /// inclusive: with column expression X and bound expressions 10 and 20, it becomes 10&lt;=X
        /// and X&lt;=20. The two bound expressions are also passed as their own two-item list, and
        /// a non-null type check override replaces the builder's context.
        /// </summary>
        internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, Guid id, ColorAxis colorAxis, bool? evaluatePerTrellisOverride, QualifiedTypeCheckContext typeCheckContextOverride, bool filterOut)
        {
            string startValueExpression = startValue.ConditionValue.CreateValueExpression(context.PlaceHolderColumn);
            string endValueExpression = endValue.ConditionValue.CreateValueExpression(context.PlaceHolderColumn);

            string ruleExpressionTemplate = startValueExpression + "<=" + context.PlaceHolderColumn.Expression + " and " +
                                            context.PlaceHolderColumn.Expression + "<=" + endValueExpression;
            RuleDefinition ruleDefinition = new RuleDefinition(
                typeCheckContextOverride ?? configurationBuilder.TypeCheckContext,
                configurationBuilder.MethodRegistry, context,
                id,
                configurationBuilder.DataConfiguration.HasInner,
                ruleExpressionTemplate,
                new List<string>(2){ startValueExpression, endValueExpression },
                configurationBuilder.DataConfiguration.ViewName,
                evaluatePerTrellisOverride,
                filterOut,
                configurationBuilder.DataConfiguration.Warnings);
            configurationBuilder.RuleDefinitions.Add(ruleDefinition);
        }

        /// <summary>
        /// Each bound is written as the single child of a named container, and the XML constructor
        /// reads the same container names, so renaming one breaks loading.
        /// </summary>
        internal override void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeTo)
        {
            base.SerializeToLibraryXml(nodeToSerializeTo);
            nodeToSerializeTo.AddContainerChild("StartValue").AddChild(StartValue);
            nodeToSerializeTo.AddContainerChild("EndValue").AddChild(EndValue);
        }

        internal override ColorRule CreateColorRule(Color color)
        {
            return new RangeColorRule(this, color);
        }

        /// <summary>
        /// Yields lazily the columns of the start bound, then those of the end bound, without
        /// removing duplicates, so a column used by both bounds appears twice.
        /// </summary>
        internal override IEnumerable<QualifiedName> GetReferencedColumnNames()
        {
            foreach (QualifiedName columnName in startValue.GetReferencedColumnNames())
                yield return columnName;
            foreach (QualifiedName columnName in endValue.GetReferencedColumnNames())
                yield return columnName;
        }


        /// <summary>
        /// Stores the keepers under the same private names that the serialization constructor reads
        /// back.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.StartValueKeeper, startValue);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.EndValueKeeper, endValue);
        }

        /// <summary>
        /// The node is cast to RangeRuleCondition, and the trigger watches the start keeper's
        /// ConditionValue, which the relay then reports as this node's StartValue.
        /// </summary>
        static Trigger StartValueKeeperTrigger_(DocumentNode node)
        {
            RangeRuleCondition ruleCondition = (RangeRuleCondition)node;
            return Trigger.CreatePropertyTrigger(ruleCondition.startValue, ConditionValueKeeper.PropertyNames.ConditionValue);
        }

        static Trigger EndValueKeeperTrigger_(DocumentNode node)
        { 
            RangeRuleCondition ruleCondition = (RangeRuleCondition)node;
            return Trigger.CreatePropertyTrigger(ruleCondition.endValue, ConditionValueKeeper.PropertyNames.ConditionValue);
        }

        /// <summary>
        /// This follows the same pattern for manual names: a change to a keeper's ManualDisplayName
        /// is reported as StartValueManualDisplayName or EndValueManualDisplayName on this node.
        /// </summary>
        static Trigger StartValueManualDisplayNameTrigger_(DocumentNode node)
        { 
            RangeRuleCondition ruleCondition = (RangeRuleCondition)node;
            return Trigger.CreatePropertyTrigger(ruleCondition.startValue, ConditionValueKeeper.PropertyNames.ManualDisplayName);
        }

        static Trigger EndValueManualDisplayNameTrigger_(DocumentNode node)
        { 
            RangeRuleCondition ruleCondition = (RangeRuleCondition)node;
            return Trigger.CreatePropertyTrigger(ruleCondition.endValue, ConditionValueKeeper.PropertyNames.ManualDisplayName);
        }

        /// <summary>
        /// Relays each keeper property change to this node's public property name, so listeners and
        /// the subtree triggers above see StartValue, EndValue or the display name properties
        /// change rather than the keepers' own properties.
        /// </summary>
        void InitEventRelays()
        {
            CreateEventRelay(PropertyNames.StartValue, StartValueKeeperTrigger);
            CreateEventRelay(PropertyNames.EndValue, EndValueKeeperTrigger);
            CreateEventRelay(PropertyNames.StartValueManualDisplayName, StartValueManualDisplayNameTrigger);
            CreateEventRelay(PropertyNames.EndValueManualDisplayName, EndValueManualDisplayNameTrigger);
        }

        /// <summary>
        /// Defines the property names for the Elteno.Dxp.Application.Visuals.RangeRuleCondition class
        /// </summary>
        [ApiVersion("4.0.0")]
        public new abstract class PropertyNames : RuleCondition.PropertyNames
        {

            /// <summary>
            /// Specifies the start value of the rule's range
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName StartValue = CreatePropertyName("StartValue");

            /// <summary>
            /// Specifies the end value of the rule's range
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName EndValue = CreatePropertyName("EndValue");

            /// <summary>
            /// Specifies the manual property of the start value name.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName StartValueManualDisplayName = CreatePropertyName("StartValueManualDisplayName");

            /// <summary>
            /// Specifies the manual property of the end value name.
            /// </summary>
            [ApiVersion("4.0.0")]
            public static readonly PropertyName EndValueManualDisplayName = CreatePropertyName("EndValueManualDisplayName");
        }

        /// <summary>
        /// These name the two keeper child properties and key both CreateReadOnlyProperty and the
        /// binary serialization data, so renaming them breaks reading data stored under the old
        /// names.
        /// </summary>
        new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName StartValueKeeper = CreatePropertyName("StartValueKeeper");
            public static readonly PropertyName EndValueKeeper = CreatePropertyName("EndValueKeeper");
        }
    }
}
