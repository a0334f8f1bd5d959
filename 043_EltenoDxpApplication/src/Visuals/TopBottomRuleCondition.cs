using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Formatters;
using System.Drawing;
using Elteno.Dxp.Application.Properties;


namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a rule condition keeping track of a top/bottom value in a visualization.
	/// </summary>
	[Serializable]
	[PersistenceVersion(9, 0)]
	[ApiVersion("4.0.0")]
	public sealed class TopBottomRuleCondition : RuleCondition, IRuleFormatter
	{
		/// <summary>
		/// Names of writable properties for the <see cref="TopBottomRuleCondition"/> type.
		/// </summary>
		[ApiVersion("4.0.0")]
		public new abstract class PropertyNames : RuleCondition.PropertyNames
		{
			/// <summary>
			/// Protected constructor to prevent creation of instances of this class.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// The name of the Rank property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Rank = CreatePropertyName("Rank");

			/// <summary>
			/// The name of the IsBottom property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName IsBottom = CreatePropertyName("IsBottom");

			/// <summary>
			/// The name of the RankManualDisplayName property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName RankManualDisplayName = CreatePropertyName("RankManualDisplayName");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName ValueKeeper = CreatePropertyName("ValueKeeper");
		}


		private static readonly StatelessDependencyDeclarer ValueKeeperTrigger = new StatelessDependencyDeclarer(ValueKeeperTrigger_);
		
		private static readonly StatelessDependencyDeclarer RankManualDisplayNameTrigger = new StatelessDependencyDeclarer(RankManualDisplayNameTrigger_);

		private readonly UndoableProperty<bool> isBottom;

		private readonly ConditionValueKeeper value;

		/// <summary>
		/// Initializes a new instance of the <see cref="TopBottomRuleCondition"/> class.
		/// </summary>
		/// <param name="isBottom">True if is the bottom rule, false if is the top rule.</param>
		/// <param name="rank">The nth rank value to evaluate against. </param>
		[DoNotUseOutsideAssembly]
		internal TopBottomRuleCondition(bool isBottom, ConditionValue rank)
		{
			CreateProperty(PropertyNames.IsBottom, out this.isBottom, isBottom);
			// The keeper is read-only and stays the same object; the rank is changed through it,
			// not by replacing it.
			CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, new ConditionValueKeeper(rank), out this.value);
			this.InitEventRelays();
		}

		internal TopBottomRuleCondition(LibraryXmlDeserializationNode node)
			: base(node)
		{
			// The library XML reads "IsBottom" and the "Value" container, the same names
			// SerializeToLibraryXml writes.
			var isBottomValue = node.DeserializeBool("IsBottom");
			var valueKeeper = new ConditionValueKeeper(node.DeserializeSingleChildContainer<ConditionValue>("Value"));
			this.CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, valueKeeper, out this.value);
			this.CreateProperty(PropertyNames.IsBottom, out isBottom, isBottomValue);

			InitEventRelays();
		}

		internal TopBottomRuleCondition(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.IsBottom, out this.isBottom);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, out this.value);

			InitEventRelays();
		}

		/// <summary>
		/// Static so one declarer can serve every instance; the trigger is resolved against the
		/// node it is handed.
		/// </summary>
		static Trigger ValueKeeperTrigger_(DocumentNode node)
		{
            return Trigger.CreatePropertyTrigger(((TopBottomRuleCondition)node).value, ConditionValueKeeper.PropertyNames.ConditionValue);
		}

		static Trigger RankManualDisplayNameTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(((TopBottomRuleCondition)node).value, ConditionValueKeeper.PropertyNames.ManualDisplayName);
		}

		/// <summary>
		/// Changes inside the value keeper are raised again as this node's Rank and
		/// RankManualDisplayName changes, so listeners on those names see edits made through the
		/// keeper. Every constructor has to call this after the keeper exists.
		/// </summary>
		private void InitEventRelays()
		{
			CreateEventRelay(PropertyNames.Rank, ValueKeeperTrigger);
			CreateEventRelay(PropertyNames.RankManualDisplayName, RankManualDisplayNameTrigger);
		}

		/// <summary>
		/// Gets/set the Rank.
		/// </summary>
		public ConditionValue Rank
		{
			[ApiVersion("4.0.0")]
			get
			{
				return this.value.ConditionValue;
			}
			[ApiVersion("4.0.0")]
			set
			{
				this.value.ConditionValue = value;
			}
		}

		/// <summary>
		/// Gets/set the manual condition value display name.
		/// </summary>
		public string RankManualDisplayName
		{
			[ApiVersion("4.0.0")]
			get
			{
				return this.value.ManualDisplayName;
			}
			[ApiVersion("4.0.0")]
			set
			{
				this.value.ManualDisplayName = value;
			}
		}

		/// <summary>
		/// Gets/sets the IsBottom flag.
		/// </summary>
		public bool IsBottom
		{
			[ApiVersion("4.0.0")]
			get { return this.isBottom.Value; }
			[ApiVersion("4.0.0")]
			set { this.isBottom.Value = value; }
		}

		/// <summary>
		/// The formatter used when formatting the rank value of this rule.
		/// </summary>
		IDataFormatter IRuleFormatter.Formatter
		{
			// The rank is a position count, so it is always formatted as an integer, whatever type
			// the colored column has.
			get { return DataType.Integer.Formatter; }
		}

		internal ConditionValueKeeper ValueKeeper
		{
			get { return value; }
		}


		/// <summary>
		/// Labels depend on the manual name as well as on everything that changes the calculation,
		/// so both triggers are combined.
		/// </summary>
		internal static Trigger CreateAppearanceSubTreeTrigger(DocumentNode ancestor)
		{
			Trigger manualDisplayNameTrigger = Trigger.CreateSubTreeTrigger(ancestor, typeof(TopBottomRuleCondition), PropertyNames.RankManualDisplayName);
			Trigger calculationTrigger = CreateCalculationSubTreeTrigger(ancestor);
			
			return Trigger.CreateCompositeTrigger(manualDisplayNameTrigger, calculationTrigger);
		}

		/// <summary>
		/// Only IsBottom and Rank change which values match; the manual display name does not.
		/// </summary>
		internal static Trigger CreateCalculationSubTreeTrigger(DocumentNode coloringAncestor)
		{
			return Trigger.CreateSubTreeTrigger(coloringAncestor, typeof(TopBottomRuleCondition), PropertyNames.IsBottom, PropertyNames.Rank);
		}

		internal override string GetDisplayName(RuleResultKey ruleResultKey, string manualDisplayName)
		{
			string format = IsBottom ? Resources.ColorRuleOperatorBottom : Resources.ColorRuleOperatorTop;
			// Without a rule result key there is no evaluated rank, so the label falls back to the
			// caller's manual display name, else to the value keeper's automatic display name.
			if (ruleResultKey == null)
				return manualDisplayName ?? Localization.FormatInvariant(format, this.value.AutomaticDisplayName);

            // A manual display name given by the caller takes the place of the whole label,
            // including the top/bottom wording.
            if (manualDisplayName != null)
                return manualDisplayName;

            // A manual name on the rank itself replaces only the rank part, and the top/bottom
            // wording is kept around it.
            return Localization.FormatInvariant(format, this.value.ManualDisplayName ?? this.value.GetValueOrDisplayString(ruleResultKey));
		}

		internal override void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, Guid id, ColorAxis colorAxis, bool? evaluatePerTrellis, QualifiedTypeCheckContext typeCheckContextOverride, bool filterOut)
		{
			// Only literal and expression ranks can be turned into an expression, so any other
			// rank type adds no rule definition at all.
			if (this.Rank.Type != ConditionValueType.Literal && this.Rank.Type != ConditionValueType.Expression)
				return;

			var op = IsBottom ? "NthSmallest" : "NthLargest";
			var compOp = IsBottom ? ">=" : "<=";

            // Keeps a value that is the Nth smallest at or below it (bottom) or the Nth largest at
            // or above it (top). With values 5, 9, 7, 3 and rank 2 in top mode, NthLargest gives
            // 7, so 7 and 9 match.
            var expr = op + "(" + 
                context.PlaceHolderColumn.Expression + "," +
                this.value.ConditionValue.CreateValueExpression(context.PlaceHolderColumn) + ")" +
                compOp + context.PlaceHolderColumn.Expression;

			// The rank expression is passed again on its own as the single extra value of the rule
			// definition, next to the full comparison.
			configurationBuilder.RuleDefinitions.Add(
                new RuleDefinition(typeCheckContextOverride ?? configurationBuilder.TypeCheckContext, configurationBuilder.MethodRegistry, context,
                id, configurationBuilder.DataConfiguration.HasInner, expr,
                new List<string>(1) { this.value.ConditionValue.CreateValueExpression(context.PlaceHolderColumn) },
                configurationBuilder.DataConfiguration.ViewName, evaluatePerTrellis, filterOut, configurationBuilder.DataConfiguration.Warnings));
		}

		/// <summary>
		/// Only the rank value is written, not the keeper, so the rank manual display name is not
		/// kept in library XML.
		/// </summary>
		internal override void SerializeToLibraryXml(LibraryXmlSerializationElement nodeToSerializeTo)
		{
			base.SerializeToLibraryXml(nodeToSerializeTo);
			nodeToSerializeTo.Add("IsBottom", IsBottom);
			nodeToSerializeTo.AddContainerChild("Value").AddChild(value.ConditionValue);
		}

		internal override ColorRule CreateColorRule(Color color)
		{
			return new TopBottomColorRule(this, color);
		}

		internal override IEnumerable<QualifiedName> GetReferencedColumnNames()
		{
			return value.GetReferencedColumnNames();
		}

		#region ISerializable Members

		///<summary>
		/// Writes the properties of this object, including read-only properties, to <paramref name="info"/>.
		///</summary>
		///<param name="info">The serialization info to write to.</param>
		///<param name="context">Context for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes the same property names that the SerializationInfo constructor reads back.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.isBottom);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, value);
		}

		#endregion ISerializable Members
		#region IServiceProvider Members
		
		/// <summary>
		/// Gets an object that implements the specified service.
		/// </summary>
		/// <param name="serviceType">The System.Type of service to retrieve.</param>
		/// <returns>An object that implements the service.</returns>
		protected override object GetService(Type serviceType)
		{
			// Exposes this condition as its own rank formatter, so callers get the integer
			// formatter through the service lookup.
			if (serviceType == typeof(IRuleFormatter))
			{
				return this;
			}
			return base.GetService(serviceType);
		}

		#endregion
	}
}
