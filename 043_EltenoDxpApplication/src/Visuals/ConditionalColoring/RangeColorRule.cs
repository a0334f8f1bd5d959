using System;
using System.Collections.Generic;
using System.Drawing;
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
	/// Class that represents a color rule using the range rule condition for retrieving the range boundaries.
	/// </summary>
	[Serializable]
	[PersistenceVersion(9, 0)]
	[ApiVersion("3.1.0")]
	public sealed class RangeColorRule : ConditionalColorRule
	{
		#region Fields

		/// <summary>
		/// Property names for the class.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : ConditionalColorRule.PropertyNames
		{
			protected PropertyNames() {}
			/// <summary>The start value used in the range rule condition.</summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName StartValue = DocumentNode.PropertyNames.CreatePropertyName("StartValue");
			/// <summary>The end value used in the range rule condition.</summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName EndValue = DocumentNode.PropertyNames.CreatePropertyName("EndValue");
			/// <summary>The string value used as display name for the start value. By setting this, the user can choose to display e.g. a date in a different way that the value used.</summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName StartValueManualDisplayName = DocumentNode.PropertyNames.CreatePropertyName("StartValueManualDisplayName");
			/// <summary>The string value used as display name for the end value. By setting this, the user can choose to display e.g. a date in a different way that the value used.</summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName EndValueManualDisplayName = DocumentNode.PropertyNames.CreatePropertyName("EndValueManualDisplayName");
		}
		#endregion

		#region Event trigger declarations

		private static readonly StatelessDependencyDeclarer StartValueTrigger = new StatelessDependencyDeclarer(StartValueTrigger_);
		private static readonly StatelessDependencyDeclarer EndValueTrigger = new StatelessDependencyDeclarer(EndValueTrigger_);
		private static readonly StatelessDependencyDeclarer StartValueManualDisplayNameTrigger = new StatelessDependencyDeclarer(StartValueManualDisplayNameTrigger_);
		private static readonly StatelessDependencyDeclarer EndValueManualDisplayNameTrigger = new StatelessDependencyDeclarer(EndValueManualDisplayNameTrigger_);

		/// <summary>
		/// Relays listen to the matching property on the rule condition and re-raise it under this
		/// rule's own property name.
		/// </summary>
		private static Trigger StartValueTrigger_(DocumentNode node) { return Trigger.CreatePropertyTrigger(((RangeColorRule)node).RuleCondition, RangeRuleCondition.PropertyNames.StartValue); }
		private static Trigger EndValueTrigger_(DocumentNode node) { return Trigger.CreatePropertyTrigger(((RangeColorRule)node).RuleCondition, RangeRuleCondition.PropertyNames.EndValue); }
		private static Trigger StartValueManualDisplayNameTrigger_(DocumentNode node) { return Trigger.CreatePropertyTrigger(((RangeColorRule)node).RuleCondition, RangeRuleCondition.PropertyNames.StartValueManualDisplayName); }
		private static Trigger EndValueManualDisplayNameTrigger_(DocumentNode node) { return Trigger.CreatePropertyTrigger(((RangeColorRule)node).RuleCondition, RangeRuleCondition.PropertyNames.EndValueManualDisplayName); }

		private void InitEventRelays()
		{
			CreateEventRelay(PropertyNames.StartValue, StartValueTrigger);
			CreateEventRelay(PropertyNames.EndValue, EndValueTrigger);
			CreateEventRelay(PropertyNames.StartValueManualDisplayName, StartValueManualDisplayNameTrigger);
			CreateEventRelay(PropertyNames.EndValueManualDisplayName, EndValueManualDisplayNameTrigger);
		}
		#endregion

		#region (De)Constructors

		/// <summary>
		/// Instantiates a RangeColorRule with the given rule condition and color.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal RangeColorRule(RuleCondition ruleCondition, Color color) : base(color, ruleCondition)
		{
			// Each constructor, including both deserialization paths, must set up the relays, or
			// changes made on the condition are not forwarded.
			this.InitEventRelays();
		}

		/// <summary>
		/// Instantiates a <see cref="RangeColorRule"/> with the given start and end values.
		/// </summary>
		/// <param name="startValue">the start value of the range, of type <see cref="ConditionValue"/></param>
		/// <param name="endValue">the end value of the range, of type <see cref="ConditionValue"/></param>
		/// <param name="color">the color for the range</param>
		[DoNotUseOutsideAssembly]
		internal RangeColorRule(ConditionValue startValue, ConditionValue endValue, Color color) : base(color, new RangeRuleCondition(startValue, endValue))
		{
			this.InitEventRelays();
		}

		/// <summary>
		/// Constructor used for Library deserialization
		/// </summary>
		/// <param name="node">Node with serialized values</param>
		internal RangeColorRule(LibraryXmlDeserializationNode node) : base(node, new RangeRuleCondition(node))
		{
			InitEventRelays();
		}

		private RangeColorRule(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.InitEventRelays();
		}
		#endregion

		#region public
		/// <summary>
		/// The start value used in the range rule condition.
		/// </summary>
		public ConditionValue StartValue
		{
			[ApiVersion("3.1.0")]
			get { return RangeRuleCondition.StartValue; }
			[ApiVersion("3.1.0")]
			set { RangeRuleCondition.StartValue = value; }
		}

		/// <summary>
		/// The string value used as display name for the start value. By setting this, the user can choose to display e.g. a date in a different way that the value used.
		/// </summary>
		public string StartValueManualDisplayName
		{
			[ApiVersion("3.1.0")]
			get { return RangeRuleCondition.StartValueManualDisplayName; }
			[ApiVersion("3.1.0")]
			set { RangeRuleCondition.StartValueManualDisplayName = value; }
		}

		/// <summary>
		/// The end value used in the range rule condition.
		/// </summary>
		public ConditionValue EndValue
		{
			[ApiVersion("3.1.0")]
			get { return RangeRuleCondition.EndValue; }
			[ApiVersion("3.1.0")]
			set { RangeRuleCondition.EndValue = value; }
		}

		/// <summary>
		/// The string value used as display name for the end value. By setting this, the user can choose to display e.g. a date in a different way that the value used.
		/// </summary>
		public string EndValueManualDisplayName
		{
			[ApiVersion("3.1.0")]
			get { return RangeRuleCondition.EndValueManualDisplayName; }
			[ApiVersion("3.1.0")]
			set { RangeRuleCondition.EndValueManualDisplayName = value; }
		}
		#endregion

		#region internal


		/// <summary>
		/// Null when the rule condition is not a RangeRuleCondition; the public range properties
		/// then throw on access.
		/// </summary>
		internal RangeRuleCondition RangeRuleCondition => RuleCondition as RangeRuleCondition;

		#endregion

		#region protected

		/// <summary>
		/// The Library xml node name for this type of ColorRule.
		/// </summary>
		protected override string LibraryXmlTypeName => "RangeColorRule";

		#endregion

		#region private

		/// <summary>
		/// Older serialized data stored the condition inline, so it is rebuilt from the same
		/// serialization info.
		/// </summary>
		internal override RuleCondition DeserializeRuleConditionFromBefore40(SerializationInfo info, StreamingContext context)
		{
			return new RangeRuleCondition(info, context);
		}

		internal override HighlightRule GetRule()
		{
			// Only the start value is passed to the highlight rule.
			return new HighlightRule { DisplayName = DisplayName, StartValue = RangeRuleCondition.StartValueKeeper };
		}

		internal override IEnumerable<ColorLegendEntry> GetLegendColors(RuleResultKey key, bool displayActualValue, int ruleIndex, bool includeUnused)
		{
			// With a null key the display name is built without the actual value.
			var usedKey = displayActualValue ? key : null;
			// A range rule always yields exactly one legend entry, whatever includeUnused says.
			yield return new ColorLegendEntry(DocumentNodeId, Guid.Empty, null, GetDisplayName(usedKey), Color, ruleIndex, false, false, true);
		}
		#endregion


	}
}
