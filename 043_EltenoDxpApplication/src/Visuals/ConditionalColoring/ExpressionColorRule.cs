using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Configuration.ColorBy;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// This rule is used to color rows using an expression.
	/// </summary>
	[ApiVersion("3.1.0")]
	[PersistenceVersion(9,0)]
	[Serializable]
	public sealed class ExpressionColorRule : ConditionalColorRule
	{
		/// <summary>
		/// One stateless declarer is shared by all instances; the trigger is resolved for each node
		/// when it is needed.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ExpressionTrigger = ExpressionTrigger_;

		[DoNotUseOutsideAssembly]
		internal ExpressionColorRule(RuleCondition ruleCondition, Color color) : base(color, ruleCondition)
		{
			// Every constructor, including both deserialization ones, must set up the relay, or
			// changes to the expression would not raise this rule's Expression property event.
			this.InitEventRelays();
		}

		[DoNotUseOutsideAssembly]
		internal ExpressionColorRule(string expression, Color color) : base(color, new ExpressionRuleCondition(expression))
		{
			this.InitEventRelays();
		}

		/// <summary>
		/// Constructs a new property from a LibraryDeserializationNode, called by the framework on deserialize when loading a ExpressionColorRule from xml.
		/// </summary>
		/// <param name="node">The node to deserialize from.</param>
		[DoNotUseOutsideAssembly]
		internal ExpressionColorRule(LibraryXmlDeserializationNode node) : base(node, new ExpressionRuleCondition(node))
		{
			this.InitEventRelays();
		}
		
		private ExpressionColorRule(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.InitEventRelays();
		}

		/// <summary>
		/// Gets or sets the expression of this rule.
		/// </summary>
		public string Expression
		{
			[ApiVersion("3.1.0")]
			get
			{
				// This throws a NullReferenceException if RuleCondition is not an
				// ExpressionRuleCondition, because ExpressionRuleCondition then returns null.
				return this.ExpressionRuleCondition.Expression;
			}
			[ApiVersion("3.1.0")]
			set
			{
				this.ExpressionRuleCondition.Expression = value;
			}
		}

		internal ExpressionRuleCondition ExpressionRuleCondition
		{
			get 
			{ 
				return this.RuleCondition as ExpressionRuleCondition; 
			}
		}

		protected override string LibraryXmlTypeName
		{
			get
			{
				return "ExpressionColorRule";
			}
		}

		/// <summary>
		/// Older persisted formats stored the condition's data inline, so it is rebuilt from the
		/// same SerializationInfo.
		/// </summary>
		internal override RuleCondition DeserializeRuleConditionFromBefore40(SerializationInfo info, StreamingContext context)
		{
			return new ExpressionRuleCondition(info, context);
		}

		internal override HighlightRule GetRule()
		{
			 return new HighlightRule
			 {
				 DisplayName = DisplayName,
				 StartValue = this.ExpressionRuleCondition.ValueKeeper
			 };
		}

		/// <summary>
		/// Gets a list of ColorLegendEntry objects corresponding to the possible results of this rule.
		/// </summary>
		/// <param name="key">Key to retrieve legend for (optional), if null, all possible keys will be checked.</param>
		/// <param name="displayActualValue">Weather or not to display actual value in the legend.</param>
		/// <param name="ruleIndex">The index of this rule in the total list of rules.</param>
		/// <param name="includeUnused">Not used.</param>
		/// <returns>A enumerator to a list of strings and corresponding colors.</returns>
		internal override IEnumerable<ColorLegendEntry> GetLegendColors(RuleResultKey key, bool displayActualValue, int ruleIndex, bool includeUnused)
		{
			// Guid.Empty is used because the rule has a single entry with no sub-node. The key is
			// passed only when actual values should be shown.
			yield return new ColorLegendEntry(base.DocumentNodeId, Guid.Empty, null, this.GetDisplayName(displayActualValue ? key : null), this.Color, ruleIndex, false, false, true);
		}

		private static Trigger ExpressionTrigger_(DocumentNode node)
		{
			// The trigger watches the condition's Expression property. If RuleCondition is
			// replaced, the trigger has to be created again to follow the new object.
			return Trigger.CreatePropertyTrigger(((ExpressionColorRule)node).RuleCondition, ExpressionRuleCondition.PropertyNames.Expression);
		}

		private void InitEventRelays()
		{
			this.CreateEventRelay(PropertyNames.Expression, ExpressionTrigger);
		}

		#region PropertyNames

		/// <summary>
		/// Defines public property names for this type.
		/// </summary>
		[ApiVersion("3.1.0")]
		new public abstract class PropertyNames : ConditionalColorRule.PropertyNames
		{
			/// <summary>
			/// Protected constructor since the class is intended to be used as a namespace.
			/// </summary>
			protected PropertyNames() { }
		
			/// <summary>
			/// The condition expression of this coloring rule.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Expression = CreatePropertyName("Expression");
		}

		#endregion
	}
}
