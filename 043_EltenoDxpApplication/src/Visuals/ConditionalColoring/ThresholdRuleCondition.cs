/*
 * Stores a comparison operator and a threshold value for conditional coloring, and turns them into
 * rule definitions whose expression is the placeholder column's expression, an operator symbol and
 * the threshold's value expression. The threshold and its manual display name are kept in a
 * ConditionValueKeeper. Event relays turn changes on that keeper into changes of this node's
 * Threshold and ThresholdManualDisplayName. Static trigger factories let ancestors react to the
 * operator, the threshold and the display name. Library XML stores the operator as its enum member
 * name plus a "Value" container, while binary serialization stores both properties under their
 * property names. Every constructor must finish by calling InitEventRelays once both fields are
 * set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents a rule for determining matching records by comparing each record value for a
	/// specific axis expression with a static threshold value.
	/// </summary>
	[Serializable]
	[ApiVersion("4.0.0")]
	[PersistenceVersion(9, 0)]
	public sealed class ThresholdRuleCondition : RuleCondition
	{
		/// <summary>
		/// Undoable operator; it drives the expression symbol in Operator, the display-name pattern
		/// and the XML string.
		/// </summary>
		private readonly UndoableProperty<RuleComparisonOperator> comparisonOperator;
		/// <summary>
		/// Keeper owned as a read-only child property; Threshold, ThresholdManualDisplayName and
		/// ValueKeeper all read or write through it.
		/// </summary>
		private readonly ConditionValueKeeper value;

		/// <summary>
		/// Shared by all instances; each declarer is given a node and builds a property trigger on
		/// that node's keeper, and InitEventRelays binds them to the public property names.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ValueKeeperTrigger = new StatelessDependencyDeclarer(ValueKeeperTrigger_);
		private static readonly StatelessDependencyDeclarer ThresholdManualDisplayNameTrigger = new StatelessDependencyDeclarer(ThresholdManualDisplayNameTrigger_);

		/// <summary>
		/// Provides names for the properties defined by the ThresholdRuleCondition class in addition to its base classes.
		/// </summary>
		[ApiVersion("4.0.0")]
		public abstract new class PropertyNames : RuleCondition.PropertyNames
		{
			/// <summary>
			/// Prevents a default instance of the ThresholdRuleCondition.PropertyNames class from being created.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Gets the name of the <see cref="ComparisonOperator"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ComparisonOperator = CreatePropertyName("ComparisonOperator");

			/// <summary>
			/// Gets the name of the <see cref="Threshold"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Threshold = CreatePropertyName("Threshold");

			/// <summary>
			/// Gets the name of the <see cref="ThresholdManualDisplayName"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ThresholdManualDisplayName = CreatePropertyName("ThresholdManualDisplayName");
		}

		/// <summary>
		/// Holds names that are not part of the public PropertyNames, here only the keeper's
		/// storage name.
		/// </summary>
		private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName ValueKeeper = CreatePropertyName("ValueKeeper");
		}

		[DoNotUseOutsideAssembly]
		internal ThresholdRuleCondition(RuleComparisonOperator comparisonOperator, ConditionValue value)
		{
			// The same names are read back by the serialization constructor and written by
			// GetObjectData.
			this.CreateProperty(PropertyNames.ComparisonOperator, out this.comparisonOperator, comparisonOperator);
			this.CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, new ConditionValueKeeper(value), out this.value);

			// Relays read this.value, so they can only be created after the keeper property
			// exists.
			InitEventRelays();
		}

		internal ThresholdRuleCondition(LibraryXmlDeserializationNode node)
			: base(node)
		{
			// The operator is stored by enum member name and matched exactly, case included; for
			// example "GreaterOrEqual" gives GreaterOrEqual, while any other text, null included,
			// throws a serialization exception. The Equal start value is only a default, because
			// every branch either assigns or throws.
			var comparisonOperatorString = node.DeserializeString("RuleComparisonOperator");
			var comparisonOperator = RuleComparisonOperator.Equal;
			if (comparisonOperatorString == "Less")
			{
				comparisonOperator = RuleComparisonOperator.Less;
			}
			else if (comparisonOperatorString == "LessOrEqual")
			{
				comparisonOperator = RuleComparisonOperator.LessOrEqual;
			}
			else if (comparisonOperatorString == "Equal")
			{
				comparisonOperator = RuleComparisonOperator.Equal;
			}
			else if (comparisonOperatorString == "NotEqual")
			{
				comparisonOperator = RuleComparisonOperator.NotEqual;
			}
			else if (comparisonOperatorString == "Greater")
			{
				comparisonOperator = RuleComparisonOperator.Greater;
			}
			else if (comparisonOperatorString == "GreaterOrEqual")
			{
				comparisonOperator = RuleComparisonOperator.GreaterOrEqual;
			}
			else
			{
				throw LibraryXmlDeserializationNode.CreateSerializationException("{0} is not a valid enum member", comparisonOperatorString);
			}

			// The threshold is the single child of the "Value" container, the layout
			// SerializeToLibraryXml writes.
			var value = new ConditionValueKeeper(node.DeserializeSingleChildContainer<ConditionValue>("Value"));

			CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, value, out this.value);
			CreateProperty(PropertyNames.ComparisonOperator, out this.comparisonOperator, comparisonOperator);

			InitEventRelays();
		}

		internal ThresholdRuleCondition(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The names read here match what GetObjectData writes, so any rename must change both.
			DeserializeProperty(info, context, PropertyNames.ComparisonOperator, out this.comparisonOperator);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, out this.value);

			InitEventRelays();
		}

		/// <summary>
		/// Gets or sets the comparison operator for this rule condition.
		/// </summary>
		[ApiVersion("4.0.0")]
		public RuleComparisonOperator ComparisonOperator
		{
			get
			{
				return this.comparisonOperator.Value;
			}
			set
			{
				this.comparisonOperator.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="Elteno.Dxp.Application.Visuals.ConditionalColoring.ConditionValue"/> that
		/// represents the threshold value.
		/// </summary>
		/// <remarks>
		/// The type of condition value chosen determines how the threshold value is evaluated.
		/// </remarks>
		[ApiVersion("4.0.0")]
		public ConditionValue Threshold
		{
			get
			{
				return value.ConditionValue;
			}
			set
			{
				this.value.ConditionValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the manual display name for the threshold value.
		/// </summary>
		[ApiVersion("4.0.0")]
		public string ThresholdManualDisplayName
		{
			get
			{
				return value.ManualDisplayName;
			}
			set
			{
				this.value.ManualDisplayName = value;
			}
		}

		internal ConditionValueKeeper ValueKeeper
		{
			get
			{
				return value;
			}
		}

		/// <summary>
		/// Symbol placed between the placeholder expression and the value expression; for example
		/// NotEqual gives "!=", and an unknown enum value throws.
		/// </summary>
		private string Operator
		{
			get
			{
				switch (comparisonOperator.Value)
				{
					case RuleComparisonOperator.Less:
						return "<";
					case RuleComparisonOperator.LessOrEqual:
						return "<=";
					case RuleComparisonOperator.Equal:
						return "=";
					case RuleComparisonOperator.GreaterOrEqual:
						return ">=";
					case RuleComparisonOperator.Greater:
						return ">";
					case RuleComparisonOperator.NotEqual:
						return "!=";
					default:
						throw new EnumNotImplementedException<RuleComparisonOperator>(comparisonOperator.Value);
				}
			}
		}

		/// <summary>
		/// Creates the appearance sub tree trigger.
		/// </summary>
		/// <returns>The created trigger.</returns>
		internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor)
		{
			// If the color or the color selection changes, we need to re-evaluate color expressions, hence the inclusion of CreateCalculationTrigger here.
			Trigger calculationSubTreeTrigger = CreateCalculationSubTreeTrigger(ancestor);
			// Display-name edits change only appearance, so they are added here and kept out of
			// the calculation trigger, which this trigger is combined with.
			Trigger appearanceSubTreeTrigger = Trigger.CreateSubTreeTrigger(ancestor, typeof(ThresholdRuleCondition), PropertyNames.ThresholdManualDisplayName);
			return Trigger.CreateCompositeTrigger(appearanceSubTreeTrigger, calculationSubTreeTrigger);
		}

		/// <summary>
		/// Creates a trigger that triggers on calculation properties of the specified ancestor and its children that are visible within the ColoringRuleNode context
		/// </summary>
		internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode coloringAncestor)
		{
			// Only the operator and the threshold affect evaluation, so only they invalidate the
			// calculation.
			return Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(ThresholdRuleCondition), PropertyNames.ComparisonOperator, PropertyNames.Threshold);
		}

		/// <summary>
		/// Gets the automatic display name for the threshold value when applicable (otherwise uses the name specified by the user).
		/// </summary>
		internal override string GetDisplayName(RuleResultKey ruleResultKey, string manualDisplayName)
		{
			// A non-null manual name, even an empty one, replaces the generated text.
			if (manualDisplayName != null)
			{
				return manualDisplayName;
			}

			else
			{
				string pattern;
				switch (ComparisonOperator)
				{
					case RuleComparisonOperator.Less:
						pattern = Resources.ColorRuleOperatorLess;
						break;
					case RuleComparisonOperator.LessOrEqual:
						pattern = Resources.ColorRuleOperatorLessOrEqual;
						break;
					case RuleComparisonOperator.Equal:
						pattern = Resources.ColorRuleOperatorEqual;
						break;
					case RuleComparisonOperator.NotEqual:
						pattern = Resources.ColorRuleOperatorNotEqual;
						break;
					case RuleComparisonOperator.Greater:
						pattern = Resources.ColorRuleOperatorGreater;
						break;
					case RuleComparisonOperator.GreaterOrEqual:
						pattern = Resources.ColorRuleOperatorGreaterOrEqual;
						break;
					default:
						throw new EnumNotImplementedException<RuleComparisonOperator>(ComparisonOperator);
				}

				// Each pattern is formatted with a single argument. With no result key, that
				// argument is the keeper's automatic name; with a key, it is the keeper's manual
				// name, or if that is null, its display-and-value string for that key.
				if (ruleResultKey == null)
				{
					return Localization.FormatInvariant(pattern, value.AutomaticDisplayName);
				}
				else
				{
					return Localization.FormatInvariant(pattern, this.value.ManualDisplayName ?? this.value.GetDisplayAndValueString(ruleResultKey));
				}
			}
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, Guid id, ColorAxis colorAxis, bool? evaluatePerTrellisOverride, QualifiedTypeCheckContext typeCheckContextOverride, bool filterOut)
		{
			bool isUnnecessarilySpecifyingColorColumn = colorAxis != null
				&& colorAxis.AxisMode == AxisMode.Categorical
				&& ComparisonOperator == RuleComparisonOperator.Equal
				&& ComparisonOperator == RuleComparisonOperator.NotEqual;
			if (isUnnecessarilySpecifyingColorColumn)
			{
				return; // do not create a definition for this rule
			}

			// With a placeholder expression P, the Greater operator and a value expression V, the
			// full expression is "P>V", with no spaces added.
			string placeHolderExpression = context.PlaceHolderColumn.Expression;
			string fullExpression = placeHolderExpression + Operator + value.ConditionValue.CreateValueExpression(context.PlaceHolderColumn);

			// The value expression is passed a second time on its own, as a one-element list, next
			// to the full expression.
			var ruleDefinition = new RuleDefinition(
				typeCheckContextOverride ?? configurationBuilder.TypeCheckContext,
				configurationBuilder.MethodRegistry,
				context,
				id,
				configurationBuilder.DataConfiguration.HasInner,
				fullExpression,
				new List<string>(1) { value.ConditionValue.CreateValueExpression(context.PlaceHolderColumn) },
				configurationBuilder.DataConfiguration.ViewName,
				evaluatePerTrellisOverride,
				filterOut,
				configurationBuilder.DataConfiguration.Warnings);

			// One definition is added per call; a condition adds nothing only through the early
			// return above.
			configurationBuilder.RuleDefinitions.Add(ruleDefinition);
		}

		internal override void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeTo)
		{
			// Base content is written first, then the operator name and the "Value" container that
			// the XML constructor expects.
			base.SerializeToLibraryXml(nodeToSerializeTo);
			string comparisonOperatorString = null;
			switch (ComparisonOperator)
			{
				case RuleComparisonOperator.Less:
					comparisonOperatorString = "Less";
					break;
				case RuleComparisonOperator.LessOrEqual:
					comparisonOperatorString = "LessOrEqual";
					break;
				case RuleComparisonOperator.Equal:
					comparisonOperatorString = "Equal";
					break;
				case RuleComparisonOperator.NotEqual:
					comparisonOperatorString = "NotEqual";
					break;
				case RuleComparisonOperator.Greater:
					comparisonOperatorString = "Greater";
					break;
				case RuleComparisonOperator.GreaterOrEqual:
					comparisonOperatorString = "GreaterOrEqual";
					break;
				default:
					throw new EnumNotImplementedException<RuleComparisonOperator>(ComparisonOperator);
			}

			nodeToSerializeTo.Add("RuleComparisonOperator", comparisonOperatorString);
			// The threshold goes into a "Value" container as its only child.
			nodeToSerializeTo.AddContainerChild("Value").AddChild(this.value.ConditionValue);
		}

		internal override ColorRule CreateColorRule(Color color)
		{
			// The color rule wraps this condition together with the given color.
			return new ThresholdColorRule(this, color);
		}

		internal override IEnumerable<QualifiedName> GetReferencedColumnNames()
		{
			// Referenced columns come only from the threshold value; the operator refers to no
			// column.
			return this.value.GetReferencedColumnNames();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base class writes its data first, then this class adds the operator and the
			// keeper under the names its serialization constructor reads.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.comparisonOperator);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, this.value);
		}

		private static Trigger ValueKeeperTrigger_(DocumentNode node)
		{
			// The cast holds because the declarer is only registered on ThresholdRuleCondition
			// nodes by InitEventRelays.
			return Trigger.CreatePropertyTrigger(((ThresholdRuleCondition)node).value, ConditionValueKeeper.PropertyNames.ConditionValue);
		}

		private static Trigger ThresholdManualDisplayNameTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ThresholdRuleCondition)node).value, ConditionValueKeeper.PropertyNames.ManualDisplayName);
		}

		/// <summary>
		/// After this, a change of the keeper's ConditionValue raises a Threshold change on this
		/// node, and a change of ManualDisplayName raises a ThresholdManualDisplayName change.
		/// </summary>
		private void InitEventRelays()
		{
			CreateEventRelay(PropertyNames.Threshold, ValueKeeperTrigger);
			CreateEventRelay(PropertyNames.ThresholdManualDisplayName, ThresholdManualDisplayNameTrigger);
		}
	}
}
