/*
 * Defines a document-model axis whose plot expression drives icon rules. It wraps a continuous
 * axis configuration and owns a rule collection plus a kept copy of the last accepted expression
 * text. An invariant keeper tied to the plot expression runs PerformReset, which clears the rules
 * once the expression is emptied and then records the new text; the public Rules getter forces
 * that keeper to run first. Changes to the axis mode or to rule calculation are relayed as a
 * RuleDefinition event. Rule consumers subscribe to it through ConfigureRuleDefinitionTriggers,
 * and ConfigureRuleDefinitions builds the single-column rule context.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// The <see cref="IconAxis"/> holds the rules that decide which icons are shown.
	/// </summary>
	[Serializable]
	[PersistenceVersion(9, 0)]
	[ApiVersion("4.0.0")]
	public sealed class IconAxis : Axis, IRuleHost
	{
		#region Property Names
		/// <summary>
		/// The property names of IconAxis
		/// </summary>
		[ApiVersion("4.0.0")]
		public new abstract class PropertyNames : Axis.PropertyNames
		{
			/// <summary>initializes the property names.</summary>
			protected PropertyNames() { }

			/// <summary>
			/// Represent the RuleDefinitions event in this node.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName RuleDefinition =
				DocumentNode.PropertyNames.CreatePropertyName("RuleDefinition");
		}

		/// <summary>
		/// The private property names of IconAxis.  Use these property names to call MaybeGetOldProperty&lt;T>() to
		/// check property values in OnOldPropertyGroupResolved methods.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>Initializes the property names.</summary>
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// The name of the ContinuousAxis property.
			/// </summary>
			public static readonly PropertyName ContinuousAxis =
				DocumentNode.PropertyNames.CreatePropertyName("ContinuousAxis");

			/// <summary>
			/// The name of the Expression property.
			/// </summary>
			public static readonly PropertyName KeptExpression =
				DocumentNode.PropertyNames.CreatePropertyName("KeptExpression");

			/// <summary>
			/// The name of the Rules property.
			/// </summary>
			public new static readonly PropertyName Rules =
				DocumentNode.PropertyNames.CreatePropertyName("Rules");
		}
		#endregion

		#region Predefined column names
		/// <summary>
		/// Placeholder column named "Icon" that the icon rules evaluate against; the same instance
		/// is returned by IRuleHost.PlaceHolderColumn and used as the column of the rule definition
		/// context.
		/// </summary>
		internal static readonly PlaceHolderColumn IconPlaceHolderColumn = new PlaceHolderColumn("Icon");
		#endregion

		private readonly ContinuousAxis continuousAxis;
		#region Stored properties
		/// <summary>
		/// Text of the last plot expression PerformReset accepted, compared with the current
		/// expression to detect a real change; it is null after a persistence load.
		/// </summary>
		private readonly UndoableProperty<string> keptExpression;
		private readonly IconRuleCollection rules;
		#endregion

		#region Construction

		internal IconAxis(string name)
			: base(name, AxisConfiguration.ContinuousAxis())
		{
			Configuration.SetSupportsAllDataTypesExceptComplex();
			CreateReadOnlyProperty(PrivatePropertyNames.ContinuousAxis, new ContinuousAxis(Configuration), out continuousAxis);
			CreateReadOnlyProperty(PrivatePropertyNames.Rules, new IconRuleCollection(), out rules);
			// Seeded from the axis expression at construction, so later resets compare edits
			// against it.
			CreateProperty(PrivatePropertyNames.KeptExpression, out keptExpression, Expression);
			InitRuntimeProperties();
		}

		private IconAxis(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, out continuousAxis);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Rules, out rules);

			// Persisted documents do not carry the kept expression because GetObjectData skips it
			// for persistence, so it starts null and the next reset only records the loaded
			// expression; other serialization contexts round-trip it.
			if (context.IsPersistenceSerialization())
			{
				CreateProperty(PrivatePropertyNames.KeptExpression, out keptExpression, null);
			}
			else
			{
				DeserializeProperty(info, context, PrivatePropertyNames.KeptExpression, out keptExpression);
			}

			InitRuntimeProperties();
		}

		#endregion

		#region Rules

		#region RuleDefinitionTrigger
		/// <summary>
		/// Fires when the axis mode changes or when anything under the rule collection raises its
		/// calculation trigger; InitRuntimeProperties relays this as the RuleDefinition event.
		/// </summary>
		private static readonly StatelessDependencyDeclarer RuleDefinitionTrigger = new StatelessDependencyDeclarer((node) =>
		{
			IconAxis axis = (IconAxis)node;
			return Trigger.CreateCompositeTrigger(
						Trigger.CreatePropertyTrigger(axis, Axis.PropertyNames.AxisMode),
						Trigger.CreateSubTreeTrigger(axis.rules, typeof(IconRuleCollection), IconRuleCollection.PropertyNames.CalculationTrigger)
					);
		});
		#endregion

		PlaceHolderColumn IRuleHost.PlaceHolderColumn { get { return IconPlaceHolderColumn; } }

		/// <summary>
		/// Gets the collection of rules defined for this icon axis.
		/// </summary>
		public IconRuleCollection Rules
		{
			[ApiVersion("4.0.0")]
			get
			{
				// Runs the pending PerformReset invariant before handing out the rules, so callers
				// do not get rules left over from an expression that has since been emptied.
				EnsureInvariantHolds(PrivatePropertyNames.KeptExpression);
				return rules;
			}
		}

		/// <summary>
		/// Unlike Rules, this returns the collection without running the kept-expression invariant
		/// first.
		/// </summary>
		internal IconRuleCollection Rules_TriggerUseOnly { get { return rules; } }

		internal void ConfigureRuleDefinitionTriggers(System.Collections.Generic.IList<Trigger> triggers)
		{
			triggers.Add(Trigger.CreatePropertyTrigger(this, PropertyNames.RuleDefinition));
		}

		internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder)
		{
			// With an empty expression, or when the axis cannot join the type-check context,
			// nothing is added to the builder.
			if (PlotExpression.IsEmpty)
			{
				return;
			}

			if (!RuleDefinitionConfigurationBuilder.TryAddAxisToTypeCheckContext(this, configurationBuilder))
			{
				return;
			}

			var context = RuleDefinitionContextBuilder.CreateForSingleColumn(rules.DocumentNodeId,
			                                                                 new CategoryKey(Name),
			                                                                 IconPlaceHolderColumn);
			// Rules are evaluated once for the axis category rather than separately per column or
			// per trellis panel.
			context.EvaluatePerColumn = false;
			context.EvaluatePerTrellis = false;

			this.rules.ConfigureRuleDefinitions(configurationBuilder, context.Build(), Context.GetService<CxxSession>());
		}
		#endregion

		internal override ICategoricalAxis GetCategoricalAxis()
		{
			return null;
		}

	    internal override IContinuousAxis GetContinuousAxis()
	    {
	        return continuousAxis;
	    }

        internal void PerformReset()
        {

            var userExpression = PlotExpression;

            // A null kept value skips every check below and only records the current text, so
            // rules loaded from a persisted document survive the first reset.
            if (keptExpression.Value != null)
            {
                // An expression with an error leaves both the rules and the kept text untouched,
                // so a later fix is compared against the last good text.
                if (userExpression.ErrorMessage != null)
                    return;

                if (keptExpression.Value.Equals(userExpression.ToString()))
                    return;

                var oldPe = PlotExpressionParsed.Create(keptExpression.Value, this);

                // Only an emptied expression clears the rules; switching to another non-empty
                // expression keeps them. Example: with kept "[A]", setting "[B]" keeps the rules
                // and stores "[B]", while then clearing the expression empties the rules.
                if (userExpression.IsEmpty)
                {
                    // Clear the rules, no value is in use now
                    rules.Clear();
                }
            }

            keptExpression.Value = userExpression.ToString();
        }


		#region Internal events
		/// <summary>
		/// Declaration of internal event handling
		/// </summary>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);


			// Registers PerformReset as the keeper of KeptExpression, rerun whenever
			// PlotExpression changes; the Rules getter depends on this registration through
			// EnsureInvariantHolds.
			eventManager.AddInvariantKeeper(new Executor(PerformReset),
	            PrivatePropertyNames.KeptExpression,
	            Trigger.CreatePropertyTrigger(this, PropertyNames.PlotExpression));
		}
		#endregion
		#region Serialization and debugging support
		/// <summary>
		/// Serialization
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ContinuousAxis, continuousAxis);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Rules, rules);

			// Mirrors the deserialization constructor, which reads the kept expression only for
			// non-persistence contexts.
			if (!context.IsPersistenceSerialization())
			{
				SerializeProperty(info, context, keptExpression);
			}
		}

		/// <summary>
		/// Return a single static instance of IRuleHost
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			// Lets rule code find this axis as its IRuleHost through the service lookup.
			if (serviceType == typeof(IRuleHost))
			{
				return this;
			}

			return base.GetService(serviceType);
		}

		private void InitRuntimeProperties()
		{
			CreateEventRelay(PropertyNames.RuleDefinition, RuleDefinitionTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}
		#endregion
	}
}
