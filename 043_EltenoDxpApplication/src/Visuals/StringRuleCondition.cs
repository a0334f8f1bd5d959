/*
 * Defines a coloring rule condition that compares a column's text with a single condition value,
 * using one of five string operators: Equal, NotEqual, StartsWith, EndsWith or Contains. The
 * operator lives in an undoable property and the value lives in a read-only ConditionValueKeeper
 * child. Event relays republish the keeper's changes as this node's StringValue and
 * StringValueManualDisplayName changes. The node can be built directly, from library XML or from
 * binary serialization, and each path finishes by wiring those relays. ConfigureRuleDefinitions
 * turns the condition into an expression text plus a value argument, escaping literal text by
 * operator, and GetDisplayName builds the matching localized label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    [Serializable]
    [ApiVersion("4.0.0")]
    [PersistenceVersion(9, 0)]
    public sealed class StringRuleCondition : RuleCondition
    {
        /// <summary>
        /// Undoable holder for the operator. ComparisonOperator, Operator and the expression
        /// building all read it through Value.
        /// </summary>
        private readonly UndoableProperty<StringComparisonOperator> comparisonOperator;
        /// <summary>
        /// Keeper of the condition value and its manual display name. It is registered once per
        /// constructor as a read-only property, so the reference stays fixed while the keeper's own
        /// properties change.
        /// </summary>
        private readonly ConditionValueKeeper value;

        [ApiVersion("4.0.0")]
        public abstract class PropertyNames : RuleCondition.PropertyNames
        {
            protected PropertyNames()
            {
            }

            [ApiVersion("4.0.0")]
            public static readonly PropertyName ComparisonOperator = CreatePropertyName("ComparisonOperator");

            [ApiVersion("4.0.0")]
            public static readonly PropertyName StringValue = CreatePropertyName("StringValue");

            [ApiVersion("4.0.0")]
            public static readonly PropertyName StringValueManualDisplayName = CreatePropertyName("StringValueManualDisplayName");
        }

        /// <summary>
        /// Registers the operator first and then the keeper. The event relays are wired last, once
        /// both properties exist.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal StringRuleCondition(StringComparisonOperator comparisonOperator, ConditionValue value)
        {
            CreateProperty(PropertyNames.ComparisonOperator, out this.comparisonOperator, comparisonOperator);
            CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, new ConditionValueKeeper(value), out this.value);
            InitEventRelays();
        }

        internal StringRuleCondition(LibraryXmlDeserializationNode node)
            : base(node)
        {
            // The operator is stored by name and compared with ordinal string equality. Any other
            // text, such as "equal" in lower case, throws a serialization exception.
            string comparisonOperatorString = node.DeserializeString("StringComparisonOperator");
            var comparisonOperatorValue = comparisonOperatorString == "Equal" ? StringComparisonOperator.Equal : (
                                          comparisonOperatorString == "NotEqual" ? StringComparisonOperator.NotEqual : (
                                          comparisonOperatorString == "StartsWith" ? StringComparisonOperator.StartsWith : (
                                          comparisonOperatorString == "EndsWith" ? StringComparisonOperator.EndsWith : (
                                          comparisonOperatorString == "Contains" ? StringComparisonOperator.Contains :
                                          throw LibraryXmlDeserializationNode.CreateSerializationException("{0} is not a valid enum member", comparisonOperatorString)))));

            // Reads the value from the "Value" container child, the same name
            // SerializeToLibraryXml writes.
            var valueKeeper = new ConditionValueKeeper(node.DeserializeSingleChildContainer<ConditionValue>("Value"));
            CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, valueKeeper, out this.value);
            CreateProperty(PropertyNames.ComparisonOperator, out this.comparisonOperator, comparisonOperatorValue);
            InitEventRelays();
        }

        internal StringRuleCondition(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back the entries GetObjectData writes, under the same property names.
            DeserializeProperty(info, context, PropertyNames.ComparisonOperator, out this.comparisonOperator);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, out this.value);
            InitEventRelays();
        }

        public StringComparisonOperator ComparisonOperator
        {
            [ApiVersion("4.0.0")]
            get
            {
                return comparisonOperator.Value;
            }
            [ApiVersion("4.0.0")]
            set
            {
                comparisonOperator.Value = value;
            }
        }

        public ConditionValue StringValue
        {
            [ApiVersion("4.0.0")]
            get
            {
                return value.ConditionValue;
            }
            [ApiVersion("4.0.0")]
            set
            {
                // A null value is rejected by contract before it reaches the keeper.
                Contract.Requires(value != null);
                this.value.ConditionValue = value;
            }
        }

        public string StringValueManualDisplayName
        {
            [ApiVersion("4.0.0")]
            get
            {
                return value.ManualDisplayName;
            }
            [ApiVersion("4.0.0")]
            set
            {
                this.value.ManualDisplayName = value;
            }
        }

        /// <summary>
        /// Returns the held keeper itself, so callers reach its live properties.
        /// </summary>
        internal ConditionValueKeeper ValueKeeper
        {
            get
            {
                return value;
            }
        }

        /// <summary>
        /// Format templates whose {0} receives the escaped value. Equal and NotEqual compare
        /// directly. The pattern operators use ~= with the text inside quotes, anchored with ^ for
        /// StartsWith and $ for EndsWith, and unanchored for Contains.
        /// </summary>
        private string Operator
        {
            get
            {
                switch (comparisonOperator.Value)
                {
                    case StringComparisonOperator.Equal:
                        return "={0}";
                    case StringComparisonOperator.NotEqual:
                        return "!={0}";
                    case StringComparisonOperator.StartsWith:
                        return "~=\"^{0}\"";
                    case StringComparisonOperator.EndsWith:
                        return "~=\"{0}$\"";
                    case StringComparisonOperator.Contains:
                        return "~=\"{0}\"";
                    default:
                        throw new EnumNotImplementedException<StringComparisonOperator>(comparisonOperator.Value);
                }
            }
        }

        internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor)
        {
            // Appearance reacts to manual display name edits as well as to everything the
            // calculation trigger covers.
            var valueMethodTrigger = Trigger.CreateSubTreeTrigger(ancestor, typeof(StringRuleCondition), PropertyNames.StringValueManualDisplayName);
            var calculationTrigger = CreateCalculationSubTreeTrigger(ancestor);
            return Trigger.CreateCompositeTrigger(valueMethodTrigger, calculationTrigger);
        }

        /// <summary>
        /// Only the operator and the value affect calculation; the manual display name is not part
        /// of this trigger.
        /// </summary>
        internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode coloringAncestor)
        {
            return Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(StringRuleCondition),
                PropertyNames.ComparisonOperator, PropertyNames.StringValue);
        }

        internal override string GetDisplayName(RuleResultKey ruleResultKey, string manualDisplayName)
        {
            // A non-null manual name wins unchanged, even when it is empty.
            if (manualDisplayName != null)
                return manualDisplayName;

            var string1DisplayTemplate =
                ComparisonOperator == StringComparisonOperator.Equal ? Resources.ColorRuleOperatorEqual :
                    ComparisonOperator == StringComparisonOperator.NotEqual ? Resources.ColorRuleOperatorNotEqual :
                        ComparisonOperator == StringComparisonOperator.StartsWith ? Resources.ColorRuleOperatorStartsWith :
                            ComparisonOperator == StringComparisonOperator.EndsWith ? Resources.ColorRuleOperatorEndsWith :
                                ComparisonOperator == StringComparisonOperator.Contains ? Resources.ColorRuleOperatorContains :
                                    throw new EnumNotImplementedException<StringComparisonOperator>(ComparisonOperator);

            // With a result key the label shows the value resolved for that result; without one it
            // shows the keeper's automatic display name.
            if (ruleResultKey != null)
            {
                return Localization.FormatInvariant(string1DisplayTemplate, value.GetValueOrDisplayString(ruleResultKey));
            }
            else
            {
                return Localization.FormatInvariant(string1DisplayTemplate, value.AutomaticDisplayName);
            }
        }

        /// <summary>
        /// Cached static delegates. Each casts the node to StringRuleCondition, so they only fit
        /// relays registered on this type.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ValueKeeperTrigger = ValueKeeperTrigger_;
        private static readonly StatelessDependencyDeclarer StringValueManualDisplayNameTrigger = StringValueManualDisplayNameTrigger_;

        private static Trigger ValueKeeperTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((StringRuleCondition)node).value,
                ConditionValueKeeper.PropertyNames.ConditionValue);
        }

        private static Trigger StringValueManualDisplayNameTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((StringRuleCondition)node).value,
                ConditionValueKeeper.PropertyNames.ManualDisplayName);
        }

        internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, Guid id, ColorAxis colorAxis, bool? evaluatePerTrellisOverride, QualifiedTypeCheckContext typeCheckContextOverride, bool filterOut)
        {
            // Only expression and literal values produce a rule definition; for any other value
            // type the condition adds nothing.
            if (value.ConditionValue.Type != ConditionValueType.Expression && value.ConditionValue.Type != ConditionValueType.Literal)
                return;

            string highExpression = value.ConditionValue.CreateValueExpression(context.PlaceHolderColumn);
            // Under the pattern operators, literal text is regex-escaped so that its characters
            // match verbatim. Only Equal and NotEqual get quotes added here, because the
            // pattern templates already supply their own.
            if (value.ConditionValue.Type == ConditionValueType.Literal)
            {
                highExpression = ComparisonOperator == StringComparisonOperator.Equal || ComparisonOperator == StringComparisonOperator.NotEqual
                    ? ExpressionUtilities.EscapeStringLiteralWithoutPreprocessor(highExpression)
                    : Escape(highExpression);
            }

            // Starts from the placeholder column's expression and wraps it in String(...) whenever
            // an Axis ancestor exists.
            string lowExpression = context.PlaceHolderColumn.Expression;
            if (Context.GetAncestor<Axis>() != null)
                lowExpression = "String(" + lowExpression + ")";

            // Example: with placeholder expression E, no Axis ancestor, StartsWith and the literal
            // a.b, Escape yields a\\.b and the result is E~="^a\\.b".
            lowExpression = lowExpression + string.Format(CultureInfo.InvariantCulture, Operator, highExpression); //Apply the operator

            // This is the value handed to the rule as a separate argument, which the rule's display
            // name shows. Its literals are always quoted, whatever the operator, and never regex-escaped.
            var value1 = value.ConditionValue.CreateValueExpression(context.PlaceHolderColumn);
            if (value.ConditionValue.Type == ConditionValueType.Literal)
            {
                value1 = ExpressionUtilities.EscapeStringLiteralWithoutPreprocessor(value1);
            }

            // Adds exactly one definition per call. A supplied type-check context overrides the
            // builder's own.
            configurationBuilder.RuleDefinitions.Add(new RuleDefinition(
                typeCheckContextOverride ?? configurationBuilder.TypeCheckContext,
                configurationBuilder.MethodRegistry,
                context,
                id,
                configurationBuilder.DataConfiguration.HasInner,
                lowExpression,
                new List<string> { value1 },
                configurationBuilder.DataConfiguration.ViewName,
                evaluatePerTrellisOverride,
                filterOut, configurationBuilder.DataConfiguration.Warnings));
        }

        internal override void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeto)
        {
            base.SerializeToLibraryXml(nodeToSerializeto);
            // These names must stay in step with the names the XML constructor accepts.
            var comparisonOperatorValue = ComparisonOperator == StringComparisonOperator.Equal ? "Equal" :
                ComparisonOperator == StringComparisonOperator.NotEqual ? "NotEqual" :
                    ComparisonOperator == StringComparisonOperator.StartsWith ? "StartsWith" :
                        ComparisonOperator == StringComparisonOperator.EndsWith ? "EndsWith" :
                            ComparisonOperator == StringComparisonOperator.Contains ? "Contains" :
                                throw new EnumNotImplementedException<StringComparisonOperator>(ComparisonOperator);
            // The operator is written by name and the value goes into a "Value" container.
            nodeToSerializeto.Add("StringComparisonOperator", comparisonOperatorValue);
            nodeToSerializeto.AddContainerChild("Value").AddChild(value.ConditionValue);
        }

        internal override ColorRule CreateColorRule(System.Drawing.Color color)
        {
            // The color rule receives this condition and the chosen color.
            return new StringColorRule(this, color);
        }

        internal override IEnumerable<QualifiedName> GetReferencedColumnNames()
        {
            // Column references come only from the keeper's value.
            return value.GetReferencedColumnNames();
        }

        #region ISerializable Members

        /// <summary>
        /// Writes the base data, then the operator and the keeper under the names the binary
        /// constructor reads.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, comparisonOperator);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, value);
        }
        #endregion

        /// <summary>
        /// Called at the end of every constructor. Relays the keeper's ConditionValue and
        /// ManualDisplayName changes as this node's StringValue and StringValueManualDisplayName,
        /// propagated in affected views.
        /// </summary>
        void InitEventRelays()
        {
            CreateEventRelay(PropertyNames.StringValue, ValueKeeperTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.StringValueManualDisplayName, StringValueManualDisplayNameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }

        /// <summary>
        /// Names kept private because ValueKeeper is internal state, used only for property
        /// registration and serialization.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName ValueKeeper = CreatePropertyName("ValueKeeper");
        }

        #region Escape functions

        /// <summary>
        /// Prepares literal text for the quoted pattern templates. Regex metacharacters get a
        /// backslash first, then quotes, backslashes and control characters are rewritten for the
        /// quoted text. Example: a.b becomes a\.b, and then a\\.b once backslashes are doubled.
        /// </summary>
        static string Escape(string s)
        {
            #region Replacements
            s = s.ReplaceOrdinal("*", "\\*");
            s = s.ReplaceOrdinal("+", "\\+");
            s = s.ReplaceOrdinal("?", "\\?");
            s = s.ReplaceOrdinal("|", "\\|");
            s = s.ReplaceOrdinal("{", "\\{");
            s = s.ReplaceOrdinal("[", "\\[");
            s = s.ReplaceOrdinal("(", "\\(");
            s = s.ReplaceOrdinal(")", "\\)");
            s = s.ReplaceOrdinal("^", "\\^");
            s = s.ReplaceOrdinal("$", "\\$");
            s = s.ReplaceOrdinal(".", "\\.");
            s = s.ReplaceOrdinal("£", "\\£");

            // Each double quote is doubled because the pattern templates wrap the text in quotes.
            s = s.ReplaceOrdinal("\"", "\"\"");

            // This runs after the metacharacter step, so the backslashes added there are doubled
            // too.
            s = s.ReplaceOrdinal("\\", @"\\");

            // Control characters are replaced after backslash doubling, so the single backslash in
            // each new sequence is not doubled again.
            s = s.ReplaceOrdinal("\b", @"\b");
            s = s.ReplaceOrdinal("\t", @"\t");
            s = s.ReplaceOrdinal("\n", @"\n");
            s = s.ReplaceOrdinal("\f", @"\f");
            s = s.ReplaceOrdinal("\r", @"\r");
            #endregion

            return s;
        }

        #endregion
    }
}
