using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Configuration.ColorBy;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Represents a rule defining a threshold.
	/// </summary>
	[Serializable()]
	[ApiVersion("3.1.0")]
	[PersistenceVersion(9, 0)]
	public sealed class ThresholdColorRule : ConditionalColorRule
	{
		[DoNotUseOutsideAssembly]
		internal ThresholdColorRule(RuleCondition ruleCondition, System.Drawing.Color color)
			: base(color, ruleCondition)
		{
			// Every constructor calls InitEventRelays, so property change notifications from the
			// condition are relayed however the rule is created, including restored rules.
			InitEventRelays();
		}

		[DoNotUseOutsideAssembly]
		internal ThresholdColorRule(RuleComparisonOperator comparisonOperator, ConditionValue value, System.Drawing.Color color)
			: base(color, new ThresholdRuleCondition(comparisonOperator, value))
		{
			InitEventRelays();
		}

		internal ThresholdColorRule(LibraryXmlDeserializationNode node)
			: base(node, new ThresholdRuleCondition(node))
		{
			InitEventRelays();
		}

		/// <summary>
		/// Used when restoring from binary serialization. The event relays are not serialized state
		/// and must be created again here.
		/// </summary>
		private ThresholdColorRule(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			InitEventRelays();
		}

		/// <summary>
		/// Gets or sets the comparison operator to use when comparing with a Threshold.
		/// </summary>
		[ApiVersion("3.1.0")]
		public RuleComparisonOperator ComparisonOperator
		{
			// These accessors go through ThresholdRuleCondition, which uses "as" and yields null
			// when RuleCondition is not a ThresholdRuleCondition. The first constructor accepts
			// any RuleCondition, so a different kind of condition makes these accessors throw
			// NullReferenceException.
			get { return ThresholdRuleCondition.ComparisonOperator; }
			set { ThresholdRuleCondition.ComparisonOperator = value; }
		}

		/// <summary>
		/// Gets or sets the Threshold to compare with.
		/// </summary>
		[ApiVersion("3.1.0")]
		public ConditionValue Threshold
		{
			get { return ThresholdRuleCondition.Threshold; }
			set { ThresholdRuleCondition.Threshold = value; }
		}

		/// <summary>
		/// Gets or sets the Threshold selection display name for when Threshold is set to Manual.
		/// </summary>
		[ApiVersion("3.1.0")]
		public string ThresholdManualDisplayName
		{
			get { return ThresholdRuleCondition.ThresholdManualDisplayName; }
			set { ThresholdRuleCondition.ThresholdManualDisplayName = value; }
		}

		internal ThresholdRuleCondition ThresholdRuleCondition
		{
			// This returns null rather than throwing when the stored condition has another type.
			get { return RuleCondition as ThresholdRuleCondition; }
		}

		/// <summary>
		/// These delegates are held in static fields so that one delegate instance per trigger is
		/// shared by all rules rather than created per instance.
		/// </summary>
		static readonly StatelessDependencyDeclarer ComparisonOperatorTrigger = ComparisonOperatorTrigger_;
		static readonly StatelessDependencyDeclarer ThresholdTrigger = ThresholdTrigger_;
		static readonly StatelessDependencyDeclarer ThresholdManualDisplayNameTrigger = ThresholdManualDisplayNameTrigger_;

		/// <summary>
		/// Provides a set of static fields used to access properties that are related to the <see cref="ThresholdColorRule"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : ConditionalColorRule.PropertyNames
		{
			/// <summary>
			/// Contains the name of the comparison operator property. This corresponds to the <see cref="ThresholdColorRule.ComparisonOperator"/> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName ComparisonOperator = DocumentNode.PropertyNames.CreatePropertyName("ComparisonOperator");

			/// <summary>
			/// Contains the name of the threshold property. This corresponds to the <see cref="ThresholdColorRule.Threshold"/> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Threshold = DocumentNode.PropertyNames.CreatePropertyName("Threshold");

			/// <summary>
			/// Contains the name of the threshold manual display name property. This corresponds to the <see cref="ThresholdColorRule.ThresholdManualDisplayName"/> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName ThresholdManualDisplayName = DocumentNode.PropertyNames.CreatePropertyName("ThresholdManualDisplayName");

			/// <summary>
			/// No instances of the <see cref="PropertyNames"/> class can be created.
			/// </summary>
			protected PropertyNames() { }
		}

		/// <summary>
		/// The node is cast to ThresholdColorRule, so this declarer is valid only for relays that
		/// InitEventRelays registers on this class.
		/// </summary>
		private static Trigger ComparisonOperatorTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ThresholdColorRule)node).RuleCondition, ThresholdRuleCondition.PropertyNames.ComparisonOperator);
		}
		private static Trigger ThresholdTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ThresholdColorRule)node).RuleCondition, ThresholdRuleCondition.PropertyNames.Threshold);
		}
		private static Trigger ThresholdManualDisplayNameTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((ThresholdColorRule)node).RuleCondition, ThresholdRuleCondition.PropertyNames.ThresholdManualDisplayName);
		}

		/// <summary>
		/// Each relay maps a property name on this rule to the same-named property on the
		/// condition. A property added to the condition needs a matching name, trigger and relay
		/// here, or its changes will not surface on the rule.
		/// </summary>
		private void InitEventRelays()
		{
			CreateEventRelay(PropertyNames.ComparisonOperator, ComparisonOperatorTrigger);
			CreateEventRelay(PropertyNames.Threshold, ThresholdTrigger);
			CreateEventRelay(PropertyNames.ThresholdManualDisplayName, ThresholdManualDisplayNameTrigger);
		}

		protected override string LibraryXmlTypeName
		{
			// This string is the type name used in library XML. Changing it affects reading of
			// previously written documents.
			get { return "ThresholdColorRule"; }
		}

		/// <summary>
		/// Reads the condition from the older binary format, in which it was stored together with
		/// the rule's own fields.
		/// </summary>
		internal override RuleCondition DeserializeRuleConditionFromBefore40(SerializationInfo info, StreamingContext context)
		{
			return new ThresholdRuleCondition(info, context);
		}

		internal override HighlightRule GetRule()
		{
			return new HighlightRule
			{
				DisplayName = DisplayName,
				StartValue = ThresholdRuleCondition.ValueKeeper
			};
		}

		/// <summary>
		/// Only when displayActualValue is true is the key passed on, letting the legend text
		/// reflect the evaluated value; otherwise a null key is passed. The rule always contributes
		/// exactly one legend entry, and includeUnused is ignored.
		/// </summary>
		internal override IEnumerable<ColorLegendEntry> GetLegendColors(RuleResultKey key, bool displayActualValue, int ruleIndex, bool includeUnused)
		{
			yield return new ColorLegendEntry(
						DocumentNodeId,
						Guid.Empty,
						null,
							   GetDisplayName(displayActualValue ? key : null),
						Color,
						ruleIndex,
						false,
						false,
						true);
		}
	}
}
