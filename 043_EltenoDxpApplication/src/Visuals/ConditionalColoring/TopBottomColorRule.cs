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
	/// Represents a rule defining a selection, such as a series of top or bottom values (for example 'Top 20').
	/// </summary>
	[Serializable()]
	[ApiVersion("3.1.0")]
	[PersistenceVersion(9, 0)]
	public sealed class TopBottomColorRule : ConditionalColorRule
	{
		[DoNotUseOutsideAssembly]
		internal TopBottomColorRule(RuleCondition ruleCondition, System.Drawing.Color color)
			: base(color, ruleCondition)
		{
			// Every constructor calls InitEventRelays, so changes to Rank, IsBottom and the manual
			// display name are relayed however the rule was created or restored.
			InitEventRelays();
		}

		[DoNotUseOutsideAssembly]
		internal TopBottomColorRule(bool isBottom, ConditionValue rank, System.Drawing.Color color)
			: base(color, new TopBottomRuleCondition(isBottom, rank))
		{
			InitEventRelays();
		}

		internal TopBottomColorRule(LibraryXmlDeserializationNode node)
			: base(node, new TopBottomRuleCondition(node))
		{
			InitEventRelays();
		}

		/// <summary>
		/// Used when restoring from binary serialization. The relays are not part of the serialized
		/// data and are rebuilt here.
		/// </summary>
		private TopBottomColorRule(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			InitEventRelays();
		}

		/// <summary>
		/// Gets or sets the rank of the rule.
		/// </summary>
		[ApiVersion("3.1.0")]
		public ConditionValue Rank
		{
			// TopBottomRuleCondition yields null when the condition passed to the first
			// constructor is not a TopBottomRuleCondition. In that case these accessors throw
			// NullReferenceException.
			get { return TopBottomRuleCondition.Rank; }
			set { TopBottomRuleCondition.Rank = value; }
		}

		/// <summary>
		/// Gets or sets the rank selection display name for when <see cref="Rank"/> is set to Manual.
		/// </summary>
		[ApiVersion("3.1.0")]
		public string RankManualDisplayName
		{
			get { return TopBottomRuleCondition.RankManualDisplayName; }
			set { TopBottomRuleCondition.RankManualDisplayName = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the rule is a top or bottom rule.
		/// </summary>
		[ApiVersion("3.1.0")]
		public bool IsBottom
		{
			get { return TopBottomRuleCondition.IsBottom; }
			set { TopBottomRuleCondition.IsBottom = value; }
		}

		internal TopBottomRuleCondition TopBottomRuleCondition
		{
			get { return RuleCondition as TopBottomRuleCondition; }
		}

		/// <summary>
		/// These are shared static delegates, so registering relays does not allocate a new
		/// declarer for each rule.
		/// </summary>
		static readonly StatelessDependencyDeclarer RankTrigger = RankTrigger_;
		static readonly StatelessDependencyDeclarer IsBottomTrigger = IsBottomTrigger_;
		static readonly StatelessDependencyDeclarer RankManualDisplayNameTrigger = RankManualDisplayNameTrigger_;

		/// <summary>
		/// Provides a set of static fields used to access properties that are related to the <see cref="TopBottomColorRule"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : ConditionalColorRule.PropertyNames
		{
			/// <summary>
			/// Contains the name of the rank property. This corresponds to the <see cref="TopBottomColorRule.Rank"/> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Rank = DocumentNode.PropertyNames.CreatePropertyName("Rank");

			/// <summary>
			/// Contains the name of the top/bottom property. This corresponds to the <see cref="TopBottomColorRule.IsBottom"/> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName IsBottom = DocumentNode.PropertyNames.CreatePropertyName("IsBottom");

			/// <summary>
			/// Contains the name of the rank manual display name property. This corresponds to the <see cref="TopBottomColorRule.RankManualDisplayName"/> property.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName RankManualDisplayName = DocumentNode.PropertyNames.CreatePropertyName("RankManualDisplayName");

			/// <summary>
			/// No instances of the <see cref="PropertyNames"/> class can be created.
			/// </summary>
			protected PropertyNames() { }
		}

		/// <summary>
		/// This casts the node to TopBottomColorRule and is meant only for the relays registered by
		/// this class.
		/// </summary>
		private static Trigger RankTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((TopBottomColorRule)node).RuleCondition, TopBottomRuleCondition.PropertyNames.Rank);
		}
		private static Trigger IsBottomTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((TopBottomColorRule)node).RuleCondition, TopBottomRuleCondition.PropertyNames.IsBottom);
		}
		private static Trigger RankManualDisplayNameTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((TopBottomColorRule)node).RuleCondition, TopBottomRuleCondition.PropertyNames.RankManualDisplayName);
		}

		/// <summary>
		/// Each rule-level property name is paired with the condition property it mirrors. A new
		/// condition property needs an entry here to raise change events on the rule.
		/// </summary>
		private void InitEventRelays()
		{
			CreateEventRelay(PropertyNames.Rank, RankTrigger);
			CreateEventRelay(PropertyNames.IsBottom, IsBottomTrigger);
			CreateEventRelay(PropertyNames.RankManualDisplayName, RankManualDisplayNameTrigger);
		}

		protected override string LibraryXmlTypeName
		{
			// This is the persisted XML type name. Changing it affects loading of saved documents.
			get { return "TopBottomColorRule"; }
		}

		internal override RuleCondition DeserializeRuleConditionFromBefore40(SerializationInfo info, StreamingContext context)
		{
			return new TopBottomRuleCondition(info, context);
		}

		internal override HighlightRule GetRule()
		{
			return new HighlightRule
			{
				DisplayName = DisplayName,
				StartValue = TopBottomRuleCondition.ValueKeeper
			};
		}

		/// <summary>
		/// Unlike the threshold rule, the key is always passed to GetDisplayName, regardless of
		/// displayActualValue. There is always exactly one entry, and includeUnused is not used.
		/// </summary>
		internal override IEnumerable<ColorLegendEntry> GetLegendColors(RuleResultKey key, bool displayActualValue, int ruleIndex, bool includeUnused)
		{
			yield return new ColorLegendEntry(
						DocumentNodeId,
						Guid.Empty,
						null,
						GetDisplayName(key),
						Color,
						ruleIndex,
						false,
						false,
						true);
		}
	}
}
