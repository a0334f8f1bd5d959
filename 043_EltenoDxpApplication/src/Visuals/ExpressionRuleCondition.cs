/*
 * Represents a rule condition given by a Boolean expression for conditional coloring. The
 * expression is kept inside a ConditionValueKeeper stored as a private read-only property. Each of
 * the three construction paths (string, library XML, serialization data) creates or restores the
 * keeper and relays its ConditionValue changes as this node's Expression event into affected
 * views. The Expression getter renders the stored condition against the placeholder column of the
 * nearest IRuleHost, or the coloring default if there is none. ConfigureRuleDefinitions renders it
 * against the rule context's placeholder and adds one RuleDefinition.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	#region Rule condition

	/// <summary>
	/// A condition on an expression.
	/// </summary>
	[PersistenceVersion(9)]
	[Serializable]
	[ApiVersion(ApiVersions.V4_0_0)]
	public sealed class ExpressionRuleCondition : RuleCondition
	{

		/// <summary>
		/// Fires when the keeper's ConditionValue property changes.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ValueKeeperTrigger =
			ValueKeeperTrigger_;
		
		/// <summary>
		/// PropertyName class.
		/// </summary>
		[ApiVersion(ApiVersions.V4_0_0)]
		public new abstract class PropertyNames : RuleCondition.PropertyNames
		{
			/// <summary>
			/// The expression belonging to this condition.
			/// </summary>
			[ApiVersion(ApiVersions.V4_0_0)]
			public static readonly PropertyName Expression = CreatePropertyName("Expression");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ValueKeeper = CreatePropertyName("ValueKeeper");
		}

		/// <summary>
		/// Never replaced after construction; the Expression setter swaps the ConditionValue inside
		/// it, which fires ValueKeeperTrigger.
		/// </summary>
		private readonly ConditionValueKeeper value;

		#region	Construction

		[DoNotUseOutsideAssembly]
		internal ExpressionRuleCondition(string expression) : base()
		{
			// The expression is wrapped as a condition value in Boolean mode.
			var con = new ConditionValueKeeper(ConditionValue.CreateExpression(expression), ExpressionMode.Boolean);
			CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, con, out value);
			// Every constructor registers this same relay; a path without it would create
			// conditions that never raise Expression events.
			CreateEventRelay(PropertyNames.Expression, ValueKeeperTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		/// <summary>
		/// For internal use.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ExpressionRuleCondition(LibraryXmlDeserializationNode node) : base(node)
		{
			// Reads the "Expression" entry that SerializeToLibraryXml writes.
			string e = node.DeserializeString("Expression");
			var con = new ConditionValueKeeper(
				ConditionValue.CreateExpression(e), ExpressionMode.Boolean);
			CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, con, out value);
			CreateEventRelay(PropertyNames.Expression, ValueKeeperTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		internal ExpressionRuleCondition(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, out value);
			CreateEventRelay(PropertyNames.Expression, ValueKeeperTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}

		#endregion

		#region	Public
		

		/// <summary>
		/// Expression
		/// </summary>
		[ApiVersion(ApiVersions.V4_0_0)]
		public string Expression
		{
			get
			{
				// A host placeholder takes precedence, so the same condition can print differently
				// under an IRuleHost than under the coloring fallback.
				var h = Context.GetService<IRuleHost>();
				if (h != null) return value.ConditionValue.CreateValueExpression(h.PlaceHolderColumn);
				return value.ConditionValue.CreateValueExpression(Coloring.ColoringPlaceHolderColumn);
			}
			[ApiVersion(ApiVersions.V4_0_0)]
			set { this.value.ConditionValue = ConditionValue.CreateExpression(value); }
		}

		internal ConditionValueKeeper ValueKeeper => value;

		#endregion

		#region CalcEngine
		/// <summary>
		/// The appearance trigger is the same as the calculation trigger.
		/// </summary>
		internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor)	
			{ return CreateCalculationSubTreeTrigger(ancestor); }

		internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode coloringAncestor)
		{
			// Fires on Expression changes of any ExpressionRuleCondition in the ancestor's
			// subtree.
			return Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(ExpressionRuleCondition),
				new PropertyName[] { PropertyNames.Expression });
		}
		#endregion

		#region Abstract implementations
		internal override string GetDisplayName(Data.Rules.RuleResultKey ruleResultKey, string manualDisplayName)
		{
			// A manual name always wins; with no result key the keeper's automatic name is used,
			// otherwise its value or display string for that key.
			if (manualDisplayName != null) return manualDisplayName;
			return ruleResultKey is null ? value.AutomaticDisplayName : value.GetValueOrDisplayString(ruleResultKey);
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder,
			Data.Rules.RuleDefinitionContext context, Guid id, ColorAxis colorAxis,
			bool? evaluatePerTrellisOverride, QualifiedTypeCheckContext typeCheckContextOverride, bool filterOut)
		{
			// An override type-check context takes precedence over the builder's own.
			QualifiedTypeCheckContext tcc = typeCheckContextOverride ?? configurationBuilder.TypeCheckContext;
			// Rendered with the rule context's placeholder, not the host placeholder the
			// Expression getter uses.
			string expr = this.value.ConditionValue.CreateValueExpression(context.PlaceHolderColumn);

			// Each call adds exactly one rule definition, carrying the given id and filter flag.
			configurationBuilder.RuleDefinitions.Add(new Data.Rules.RuleDefinition(tcc,
				configurationBuilder.MethodRegistry, context,
				id, configurationBuilder.DataConfiguration.HasInner,
				expr, null, configurationBuilder.DataConfiguration.ViewName,
				evaluatePerTrellisOverride, filterOut,
				configurationBuilder.DataConfiguration.Warnings));
		}

		internal override void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeTo)
		{
			base.SerializeToLibraryXml(nodeToSerializeTo);
			// Writes the Expression getter's text, so the stored string depends on the placeholder
			// in effect at save time.
			nodeToSerializeTo.Add("Expression", Expression);
		}

		internal override ColorRule CreateColorRule(Color color) => new ExpressionColorRule(this, color);
		#endregion

		/// <summary>
		/// Referenced columns come entirely from the keeper.
		/// </summary>
		internal override IEnumerable<QualifiedName> GetReferencedColumnNames() { return value.GetReferencedColumnNames(); }

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Only the keeper is stored beyond the base data; the event relay is rebuilt by the
			// deserialization constructor.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, value);
		}

		#region TriggerHelpers

		private static Trigger ValueKeeperTrigger_(DocumentNode node)
			=> Trigger.CreatePropertyTrigger(((ExpressionRuleCondition)node).value,
				ConditionValueKeeper.PropertyNames.ConditionValue);

		#endregion triggerhelpers

	}

	#endregion
}
