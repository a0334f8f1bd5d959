/*
 * Holds an expression whose value feeds rule-based coloring and formatting when a miniature is
 * drawn. Both constructors end in InitRuntimeProperties, so the RuleDefinition event relay also
 * exists after deserialization. When PlotExpression changes, the invariant keeper PerformReset
 * compares it with the kept expression text, clears the rules if the expression became empty, and
 * then stores the new text. The Rules getter forces that keeper to run before handing out the
 * collection. ConfigureRuleDefinitions passes the rules, bound to the shared "Value" placeholder
 * column, to the rule configuration builder.
 */
using System;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Scripting;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Components;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// An axis that given an expression for the horizontal range produces values that can be used for coloring or formatting when rendering the miniature visualization.<br/>
	/// <br/>
	/// IMPORTANT: The purpose and semantics of the <see cref="CalculatedValueAxis"/> may change in future releases.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	/// <since_internal>4.0.0</since_internal>
	[Serializable]
	[PersistenceVersion(9, 0)]
	[ApiVersion("4.0.0")]
	public sealed class CalculatedValueAxis : Axis, IRuleHost, IFormattingAxis, IFormattingHost
	{
		#region Construction
		
		/// <summary>
		/// The one column that rule expressions refer to. It is shared by all instances, returned
		/// through IRuleHost.PlaceHolderColumn and used when the rule context is built.
		/// </summary>
		internal static readonly PlaceHolderColumn ValuePlaceHolderColumn = new PlaceHolderColumn("Value");
		
		internal CalculatedValueAxis(string name) : base(name, AxisConfiguration.ContinuousAxis()) 
		{
			// Runs before the continuous axis is built, because that axis is given this same
			// configuration object.
			this.Configuration.SetSupportsAllDataTypesExceptComplex();
			this.CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new Axis.ContinuousAxis(this.Configuration), out this.continuousAxis);
			this.CreateReadOnlyProperty(PrivatePropertyNames.Rules, new CalculatedValueRuleCollection(), out this.rules);
			// Seeded from Expression so the first PerformReset has text to compare the plot
			// expression against.
			this.CreateProperty(PrivatePropertyNames.KeptExpression, out this.keptExpression, this.Expression);
			this.CreateReadOnlyProperty(PrivatePropertyNames.Formatting, new Formatting(), out this.formatting);
			this.CreateReadOnlyProperty(PrivatePropertyNames.DefaultFormatting, new Formatting(), out this.defaultFormatting);
			InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			// The relay raises RuleDefinition events whenever the composite trigger below fires,
			// and passes them to affected views.
			CreateEventRelay(PropertyNames.RuleDefinition, RuleDefinitionTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}
		#endregion
		#region Serialization methods

		CalculatedValueAxis(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out this.continuousAxis);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Rules, out this.rules);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, out this.defaultFormatting);
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, out this.formatting);
			// A persisted document never stores the kept expression, so it comes back null and the
			// next PerformReset only records the current text without touching the rules. Other
			// serialization contexts carry the value across.
			if (context.IsPersistenceSerialization())
			{
				this.CreateProperty(PrivatePropertyNames.KeptExpression, out this.keptExpression, null);
			}
			else
			{
				this.DeserializeProperty(info, context, PrivatePropertyNames.KeptExpression, out this.keptExpression);
			}
			InitRuntimeProperties();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Returns the Rules property.
		/// </summary>
		/// <since_internal>4.0.0</since_internal>
		[ApiVersion("4.0.0")]
		public CalculatedValueRuleCollection Rules
		{
			get
			{
				// Lets a pending PerformReset run first, so callers never see rules that a
				// just-emptied expression should have cleared.
				this.EnsureInvariantHolds(PrivatePropertyNames.KeptExpression);
				return rules;
			}
		}

		/// <summary>
		/// Returns the Formatting property.
		/// </summary>
		/// <since_internal>4.0.0</since_internal>
		[ApiVersion("4.0.0")]
		public Formatting Formatting
		{
			get { return formatting; }
		}

		#endregion

		/// <summary>
		/// Gives trigger code the rules without forcing the invariant keeper, which the public
		/// Rules getter would do.
		/// </summary>
		internal CalculatedValueRuleCollection Rules_TriggerUseOnly
		{
			get { return rules; }
		}

		/// <summary>
		/// Used to implement IRuleHost.
		/// </summary>
		PlaceHolderColumn IRuleHost.PlaceHolderColumn 
		{ 
			get { return ValuePlaceHolderColumn; }
		}

		#region Explicitly implemented interface members

		[ApiVersion("4.0.0")]
		IFormattingHost IFormattingAxis.GetFormattingHost()
		{
			return this;
		}

		[ApiVersion("4.0.0")]
		bool IFormattingAxis.TryGetFormattingDataType(out DataType dataType)
		{
			return TryGetFormattingDataType(out dataType);
		}

		[ApiVersion("4.0.0")]
		IEnumerable<Feature> IFormattingAxis.GetFeatures()
		{
			return GetFeatures();
		}

		/// <summary>
		/// Gets the formatting.
		/// </summary>
		Formatting IFormattingHost.Formatting
		{
			get { return this.formatting; }
		}

		/// <summary>
		/// Gets the default formatting.
		/// </summary>
		Formatting IFormattingHost.DefaultFormatting
		{
			get { return this.defaultFormatting; }
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		string IFormattingHost.GetName(CategoryKey key)
		{
			// The category key is ignored, so every category shows the axis display name.
			return ((IDataAxis)this).DisplayName;
		}

		#endregion

		internal void ConfigureRuleDefinitionTriggers(IList<Trigger> triggers)
		{
			triggers.Add(Trigger.CreatePropertyTrigger(this,
				PropertyNames.RuleDefinition));
		}

		internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			// With no expression, or when the axis can't join the type-check context, no rule
			// definitions are added for this axis.
			if (this.PlotExpression.IsEmpty)
			{
				return;
			}
			if (!RuleDefinitionConfigurationBuilder.TryAddAxisToTypeCheckContext(this, configurationBuilder))
			{
				return;
			}

			// The context is keyed by the axis name and binds the rules to the "Value" placeholder
			// column.
			RuleDefinitionContextBuilder contextBuilder = RuleDefinitionContextBuilder.CreateForSingleColumn(rules.DocumentNodeId,
				new CategoryKey(this.Name), ValuePlaceHolderColumn);
			// Rules are evaluated once over the whole result, not once per column or per trellis
			// panel.
			contextBuilder.EvaluatePerColumn = false;
			contextBuilder.EvaluatePerTrellis = false;
				
			this.rules.ConfigureRuleDefinitions(configurationBuilder, contextBuilder.Build(), 
				this.Context.GetService<Elteno.Dxp.Data.Cxx.CxxSession>());
		}

		internal override ICategoricalAxis GetCategoricalAxis()
		{
			return null;
		}

		internal override IContinuousAxis GetContinuousAxis()
		{
			return continuousAxis;
		}

		/// <summary>
		/// Example: kept is "A", the user clears the expression, so the rules are cleared and kept
		/// becomes the empty expression's text. If the text changes from "A" to "B", the rules stay
		/// and kept becomes "B". A null kept value only records the current text.
		/// </summary>
		internal void PerformReset()
		{
			var currentExpression = this.PlotExpression;
			if (this.keptExpression.Value != null)
			{
				// An expression with an error leaves the kept text unchanged, so a later valid
				// expression is compared with the last valid one.
				if (currentExpression.ErrorMessage != null)
				{
					return;
				}
				// The text is unchanged, so nothing needs resetting.
				if (this.keptExpression.Value.Equals(currentExpression.ToString()))
				{
					return;
				}
				PlotExpressionParsed keptExpression = PlotExpressionParsed.Create(this.keptExpression.Value, this);
				if (currentExpression.IsEmpty)
				{
					// Reset rule collection to default.
					this.rules.Clear();
				}
			}
			this.keptExpression.Value = currentExpression.ToString();
		}

		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Makes PerformReset the keeper of KeptExpression, run after each PlotExpression
			// change.
			eventManager.AddInvariantKeeper(this.PerformReset, PrivatePropertyNames.KeptExpression,
				Trigger.CreatePropertyTrigger(this, PropertyNames.PlotExpression));
		}

		#region Serialization methods

		/// <summary>
		/// Writes the same properties the deserializing constructor reads back. The kept expression
		/// is written only when the context is not persistence, matching how it is restored.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, this.continuousAxis);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Rules, this.rules);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Formatting, this.formatting);
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DefaultFormatting, this.defaultFormatting);
			if (!context.IsPersistenceSerialization())
			{
				this.SerializeProperty(info, context, this.keptExpression);
			}
		}

		#endregion
		#region Service methods

		/// <summary>
		/// Overridden to provide services.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			// Returns this axis when asked for an IRuleHost, so rule code can reach its
			// placeholder column.
			if (serviceType == typeof(IRuleHost))
				return this;
			else
				return base.GetService(serviceType);
		}

		#endregion

		#region Property and class definitions

		/// <summary>
		/// Property name class which inherits from the base class.
		/// </summary>
		/// <since_internal>4.0.0</since_internal>
		[ApiVersion("4.0.0")]
		[SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
		public new abstract class PropertyNames : Axis.PropertyNames
		{
			/// <summary>
			/// For internal use only.
			/// </summary>
			protected PropertyNames()
			{ }

			/// <summary>
			/// Property name for the RuleDefinition property.
			/// </summary>
			/// <since_internal>4.0.0</since_internal>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName RuleDefinition = CreatePropertyName("RuleDefinition");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{ }

			/// <summary>
			/// These names are the keys used when storing and reading the sub-nodes, so renaming
			/// one breaks reading of earlier serialized data.
			/// </summary>
			public static readonly PropertyName ContinuousAxis = CreatePropertyName("ContinuousAxis");
			public static readonly PropertyName KeptExpression = CreatePropertyName("KeptExpression");
			public static readonly PropertyName Rules = CreatePropertyName("Rules");
			public static readonly PropertyName Formatting = CreatePropertyName("Formatting");
			public static readonly PropertyName DefaultFormatting = CreatePropertyName("DefaultFormatting");
		}

		#endregion

		#region Member data

		private readonly Axis.ContinuousAxis continuousAxis;
		private readonly UndoableProperty<string> keptExpression;
		private readonly CalculatedValueRuleCollection rules;
		private readonly Formatting formatting;
		private readonly Formatting defaultFormatting;
		/// <summary>
		/// A static delegate with no state, so one instance serves every axis.
		/// </summary>
		private static readonly StatelessDependencyDeclarer RuleDefinitionTrigger = CalculatedValueRuleDefinitionTrigger;

		/// <summary>
		/// Fires when the axis mode changes or when anything under the rule collection raises its
		/// CalculationTrigger property.
		/// </summary>
		private static Trigger CalculatedValueRuleDefinitionTrigger (DocumentNode node)
		{
			CalculatedValueAxis axis = (CalculatedValueAxis)node;

			return Trigger.CreateCompositeTrigger
				(
					Trigger.CreatePropertyTrigger (axis, PropertyNames.AxisMode),
					Trigger.CreateSubTreeTrigger (axis.rules, typeof (CalculatedValueRuleCollection),
						CalculatedValueRuleCollection.PropertyNames.CalculationTrigger)
				);
		}

		#endregion
	}
}
