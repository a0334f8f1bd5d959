using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures {
	/// <summary>
	/// A collection of icon rules. Here you can add new rules, remove existing rules or modify the collection of rules in different ways 
	/// by for instance moving existing rules.
	/// </summary>
	[PersistenceVersion(9, 0)]
	[Serializable]
	[ApiVersion("4.0.0")]
	[SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
	[SuppressMessage("Microsoft.Design", "CA1035")]
	public sealed class IconRuleCollection : DocumentNode, IEnumerable<IconRule>, IRuleCollection {
		#region Property Names

		/// <summary>
		/// The names of all properties in the IconRuleCollection class.
		/// </summary>
		[ApiVersion("4.0.0")]
		new public abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Avoid creating subclasses
			/// </summary>
			protected PropertyNames() {
			}

			/// <summary>
			/// The name of the <see cref="Items"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			/// <summary>
			/// These names label the event relays created in InitRuntimeProperties. They are not
			/// serialized.
			/// </summary>
			internal static readonly PropertyName AppearanceTriggger = CreatePropertyName("AppearanceTrigger");
			internal static readonly PropertyName CalculationTrigger = CreatePropertyName("CalculationTrigger");
		}
		#endregion

		#region Construction

		/// <summary>
		/// The rules list is created empty. InitRuntimeProperties must run after the list exists,
		/// because the relays build triggers on the Items property.
		/// </summary>
		internal IconRuleCollection() {
			CreateProperty(PropertyNames.Items, out rules);
			InitRuntimeProperties();
		}

		#endregion

		#region Deserialization

		/// <summary>
		/// The relays are runtime only and are not saved. They are rebuilt here after the list is
		/// deserialized so a loaded document reacts to changes like a new one.
		/// </summary>
		IconRuleCollection(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeProperty(info, context, PropertyNames.Items, out rules);
			InitRuntimeProperties();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the number of rules in the collection.
		/// </summary>
		public int Count {
			[ApiVersion("4.0.0")]
			get {
				return rules.Count;
			}
		}

		/// <summary>
		/// A new composite is built on every read. It fires when the list itself changes (add,
		/// remove, move, clear) or when the appearance of any rule below it changes.
		/// </summary>
		internal Trigger AppearanceTrigger {
			get {
				Trigger propertyTrigger = Trigger.CreatePropertyTrigger(this, new[] {PropertyNames.Items});
				return Trigger.CreateCompositeTrigger(new[] {
					propertyTrigger,
					IconRule.CreateAppearanceSubTreeTrigger(this)
				});
			}
		}

		/// <summary>
		/// Fires on list changes or on any condition change that needs recalculation. Color and
		/// shape edits do not trigger a recalculation.
		/// </summary>
		Trigger CalculationTrigger {
			get {
				Trigger propertyTrigger = Trigger.CreatePropertyTrigger(this, new[] {
					PropertyNames.Items
				});
				return Trigger.CreateCompositeTrigger(new[] {
					propertyTrigger,
					IconRule.CreateCalculationSubTreeTrigger(this)
				});
			}
		}

		/// <summary>
		/// Retrieves the <see cref="IconRule"/> at the specified index in the collection.
		/// </summary>
		public IconRule this[int index] {
			[ApiVersion("4.0.0")]
			get { return rules[index]; }
		}

		#endregion

		#region Public methods
		/// <summary>
		/// Adds a new rule to the collection. The new rule will always be added last and will have 
		/// the lowest priority of all rules.
		/// </summary>
		/// <param name="value">The value for the condition.</param>
		/// <param name="color">The color.</param>
		/// <param name="shape">The shape.</param>
		/// <returns></returns>
		[ApiVersion("4.0.0")]
		public IconRule AddBottomNRule(ConditionValue value, Color color, MarkerShape shape) {
			// The true flag selects bottom ranks. AddTopNRule passes false for the same condition
			// type.
			IconRule rule = new IconRule(new TopBottomRuleCondition(true, value), color, shape);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a new rule for showing n (rank) number of values with the lowest value for y and/or x axis from the markers to the lowest priority of all rules.
		/// If n is larger than the number of markers the maximum number of markers will be used in the rule.
		/// </summary>
		/// <param name="rank">the rank of the value, must be greater then 0</param>
		/// <param name="color">The color.</param>
		/// <param name="shape">The shape.</param>
		/// <returns></returns>
		[ApiVersion("4.0.0")]
		public IconRule AddBottomNRule(int rank, Color color, MarkerShape shape) {
			// Zero and negative ranks are rejected before any rule is created, so the collection
			// is left unchanged. A rank larger than the number of markers is allowed.
			if (rank <= 0) {
				throw new ArgumentOutOfRangeException("rank", "Rank must be equal to or greater than 1");
			}
			return AddBottomNRule(ConditionValue.CreateLiteral(rank), color, shape);
		}

		/// <summary>
		/// Adds a new rule to the collection. The new rule will always be added last and will have 
		/// the lowest priority of all rules.
		/// </summary>
		/// <param name="booleanExpression">The expression to use. This expression must evaluate to a boolean.</param>
		/// <param name="color">The color.</param>
		/// <param name="shape">The shape.</param> 
		/// <returns>
		/// The newly added rule.
		/// </returns>
		[ApiVersion("4.0.0")]
		public IconRule AddExpressionRule(string booleanExpression, Color color, MarkerShape shape) {
			IconRule rule = new IconRule(new ExpressionRuleCondition(booleanExpression), color, shape);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a new rule to the collection. The new rule will always be added last and will have 
		/// the lowest priority of all rules. Data points that are within the range will be matched.
		/// </summary>
		/// <param name="startValue">The low range value.</param>
		/// <param name="endValue">The high range value.</param>
		/// <param name="color">The color.</param>
		/// <param name="shape">The shape.</param>
		/// <returns>
		/// The newly added rule.
		/// </returns>
		[ApiVersion("4.0.0")]
		public IconRule AddRangeRule(ConditionValue startValue, ConditionValue endValue, Color color, MarkerShape shape) {
			IconRule rule = new IconRule(new RangeRuleCondition(startValue, endValue), color, shape);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a new string rule to the collection. The new rule will always be added last and will have 
		/// the lowest priority of all rules. Data points that match with the string value will be matched.
		/// </summary>
		/// <param name="comparisonOperator">The operator to use when evaluating the condition.</param>
		/// <param name="value">The string value.</param>
		/// <param name="color">The color.</param>
		/// <param name="shape">The shape.</param>
		/// <returns>
		/// The newly added rule.
		/// </returns>
		[ApiVersion("4.0.0")]
		public IconRule AddStringRule(StringComparisonOperator comparisonOperator, ConditionValue value, Color color, MarkerShape shape) {
			IconRule rule = new IconRule(new StringRuleCondition(comparisonOperator, value), color, shape);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a new rule to the collection. The new rule will always be added last and will have
		/// the lowest priority of all rules. Data points that are above or below the threshold value
		/// will be matched.
		/// </summary>
		/// <param name="comparisonOperator">The comparison operator to use when evaluating the condition.</param>
		/// <param name="value">THe threshold value.</param>
		/// <param name="color">The color.</param>
		/// <param name="shape">The shape.</param>
		/// <returns>
		/// The newly added rule.
		/// </returns>
		[ApiVersion("4.0.0")]
		public IconRule AddThresholdRule(RuleComparisonOperator comparisonOperator, ConditionValue value, Color color, MarkerShape shape) {
			IconRule rule = new IconRule(new ThresholdRuleCondition(comparisonOperator, value), color, shape);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a new rule for showing n (rank) number of values with the highestvalues for the  y and/or x axis from the markers to the 
		/// lowest priority of all rules.
		/// If n is larger than the number of markers the maximum number of markers will be used in the rule.
		/// </summary>
		/// <param name="value">The value for the condition.</param>
		/// <param name="color">The color.</param>
		/// <param name="shape">The shape.</param>
		/// <returns></returns>
		[ApiVersion("4.0.0")]
		public IconRule AddTopNRule(ConditionValue value, Color color, MarkerShape shape) {
			IconRule rule = new IconRule(new TopBottomRuleCondition(false, value), color, shape);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a new rule for showing n (rank) number of values with the highestvalues for the  y and/or x axis from the markers to the 
		/// lowest priority of all rules.
		/// If n is larger than the number of markers the maximum number of markers will be used in the rule.
		/// </summary>
		/// <param name="rank">the rank of the value, must be greater then 0</param>
		/// <param name="color">The color.</param>
		/// <param name="shape">The shape.</param>
		/// <returns></returns>
		[ApiVersion("4.0.0")]
		public IconRule AddTopNRule(int rank, Color color, MarkerShape shape) {
			// Zero and negative ranks are rejected before any rule is created, so the collection
			// is left unchanged. A rank of 1 keeps only the single highest value.
			if (rank <= 0) {
				throw new ArgumentOutOfRangeException("rank", "Rank must be equal to or greater than 1");
			}
			return AddTopNRule(ConditionValue.CreateLiteral(rank), color, shape);
		}

		/// <summary>
		/// Clears the collection of all its rules.
		/// </summary>
		[ApiVersion("4.0.0")]
		public void Clear() {
			rules.Clear();
		}

		/// <summary>
		/// Checks if the specified rule resides in the collection.
		/// </summary>
		/// <param name="rule">The rule to look for.</param>
		/// <returns>True if the specified rule resides in the collection, false otherwise.</returns>
		[ApiVersion("4.0.0")]
		public bool Contains(IconRule rule) {
			return rules.Contains(rule);
		}

		/// <summary>
		/// Returns the index of the specified rule.
		/// </summary>
		/// <param name="rule">The rule to retrieve the index for.</param>
		/// <returns>The index of the specified rule. Returns -1 if the provided rule is not in the collection.</returns>
		[ApiVersion("4.0.0")]
		public int IndexOf(IconRule rule) {
			return rules.IndexOf(rule);
		}

		/// <summary>
		/// Moves a rule from one index to another.
		/// </summary>
		/// <param name="fromIndex">Index direct from where to remove rule.</param>
		/// <param name="toIndex">Index where to inserted rule.</param>
		[ApiVersion("4.0.0")]
		public void Move(int fromIndex, int toIndex) {
			// Order is priority: index 0 is the highest. Moving a rule changes which rule wins for
			// a data point that several rules match.
			rules.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// Removes the specified rule from the collection.
		/// </summary>
		/// <param name="rule">The rule to remove.</param>
		/// <returns></returns>
		[ApiVersion("4.0.0")]
		public bool Remove(IconRule rule) {
			return rules.Remove(rule);
		}

		[ApiVersion("4.0.0")]
		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<IconRule>)this).GetEnumerator();
		}

		#endregion

		#region IEnumerable<IconRule> Members

		/// <summary>
		/// Returns a strongly typed enumerator for the collection.
		/// </summary>
		/// <returns>IEnumerator&lt;IconRule&gt; enumerator.</returns>
		[ApiVersion("4.0.0")]
		public IEnumerator<IconRule> GetEnumerator() {
			return rules.GetEnumerator();
		}

		#endregion

		#region IRuleCollection Members

		Trigger IRuleCollection.AppearanceTrigger {
			get { return AppearanceTrigger; }
		}

		int IRuleCollection.Count {
			get {
				return Count; 
			}
		}

		/// <summary>
		/// Icon rules always report support for continuous rule mode.
		/// </summary>
		bool IRuleCollection.HasContinuousRuleMode {
			get { return true; }
		}
		/// <summary>
		/// The request for a color column is accepted and ignored, since icon rules carry no rule
		/// column.
		/// </summary>
		bool IRuleCollection.IsRequestingColorColumn {
			set {
			}
		}
		ColorRuleType IRuleCollection.RuleType {
			// Unlike IconRule, which asks its collection, the collection takes its rule type from
			// the nearest Axis ancestor.
			get { return Context.GetAncestor<Axis> ().RuleType; }
		}
		IRule IRuleCollection.this[int index] {
			get { return this[index]; }
		}
		/// <summary>
		/// Only color, shape and display name are taken from the attributes. Other attribute values
		/// have no place in an icon rule.
		/// </summary>
		IRule IRuleCollection.Add(RuleAttributes attributes, RuleCondition ruleCondition) {
			IconRule rule = new IconRule(ruleCondition, attributes.Color, attributes.Shape, attributes.DisplayName);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// The rule column is dropped, because icon rules have no column.
		/// </summary>
		IRule IRuleCollection.Add(RuleAttributes attributes, RuleCondition ruleCondition, RuleColumn ruleColumn) {
			return ((IRuleCollection)this).Add(attributes, ruleCondition);
		}

		int IRuleCollection.IndexOf(IRule rule) {
			// A rule of another IRule type becomes null after the cast. It is looked up as null,
			// so expect -1 for it.
			return IndexOf(rule as IconRule);
		}

		void IRuleCollection.Move(int fromIndex, int toIndex) {
			Move(fromIndex, toIndex);
		}

		bool IRuleCollection.Remove(IRule rule) {
			// A rule of another IRule type becomes null after the cast and is passed on as null.
			// Expect false for it, with no removal.
			return Remove(rule as IconRule);
		}

		#endregion

		#region RDA methods

		internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, CxxSession session) {
			// Rules are configured in priority order, each under its own node id.
			foreach (var rule in this) {
				rule.ConfigureRuleDefinitions(configurationBuilder, context, session);
			}
		}

		#endregion

		
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			SerializeProperty(info, context, rules);
		}


		#region Helper methods

		/// <summary>
		/// Every Add method funnels through here and appends at the end, so a new rule always has
		/// the lowest priority.
		/// </summary>
		void Add(IconRule rule) {
			rules.Add(rule);
		}

		void InitRuntimeProperties() {
			// The relay mode is the same for both relays. The lambda rebuilds the trigger on
			// demand from the current state of the collection.
			CreateEventRelay(PropertyNames.CalculationTrigger, new StatelessDependencyDeclarer((DocumentNode node) => {
				return CalculationTrigger;
			}), EventRelayMode.PropagateEventsInAffectedViews);
			CreateEventRelay(PropertyNames.AppearanceTriggger, new StatelessDependencyDeclarer((DocumentNode node) => {
				return AppearanceTrigger;
			}), EventRelayMode.PropagateEventsInAffectedViews);
		}

		#endregion

		readonly UndoableList<IconRule> rules;
	}
}
