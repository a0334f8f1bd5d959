using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Drawing.SystemDrawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Rules;
using FontStyle = System.Drawing.FontStyle;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Represents a collection of calculated value rules used for an axis miniature.
	/// </summary>
	[PersistenceVersion(9, 0)]
	[ApiVersion("4.0.0")]
	[Serializable]
	public sealed class CalculatedValueRuleCollection : DocumentNode, IEnumerable<CalculatedValueRule>, IRuleCollection {
		/// <summary>
		/// Absolute type names and property names used when configuring the serialization of <see cref="CalculatedValueRuleCollection"/>. 
		/// </summary>
		[ApiVersion("4.0.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Protected constructor to prevent creating instances of this class.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// The name of the the Items property, that is the calculation rules.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			internal static readonly PropertyName AppearanceTriggger = CreatePropertyName("AppearanceTrigger");
			internal static readonly PropertyName CalculationTrigger = CreatePropertyName("CalculationTrigger");
		}

		private const string WithFontStyleFlags = " with FontStyleFlags";

		private readonly UndoableList<CalculatedValueRule> rules;

		internal CalculatedValueRuleCollection() {
			// CreateProperty registers the list as the Items property of this node, which makes
			// edits to it undoable and serialized under that name. It assigns the field through
			// out, which keeps it readonly.
			CreateProperty(PropertyNames.Items, out rules);
			InitRuntimeProperties();
		}
        
        private CalculatedValueRuleCollection(SerializationInfo info, StreamingContext context) : base(info, context) {
			// The list is read back under the same PropertyNames.Items name that GetObjectData
			// writes. Renaming the property would make saved documents unreadable.
			DeserializeProperty(info, context, PropertyNames.Items, out rules);
			InitRuntimeProperties();
		}

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		[ApiVersion("4.0.0")]
		public int Count {
			get { return this.rules.Count; }
		}

		/// <summary>
		/// Gets the appearance trigger.
		/// </summary>
		internal Trigger AppearanceTrigger {
			get {
				// The property trigger on Items fires when rules are added, removed or reordered.
				// The sub tree trigger from CalculatedValueRule covers changes inside the rules.
				// Both are needed: without the first, a new rule would not redraw, and without the
				// second, changing a rule's colour would not redraw.
				Trigger thisTree = Trigger.CreatePropertyTrigger(this, PropertyNames.Items);
				return Trigger.CreateCompositeTrigger(thisTree, CalculatedValueRule.CreateAppearanceSubTreeTrigger(this));
			}
		}

        /// <summary>
        /// Gets the calculation trigger.
        /// </summary>
        private Trigger CalculationTrigger {
            get {
                // This follows the same pattern as AppearanceTrigger, except that the sub tree
                // part is the calculation one. Rule order is part of both triggers because the
                // position of a rule in the list is observed by both paths.
                Trigger thisTree = Trigger.CreatePropertyTrigger(this, PropertyNames.Items);
                return Trigger.CreateCompositeTrigger(thisTree, CalculatedValueRule.CreateCalculationSubTreeTrigger(this));
            }
        }

		/// <summary>
		/// Gets the calculated value rule with the specified index.
		/// </summary>
		/// <param name="index">Index of the rule.</param>
		/// <returns>CalculatedValueRule with the specified index.</returns>
		[ApiVersion("4.0.0")]
		public CalculatedValueRule this[int index] {
			// An index outside 0 to Count - 1 is passed straight to the underlying list, which
			// decides the exception.
			get { return this.rules[index]; }
		}

		/// <summary>
		/// Adds a rule that displays the N bottom values when the axis is set to default rule mode.
		/// </summary>
		/// <param name="value">N as conditional value.</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyle">FontStyle used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use AddBottomNRule with FontStyleFlags instead.")]
		public CalculatedValueRule AddBottomNRule(ConditionValue value, Color color, FontStyle fontStyle) {
			// The obsolete FontStyle overloads and the FontStyleFlags overloads both convert to
			// SfFontStyle and share one internal path. A rule therefore ends up the same whichever
			// public overload created it.
			return AddBottomNRuleInternal(value, color, fontStyle.ToSfFontStyle());
		}

		/// <summary>
		/// Adds a rule that displays the N bottom values when the axis is set to default rule mode.
		/// </summary>
		/// <param name="value">N as conditional value.</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyleFlags">FontStyleFlags used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("12.5.0")]
		public CalculatedValueRule AddBottomNRule(ConditionValue value, Color color, FontStyleFlags fontStyleFlags) {
			return AddBottomNRuleInternal(value, color, DrawingStyleExtensions.ToSfFontStyle(fontStyleFlags));
		}

		/// <summary>
		/// Internal method to add a bottom N rule sharing the color and font style slot.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="color"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		internal CalculatedValueRule AddBottomNRuleInternal(ConditionValue value, Color color, SfFontStyle fontStyle) {
			// The true passed to TopBottomRuleCondition selects bottom. AddTopNRuleInternal passes
			// false, and that flag is the only difference between the two.
			CalculatedValueRule rule = new CalculatedValueRule(new TopBottomRuleCondition(true, value), color, fontStyle);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule that displays the axis values at a specified rank on the bottom of the list ordered from smallest to greatest when the axis is set to default rule mode.
		/// </summary>
		/// <param name="rank">Rank of item to locate from the bottom (1 gives the smallest value).</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyle">FontStyle used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use AddBottomNRule with FontStyleFlags instead.")]
		public CalculatedValueRule AddBottomNRule(int rank, Color color, FontStyle fontStyle) {
			return AddBottomNRuleInternal(rank, color, fontStyle.ToSfFontStyle());
		}

		/// <summary>
		/// Adds a rule that displays the axis values at a specified rank on the bottom of the list ordered from smallest to greatest when the axis is set to default rule mode.
		/// </summary>
		/// <param name="rank">Rank of item to locate from the bottom (1 gives the smallest value).</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyleFlags">FontStyleFlags used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("12.5.0")]
		public CalculatedValueRule AddBottomNRule(int rank, Color color, FontStyleFlags fontStyleFlags) {
			return AddBottomNRuleInternal(rank, color, DrawingStyleExtensions.ToSfFontStyle(fontStyleFlags));
		}

		/// <summary>
		/// Internal method to add a bottom N rule sharing the color and font style slot.
		/// </summary>
		/// <param name="rank"></param>
		/// <param name="color"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		internal CalculatedValueRule AddBottomNRuleInternal(int rank, Color color, SfFontStyle fontStyle) {
			// Rank is 1-based, so 1 gives the smallest value. Zero and negative values are
			// rejected here, before anything is added. A rank of 3 becomes
			// ConditionValue.CreateLiteral(3), which is the same as calling the ConditionValue
			// overload with that literal.
			if (rank <= 0) throw new ArgumentOutOfRangeException("rank", "Rank must be equal to or greater than 1");
			return AddBottomNRuleInternal(ConditionValue.CreateLiteral(rank), color, fontStyle);
		}

		/// <summary>
		/// Adds a rule that matches values of the axis against an expression when the axis is set to default rule mode. A True statement means that the item is part of this rule.
		/// </summary>
		/// <param name="booleanExpression">Boolean expression</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyle">FontStyle used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use AddExpressionRule with FontStyleFlags instead.")]
		public CalculatedValueRule AddExpressionRule(string booleanExpression, Color color, FontStyle fontStyle) {
			return AddExpressionRuleInternal(booleanExpression, color, fontStyle.ToSfFontStyle());
		}

		/// <summary>
		/// Adds a rule that matches values of the axis against an expression when the axis is set to default rule mode. A True statement means that the item is part of this rule.
		/// </summary>
		/// <param name="booleanExpression">Boolean expression</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyleFlags">FontStyleFlags used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("12.5.0")]
		public CalculatedValueRule AddExpressionRule(string booleanExpression, Color color, FontStyleFlags fontStyleFlags) {
			return AddExpressionRuleInternal(booleanExpression, color, DrawingStyleExtensions.ToSfFontStyle(fontStyleFlags));
		}

		/// <summary>
		/// Internal method to add an expression rule sharing the color and font style slot.
		/// </summary>
		/// <param name="booleanExpression"></param>
		/// <param name="color"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		internal CalculatedValueRule AddExpressionRuleInternal(string booleanExpression, Color color, SfFontStyle fontStyle) {
			CalculatedValueRule rule = new CalculatedValueRule(new ExpressionRuleCondition(booleanExpression), color, fontStyle);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule containing all values in a range when the axis is set to default rule mode.
		/// </summary>
		/// <param name="startValue">Start value of the range.</param>
		/// <param name="endValue">End value of the range.</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyle">FontStyle used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use AddRangeRule with FontStyleFlags instead.")]
		public CalculatedValueRule AddRangeRule(ConditionValue startValue, ConditionValue endValue, Color color, FontStyle fontStyle) {
			return AddRangeRuleInternal(startValue, endValue, color, fontStyle.ToSfFontStyle());
		}

		/// <summary>
		/// Adds a rule containing all values in a range when the axis is set to default rule mode.
		/// </summary>
		/// <param name="startValue">Start value of the range.</param>
		/// <param name="endValue">End value of the range.</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyleFlags">FontStyleFlags used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("12.5.0")]
		public CalculatedValueRule AddRangeRule(ConditionValue startValue, ConditionValue endValue, Color color, FontStyleFlags fontStyleFlags) {
			return AddRangeRuleInternal(startValue, endValue, color, DrawingStyleExtensions.ToSfFontStyle(fontStyleFlags));
		}

		/// <summary>
		/// Internal method to add a range rule sharing the color and font style slot.
		/// </summary>
		/// <param name="startValue"></param>
		/// <param name="endValue"></param>
		/// <param name="color"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		internal CalculatedValueRule AddRangeRuleInternal(ConditionValue startValue, ConditionValue endValue, Color color, SfFontStyle fontStyle) {
			CalculatedValueRule rule = new CalculatedValueRule(new RangeRuleCondition(startValue, endValue), color, fontStyle);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule containing string values that match a specified string when the axis is set to default rule mode.
		/// </summary>
		/// <param name="comparisonOperator">Comparison operator.</param>
		/// <param name="value">Value to compare with.</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyle">FontStyle used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use AddStringRule with FontStyleFlags instead.")]
		public CalculatedValueRule AddStringRule(StringComparisonOperator comparisonOperator, ConditionValue value, Color color, FontStyle fontStyle) {
			return AddStringRuleInternal(comparisonOperator, value, color, fontStyle.ToSfFontStyle());
		}

		/// <summary>
		/// Adds a rule containing string values that match a specified string when the axis is set to default rule mode.
		/// </summary>
		/// <param name="comparisonOperator">Comparison operator.</param>
		/// <param name="value">Value to compare with.</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyleFlags">FontStyleFlags used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("12.5.0")]
		public CalculatedValueRule AddStringRule(StringComparisonOperator comparisonOperator, ConditionValue value, Color color, FontStyleFlags fontStyleFlags) {
			return AddStringRuleInternal(comparisonOperator, value, color, DrawingStyleExtensions.ToSfFontStyle(fontStyleFlags));
		}

		/// <summary>
		/// Internal method to add a string rule sharing the color and font style slot.
		/// </summary>
		/// <param name="comparisonOperator"></param>
		/// <param name="value"></param>
		/// <param name="color"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		internal CalculatedValueRule AddStringRuleInternal(StringComparisonOperator comparisonOperator, ConditionValue value, Color color, SfFontStyle fontStyle) {
			CalculatedValueRule rule = new CalculatedValueRule(new StringRuleCondition(comparisonOperator, value), color, fontStyle);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule containing values from the axis that match a numeric threshold when the axis is set to default rule mode.
		/// </summary>
		/// <param name="comparisonOperator">Comparison operator</param>
		/// <param name="value">Value to compare with</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyle">FontStyle used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use AddThresholdRule with FontStyleFlags instead.")]
		public CalculatedValueRule AddThresholdRule(RuleComparisonOperator comparisonOperator, ConditionValue value, Color color, FontStyle fontStyle) {
			return AddThresholdRuleInternal(comparisonOperator, value, color, fontStyle.ToSfFontStyle());
		}

		/// <summary>
		/// Adds a rule containing values from the axis that match a numeric threshold when the axis is set to default rule mode.
		/// </summary>
		/// <param name="comparisonOperator">Comparison operator</param>
		/// <param name="value">Value to compare with</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyleFlags">FontStyleFlags used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("12.5.0")]
		public CalculatedValueRule AddThresholdRule(RuleComparisonOperator comparisonOperator, ConditionValue value, Color color, FontStyleFlags fontStyleFlags) {
			return AddThresholdRuleInternal(comparisonOperator, value, color, DrawingStyleExtensions.ToSfFontStyle(fontStyleFlags));
		}

		/// <summary>
		/// Internal method to add a threshold rule sharing the color and font style slot.
		/// </summary>
		/// <param name="comparisonOperator"></param>
		/// <param name="value"></param>
		/// <param name="color"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		internal CalculatedValueRule AddThresholdRuleInternal(RuleComparisonOperator comparisonOperator, ConditionValue value, Color color, SfFontStyle fontStyle) {
			CalculatedValueRule rule = new CalculatedValueRule(new ThresholdRuleCondition(comparisonOperator, value), color, fontStyle);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule that displays the N top values when the axis is set to default rule mode.
		/// </summary>
		/// <param name="value">N as conditional value.</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyle">FontStyle used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use AddTopNRule with FontStyleFlags instead.")]
		public CalculatedValueRule AddTopNRule(ConditionValue value, Color color, FontStyle fontStyle) {
			return AddTopNRuleInternal(value, color, fontStyle.ToSfFontStyle());
		}

		/// <summary>
		/// Adds a rule that displays the N top values when the axis is set to default rule mode.
		/// </summary>
		/// <param name="value">N as conditional value.</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyleFlags">FontStyleFlags used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("12.5.0")]
		public CalculatedValueRule AddTopNRule(ConditionValue value, Color color, FontStyleFlags fontStyleFlags) {
			return AddTopNRuleInternal(value, color, DrawingStyleExtensions.ToSfFontStyle(fontStyleFlags));
		}

		/// <summary>
		/// Internal method to add a top N rule sharing the color and font style slot.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="color"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		internal CalculatedValueRule AddTopNRuleInternal(ConditionValue value, Color color, SfFontStyle fontStyle) {
			// The false passed to TopBottomRuleCondition selects top, the mirror of the true used
			// by AddBottomNRuleInternal. The ConditionValue overload does not check N itself, so a
			// non-literal or non-positive value is passed straight on.
			CalculatedValueRule rule = new CalculatedValueRule(new TopBottomRuleCondition(false, value), color, fontStyle);
			Add(rule);
			return rule;
		}

		/// <summary>
		/// Adds a rule that displays the axis values at a specified rank on the top of the list ordered from smallest to greatest.
		/// </summary>
		/// <param name="rank">Rank of item to locate from the top (1 gives the greatest value).</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyle">FontStyle used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("4.0.0")]
		[Obsolete("This API will not work on Linux. Please use AddTopNRule with FontStyleFlags instead.")]
		public CalculatedValueRule AddTopNRule(int rank, Color color, FontStyle fontStyle) {
			return AddTopNRuleInternal(rank, color, fontStyle.ToSfFontStyle());
		}

		/// <summary>
		/// Adds a rule that displays the axis values at a specified rank on the top of the list ordered from smallest to greatest.
		/// </summary>
		/// <param name="rank">Rank of item to locate from the top (1 gives the greatest value).</param>
		/// <param name="color">Color used by this calculation rule.</param>
		/// <param name="fontStyleFlags">FontStyleFlags used by this calculation rule.</param>
		/// <returns>Newly added CalculatedValueRule.</returns>
		[ApiVersion("12.5.0")]
		public CalculatedValueRule AddTopNRule(int rank, Color color, FontStyleFlags fontStyleFlags) {
			return AddTopNRuleInternal(rank, color, DrawingStyleExtensions.ToSfFontStyle(fontStyleFlags));
		}

		/// <summary>
		/// Internal method to add a top N rule sharing the color and font style slot.
		/// </summary>
		/// <param name="rank"></param>
		/// <param name="color"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		internal CalculatedValueRule AddTopNRuleInternal(int rank, Color color, SfFontStyle fontStyle) {
			// Rank is 1-based, so 1 gives the greatest value. Zero and negative values throw
			// before the collection changes, so a failed call leaves no rule behind.
			if (rank <= 0) throw new ArgumentOutOfRangeException("rank", "Rank must be equal to or greater than 1");
			return AddTopNRuleInternal(ConditionValue.CreateLiteral(rank), color, fontStyle);
		}

        /// <summary>
		/// Removes all calculation rules.
		/// </summary>
		[ApiVersion("4.0.0")]
		public void Clear() {
			// Clearing through the undoable list makes the change one undoable step. It also fires
			// the Items trigger, so the miniature is recalculated and redrawn with no rules.
			this.rules.Clear();
		}

		/// <summary>
		/// Determines whether the collection contains a specific calculated value rule.
		/// </summary>
		/// <param name="rule">Rule to find inside the collection.</param>
		/// <returns>True if the CalculatedValueRule exists in the collection, otherwise false.</returns>
		[ApiVersion("4.0.0")]
		public bool Contains(CalculatedValueRule rule) {
			return this.rules.Contains(rule);
		}

		/// <summary>
		/// Determines the index of a specific calculated value rule.
		/// </summary>
		/// <param name="rule">Rule to find inside the collection.</param>
		/// <returns>Index of the CalculatedValueRule in the collection, or -1 if it does not exist inside the collection.</returns>
		[ApiVersion("4.0.0")]
		public int IndexOf(CalculatedValueRule rule) {
			return this.rules.IndexOf(rule);
		}

		/// <summary>
		/// Moves the rule at the specific index to another index.
		/// </summary>
		/// <param name="fromIndex">Index of the rule to move.</param>
		/// <param name="toIndex">New index of the rule.</param>
		[ApiVersion("4.0.0")]
		public void Move(int fromIndex, int toIndex) {
			// The move goes through the undoable list, so it can be undone and it fires the Items
			// trigger. Rule order matters to anything that reads the rules in sequence.
			rules.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// Removes the first occurrence of a specific calculated value rule from the collection.
		/// </summary>
		/// <param name="rule">Rule to find inside the collection.</param>
		/// <returns>True if the rule was found, otherwise false.</returns>
		[ApiVersion("4.0.0")]
		public bool Remove(CalculatedValueRule rule) {
			// Only the first occurrence is removed. If a rule was added twice, its other entry
			// stays in the list.
			return this.rules.Remove(rule);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.rules.GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>Rule enumerator.</returns>
		[ApiVersion("4.0.0")]
		public IEnumerator<CalculatedValueRule> GetEnumerator() {
			// This enumerates the live undoable list. Changing the collection while a loop runs
			// over it follows the behaviour of that list.
			return this.rules.GetEnumerator();
		}

		#region IRuleCollection Members
		Trigger IRuleCollection.AppearanceTrigger {
			get { return this.AppearanceTrigger; }
		}

		int IRuleCollection.Count {
			get { return Count; }
		}

		bool IRuleCollection.HasContinuousRuleMode {
			// This is always true for this collection, unlike collections that depend on their
			// settings.
			get { return true; }
		}

		bool IRuleCollection.IsRequestingColorColumn {
			set {
				// N/A
			}
		}

		ColorRuleType IRuleCollection.RuleType {
			// The rule type belongs to the owning Axis and is not stored in this collection. This
			// getter therefore needs the collection to be attached under an Axis in the document.
			get { return this.Context.GetAncestor<Axis>().RuleType; }
		}

		IRule IRuleCollection.this[int index] {
			get { return this[index]; }
		}

		IRule IRuleCollection.Add(RuleAttributes attributes, RuleCondition ruleCondition) {
			// Rules added through the interface also take their display name from the attributes,
			// which the typed Add methods never set. The RuleCondition is used as given, without
			// any check of its kind.
			CalculatedValueRule rule = new CalculatedValueRule(ruleCondition, attributes.Color, attributes.FontStyle, attributes.DisplayName);
			Add(rule);
			return rule;
		}

		IRule IRuleCollection.Add(RuleAttributes attributes, RuleCondition ruleCondition, RuleColumn ruleColumn) {
			// The rule column argument is ignored here. Calculated value rules are built only from
			// attributes and a condition, so this overload behaves exactly like the two-argument
			// one.
			return ((IRuleCollection) this).Add(attributes, ruleCondition);
		}

		int IRuleCollection.IndexOf(IRule rule) {
			// A rule that is not a CalculatedValueRule becomes null after the cast. That gives -1,
			// because null cannot be in the list unless it was added.
			return IndexOf(rule as CalculatedValueRule);
		}

		void IRuleCollection.Move(int fromIndex, int toIndex) {
			Move(fromIndex, toIndex);
		}

		bool IRuleCollection.Remove(IRule rule) {
			// A rule of another type is cast to null, so false is returned and the list is left
			// unchanged.
			return Remove(rule as CalculatedValueRule);
		}
		#endregion IRuleCollection Members

		internal void ConfigureRuleDefinitions(RuleDefinitionConfigurationBuilder configurationBuilder, RuleDefinitionContext context, CxxSession session) {
			// Rules are configured in list order. If an order matters between definitions, it
			// follows the order set by Add and Move.
			foreach (CalculatedValueRule rule in this) {
				rule.ConfigureRuleDefinitions(configurationBuilder, context, session);
			}
		}

		/// <summary>
		/// Populates the specified <see cref="SerializationInfo"/> with the data required to serialize this object.
		/// </summary>
		/// <param name="info">A <see cref="SerializationInfo"/>.</param>
		/// <param name="context">A <see cref="StreamingContext"/>.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// The base data has to be written before the Items list so that the layout matches
			// what the deserialization constructor reads through base(info, context) followed by
			// DeserializeProperty.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.rules);
		}

		/// <summary>
		/// Adds a calculation rule to the collection.
		/// </summary>
		/// <param name="rule">Calculation rule to add.</param>
		private void Add(CalculatedValueRule rule) {
			// Every public and internal add method ends here, so rules are always appended at the
			// end of the list, after the existing ones.
			this.rules.Add(rule);
		}

		/// <summary>
		/// Both relays are set up from the constructor and from the deserialization constructor,
		/// because they are runtime state and are not serialized. A collection restored from a
		/// saved document would otherwise never raise the calculation or appearance events. Each
		/// relay is built from a lambda, so the trigger is fetched only when the relay asks for it
		/// rather than being fixed at creation.
		/// </summary>
		private void InitRuntimeProperties() {
			// The calculation relay uses the trigger that combines the Items list with each rule's
			// calculation sub tree. Adding, removing or moving a rule, or editing a rule's
			// condition, therefore leads to recalculation of the values the miniature shows.
			CreateEventRelay(
				PropertyNames.CalculationTrigger,
				((DocumentNode node) => { return this.CalculationTrigger; }),
				default(EventRelayMode));

			// The appearance relay is kept apart from the calculation relay. A change that only
			// touches appearance can then cause a redraw without the values being recalculated.
			CreateEventRelay(
				PropertyNames.AppearanceTriggger,
				((DocumentNode node) => { return this.AppearanceTrigger; }),
				default(EventRelayMode));
		}
    }
}
