/*
 * Keeps a condition value (a literal, an expression, an aggregate such as min, max, average or
 * median, or a percent or percentile) as an undoable document property, together with an optional
 * manual display name, and builds display strings from them. When the value is an expression, an
 * invariant keeper mirrors its text into an internal ManagedExpression bound to the plot data
 * model's base table. Changes to that managed expression flow back into the value through
 * UpdateValue, and a transaction flag stops this echo when UpdateExpression caused the change. The
 * value-display methods look up this keeper's computed value in the owning rule's result, found by
 * its position among breakpoints or range ends.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;
using DataType = Elteno.Dxp.Data.DataType;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Holds a value and builds a display name for this value based on the value type.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	internal sealed class ConditionValueKeeper : DocumentNode
	{
		#region Property Name classes
		/// <summary>
		/// Property Names for the ConditionValueKeeper class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The ConditionValue Property Name.
			/// </summary>
			public static readonly PropertyName ConditionValue = CreatePropertyName("ConditionValue");
			/// <summary>
			/// The ManualDisplayName Property Name.
			/// </summary>
			public static readonly PropertyName ManualDisplayName = CreatePropertyName("ManualDisplayName");
		}
		/// <summary>
		/// Private Property Names for the ConditionValueKeeper class.
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The InnerValue Property Name.
			/// </summary>
			public static readonly PropertyName InnerValue = CreatePropertyName("InnerValue");
			/// <summary>
			/// The InnerExpression Property Name.
			/// </summary>
			public static readonly PropertyName InnerExpression = CreatePropertyName("InnerExpression");
			/// <summary>
			/// The ExpressionMode Property Name.
			/// </summary>
			public static readonly PropertyName ExpressionMode = CreatePropertyName("ExpressionMode");
		}

		#endregion

		#region Constants

		/// <summary>
		/// Builds the relay trigger per node instance through RelayTrigger_, because the trigger
		/// needs the node's own innerExpression; both non-serialization and deserialization
		/// constructors register it.
		/// </summary>
		static readonly StatelessDependencyDeclarer RelayTrigger = RelayTrigger_;
		/// <summary>
		/// Key of the transaction-context flag that UpdateExpression sets; UpdateValue checks it so
		/// that expression changes made by UpdateExpression are not copied back into the value in
		/// the same transaction.
		/// </summary>
		const string UpdateExpressionTransactionName = "ConditionValueKeeper_UpdateExpression";

		#endregion

		#region Private data members

		private readonly UndoableProperty<ConditionValue> innerValue;
		private readonly UndoableProperty<string> manualDisplayName;

		/// <summary>
		/// Derived from innerValue by UpdateExpression; it is not written for persistence, clone or
		/// fragment serialization and is rebuilt empty on deserialization in those cases.
		/// </summary>
		private readonly ManagedExpression innerExpression;
		private readonly ExpressionMode expressionMode;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ConditionValueKeeper"/> class.
		/// </summary>
		/// <param name="value">The ConditionValue to keep.</param>
		[DoNotUseOutsideAssembly]
		internal ConditionValueKeeper(ConditionValue value)
			: this(value, ExpressionMode.Normal)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConditionValueKeeper"/> class.
		/// </summary>
		/// <param name="value">The ConditionValue to keep.</param>
		/// <param name="expressionMode">The expression mode for internal expressions.</param>
		[DoNotUseOutsideAssembly]
		internal ConditionValueKeeper(ConditionValue value, ExpressionMode expressionMode)
		{
			CreateProperty(PrivatePropertyNames.InnerValue, out this.innerValue, value);
			// Starts empty; the invariant keeper declared in DeclareInternalEventHandlers fills it
			// from the value.
			CreateReadOnlyProperty(PrivatePropertyNames.InnerExpression, new ManagedExpression(default(string)), out this.innerExpression);
			CreateReadOnlyProperty(PrivatePropertyNames.ExpressionMode, expressionMode, out this.expressionMode);
			CreateProperty(PropertyNames.ManualDisplayName, out this.manualDisplayName, default(string));

			// Raises ConditionValue changes for any trigger built in RelayTrigger_, so listeners
			// see edits of both the stored value and the managed expression under one property
			// name.
			CreateEventRelay(PropertyNames.ConditionValue,
							 RelayTrigger);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConditionValueKeeper"/> class.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		private ConditionValueKeeper(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.InnerValue, out this.innerValue);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionMode, out this.expressionMode);
			DeserializeProperty(info, context, PropertyNames.ManualDisplayName, out this.manualDisplayName);
			// In these contexts GetObjectData leaves the expression out, so a fresh empty one is
			// created and later recomputed from the value; other contexts carry the serialized
			// expression.
			if (context.IsPersistenceOrCloneOrFragmentSerialization())
			{
				CreateReadOnlyProperty(PrivatePropertyNames.InnerExpression, new ManagedExpression(default(string)), out this.innerExpression);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.InnerExpression, out this.innerExpression);
			}
			CreateEventRelay(PropertyNames.ConditionValue,
							 RelayTrigger);
		}

		#endregion

		#region Public properties
		/// <summary>
		/// Gets or sets the value, which can be a literal, expression, percent/percentile, or a property of a rule.
		/// </summary>
		public ConditionValue ConditionValue
		{
			get { return this.innerValue.Value; }

			set
			{
				// Skips the write when the new value equals the current one, so property triggers
				// and the expression invariant are not run for a no-op assignment.
				if (this.innerValue.Value == value)
				{
					return;
				}

				this.innerValue.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the display text for the Value. If this is null, a sensible display value
		/// will be automatically generated.
		/// </summary>
		public string ManualDisplayName
		{
			get
			{
				return this.manualDisplayName.Value;
			}

			set
			{
				this.manualDisplayName.Value = value;
			}
		}

		/// <summary>
		/// Gets the display name associated with the element. Returns the ManualDisplayName
		/// if it is set; otherwise a name generated from the value type.
		/// </summary>
		public string AutomaticDisplayName
		{
			// Despite the name, this returns ManualDisplayName when it is non-null, and only
			// otherwise a name generated from the value type.
			get { return GenerateDisplayName(); }
		}

		#endregion

		#region Public methods

		internal string GetValueOrDisplayString(RuleResultKey ruleResultKey)
		{
			// GetValueString returns null for literal values, when the rule has no result, or when
			// no valid computed value exists; only then the display name is used.
			var ret = GetValueString(Either<ICategoryKey, RuleResultKey>.CreateRight(ruleResultKey)) ?? this.AutomaticDisplayName;

			return ret;
		}

		internal string GetDisplayAndValueString(RuleResultKey ruleResultKey)
		{
			string valStr = GetValueString(Either<ICategoryKey, RuleResultKey>.CreateRight(ruleResultKey));
			// For example, a display name "Max" and a computed value "42" give "Max (42)"; an
			// empty or null value string gives just "Max".
			return string.IsNullOrEmpty(valStr) ?
					this.AutomaticDisplayName :
					 Localization.FormatInvariant("{0} ({1})", this.AutomaticDisplayName, valStr);
		}

		internal string GetDisplayAndValueString(ICategoryKey category)
		{
			string valStr = GetValueString(Either<ICategoryKey, RuleResultKey>.CreateLeft(category));
			return string.IsNullOrEmpty(valStr) ?
					this.AutomaticDisplayName :
					 Localization.FormatInvariant("{0} ({1})", this.AutomaticDisplayName, valStr);
		}

		internal string GetValueAsString(ICategoryKey category)
		{
			// Returns null in the same cases as GetValueString, without any display-name fallback.
			return GetValueString(Either<ICategoryKey, RuleResultKey>.CreateLeft(category));
		}

		internal IEnumerable<QualifiedName> GetReferencedColumnNames()
		{
			// Forces UpdateExpression to run if InnerValue changed since the last update, so the
			// column references reflect the current value.
			EnsureInvariantHolds(PrivatePropertyNames.InnerExpression);

			foreach (var dataColumnReference in this.innerExpression.NameMapper.GetColumnReferences())
			{
				// Unresolved column references are skipped rather than yielded.
				if (dataColumnReference.HasReference)
				{
					yield return dataColumnReference.Reference.QualifiedName;
				}
			}
		}

		#endregion

		#region Private methods

		private static Trigger RelayTrigger_(DocumentNode node)
		{
			var self = (ConditionValueKeeper)node;
			// Fires when InnerValue changes or when the managed expression's Value or Expression
			// property changes.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(self, PrivatePropertyNames.InnerValue),
												  Trigger.CreatePropertyTrigger(self.innerExpression, ManagedExpression.PropertyNames.Value, ManagedExpression.PropertyNames.Expression));
		}

		/// <summary>
		/// Setup event handlers for expression.
		/// </summary>
		/// <param name="eventManager">The event manager.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// Keeps innerExpression in step with the value: UpdateExpression recomputes it
			// whenever InnerValue changes.
			eventManager.AddInvariantKeeper(UpdateExpression,
											PrivatePropertyNames.InnerExpression,
											Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.InnerValue));
			// Reverse direction: when the managed expression's Expression property changes,
			// UpdateValue copies its input text back into the condition value.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView,
										 UpdateValue,
										 Trigger.CreatePropertyTrigger(this.innerExpression, ManagedExpression.PropertyNames.Expression));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.innerValue);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ExpressionMode, this.expressionMode);
			SerializeProperty(info, context, this.manualDisplayName);
			// The expression is rebuilt from the value after loading, so it is stored only for
			// other serialization contexts.
			if (!context.IsPersistenceOrCloneOrFragmentSerialization())
			{
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.InnerExpression, this.innerExpression);
			}
		}

		private string GenerateDisplayName()
		{
			// Only null counts as unset, so an empty manual name is returned as an empty display
			// name.
			if (this.manualDisplayName.Value != null)
			{
				return this.manualDisplayName.Value;
			}

			try
			{
				switch (this.ConditionValue.Type)
				{
					case ConditionValueType.MinValue:
						return Properties.Resources.ConditionValueMin;

					case ConditionValueType.MaxValue:
						return Properties.Resources.ConditionValueMax;

					case ConditionValueType.AverageValue:
						return Properties.Resources.ConditionValueAverage;

					case ConditionValueType.MedianValue:
						return Properties.Resources.ConditionValueMedian;

					case ConditionValueType.Percent:
					{
						if (this.ConditionValue.Value != null)
						{
							// If the Real formatter renders 25 as "25", this case yields "25%"; a
							// null value yields an empty string.
							string valueFormatted = DataType.Real.Formatter.Format(this.ConditionValue.Value);
							return Localization.FormatInvariant("{0}%", valueFormatted);
						}
						return string.Empty;
					}

					case ConditionValueType.Percentile:
					{
						if (this.ConditionValue.Value != null)
						{
							// The same formatting as Percent but with a "P" prefix, e.g. "P90" for
							// 90.
							string valueFormatted = DataType.Real.Formatter.Format(this.ConditionValue.Value);
							return Localization.FormatInvariant("P{0}", valueFormatted);
						}
						return string.Empty;
					}

					case ConditionValueType.Literal:
						// Literal values try the rule's formatter first, then the value's own data
						// type formatter, then FormattedDisplayValue; cast or format failures of
						// the rule formatter fall through to the next option.
						var ruleFormatter = base.Context.GetService<IRuleFormatter>();
						if (ruleFormatter != null && ruleFormatter.Formatter != null)
						{
							try
							{
								return ruleFormatter.Formatter.Format(this.ConditionValue.Value);
							}
							catch (InvalidCastException)
							{
							}
							catch (FormatException)
							{
							}
						}

						if (this.ConditionValue.DataType != null && this.ConditionValue.DataType != DataType.Undefined)
						{
							return this.ConditionValue.DataType.Formatter.Format(this.ConditionValue.Value);
						}

						return this.ConditionValue.FormattedDisplayValue;

					case ConditionValueType.Expression:
						// Expression values display their raw expression text, or an empty string
						// when the value is not a string.
						return this.ConditionValue.Value as string ?? string.Empty;

					default:
						// Unknown types throw here; this exception is not one of the two types
						// caught below, so it propagates.
						throw new EnumNotImplementedException<ConditionValueType>(this.ConditionValue.Type);
				}
			}
			catch (InvalidCastException)
			{
			}
			catch (FormatException)
			{
			}
			// Reached only when a cast or format exception escaped the switch.
			return string.Empty;
		}

		private string GetValueString(Either<ICategoryKey, RuleResultKey> key)
		{
			// Literal values have no separately computed value in the rule result.
			if (this.ConditionValue.Type == ConditionValueType.Literal)
			{
				return null;
			}

			var rule = base.Context.GetService<IRule>();
			var result = rule.GetResult();
			if (result == null)
			{
				return null;
			}

			// Selects which of the result's additional values belongs to this keeper: its
			// breakpoint position for a continuous color rule, 0 or 1 for a range start or end,
			// and 0 for other rules.
			var index = -1;
			if (rule is ContinuousColorRule)
			{
				var i = -1;
				// Identity comparison with each breakpoint's keeper; e.g. the third breakpoint
				// gives index 2.
				foreach (var breakpoint in ((ContinuousColorRule)rule).Breakpoints)
				{
					i++;
					if (this == breakpoint.ValueKeeper)
					{
						index = i;
						break;
					}
				}
			}
			else if (rule.RuleCondition is RangeRuleCondition)
			{
				var condition = (RangeRuleCondition)rule.RuleCondition;

				if (this == condition.StartValueKeeper)
				{
					index = 0;
				}
				else if (this == condition.EndValueKeeper)
				{
					index = 1;
				}
			}
			else
			{
				index = 0;
			}

			// Category keys are wrapped into a RuleResultKey so both overloads share one lookup.
			var ruleResultKey = key.IsRight ? key.Right : new RuleResultKey(key.Left);

			ImmutableList<DataValue> additionaleValues;
			// The count check requires the list to reach the index, e.g. index 1 needs at least
			// two values.
			if (result.TryGetAdditionalValues(ruleResultKey, out additionaleValues) && additionaleValues.Count > index)
			{
				var dataValue = additionaleValues[index];
				if (dataValue.HasValidValue)
				{
					string formatted = null;
					var ruleFormatter = base.Context.GetService<IRuleFormatter>();
					if (ruleFormatter != null && ruleFormatter.Formatter != null)
					{
						try
						{
							formatted = ruleFormatter.Formatter.Format(dataValue.ValidValue);
						}
						catch (InvalidCastException)
						{
						}
						catch (FormatException)
						{
						}
					}

					// Falls back to the value's data type formatter when there is no rule
					// formatter or it threw a cast or format exception.
					return formatted ?? dataValue.DataType.Formatter.Format(dataValue.ValidValue);
				}
			}
			return null;
		}

		private void UpdateExpression()
		{
			var val = this.innerValue.Value;

			// Set before any SetExpression call, so UpdateValue, triggered by the resulting
			// Expression change, returns without writing the value back.
			TransactionContext.SetInfo(this, UpdateExpressionTransactionName, true);
			if (val.Type != ConditionValueType.Expression)
			{
				this.innerExpression.SetExpression(null);
				return;
			}

			// The expression can only be bound against a base table; without a plot data model or
			// base table it is cleared.
			var plotDataModel = base.Context.GetService<PlotDataModel>();
			var baseTable = plotDataModel == null ? null : plotDataModel.BaseTable;
			if (baseTable == null)
			{
				this.innerExpression.SetExpression(null);
				return;
			}

			var expression = val.Value as string ?? string.Empty;

			this.innerExpression.SetExpression(expression, baseTable);
		}

		private void UpdateValue(DocumentNode node, PropertyName name)
		{
			bool mark;
			// Returns when the expression change came from UpdateExpression in this transaction,
			// avoiding a value-to-expression-to-value loop.
			if (TransactionContext.TryGetInfo(this, UpdateExpressionTransactionName, out mark) && mark)
			{
				return;
			}

			if (this.ConditionValue.Type != ConditionValueType.Expression)
			{
				return;
			}

			// An empty input expression is ignored, so clearing the managed expression never wipes
			// the stored value.
			var inputExpression = this.innerExpression.InputExpression;
			if (string.IsNullOrEmpty(inputExpression))
			{
				return;
			}

			// Writes back through the property setter, which skips the write when the new value
			// equals the stored one.
			this.ConditionValue = new ConditionValue(ConditionValueType.Expression, inputExpression, DataType.String);
		}

		#endregion
	}
}
