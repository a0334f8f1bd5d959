/*
 * Holds the editable state of one value slot in a color rule condition and converts it to and from
 * a ConditionValue. Initialize fixes the rule type and a starting mode, InitMenuItems builds the
 * quick menu, SetContent loads an existing value, SelectQuickMenuitem switches mode from a menu
 * choice, and GetValue parses the current text back into a ConditionValue. The PickerMode setter
 * is the hub: a mode change wipes the expression and display name, reselects the matching menu
 * item, updates ValuePickerMode and relabels. Until InitMenuItems adds a matching item, the
 * selection stays null and the label unset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	/// <summary>
	/// Implements the model for the non gui value picker.
	/// Gui designer state.
	/// </summary>
	internal class ValuePickerModel : IValuePicker
    {
        /// <summary>
        /// Rebuilt by InitMenuItems; searched by quick pick item in FindQuickMenuItem and by
        /// condition type in SelectQuickMenuitem(ConditionValueType).
        /// </summary>
        private readonly List<QuickMenuItem> quickMenuItems;
        /// <summary>
        /// Set only in Initialize; decides the literal mode chosen by GetPickerModeFromRuleType
        /// and, in GetValue, the data type used when the mode itself does not fix one.
        /// </summary>
        private ColorRuleType ruleType;
        private PickerMode pickerMode;
        private string expression;
        private string displayName;
        /// <summary>
        /// Null while the mode is Unknown or when the menu holds no item for the current mode.
        /// </summary>
        private QuickMenuItem selectedQuickMenuItem;

        internal ValuePickerModel()
        {
            this.quickMenuItems = new List<QuickMenuItem>();
        }

        /// <summary>
        /// Gets or sets the expression of the value picker.
        /// </summary>
        public string Expression
        {
            get { return this.expression; }
            set { this.expression = value; }
        }

        public string DisplayName
        {
            get { return this.displayName; }
            set { this.displayName = value; }
        }

        /// <summary> Gets or sets the value of the value picker.
        /// </summary>
        public string Value { get; set; }

        public IEnumerable<QuickMenuItem> QuickMenuItems
        {
            get
            {
                return this.quickMenuItems;
            }
        }

        public QuickMenuItem SelectedQuickMenuItem
        {
            get
            {
                return this.selectedQuickMenuItem;
            }
        }

        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the picker mode.
        /// </summary>
        public PickerMode PickerMode
        {
            get
            {
                return this.pickerMode;
            }

            set
            {
                // Compared against the old mode, so only a real change clears the expression and
                // display name; callers that fill both must set the mode first, as SetContent
                // does.
                if (this.PickerMode != value)
                {
                    this.expression = string.Empty;
                    this.displayName = string.Empty;
                }

                this.pickerMode = value;

                // Kept so the label is rewritten only when the mode change moves the selection to
                // a different item, leaving a label set earlier for the same item alone.
                QuickMenuItem originalItem = this.selectedQuickMenuItem;
                this.SetSelectedQuickMenuItem();

                // ValuePickerMode records the mode a literal value reopens in: Percent and
                // Percentile keep themselves, literal modes take the rule type's mode, and
                // aggregate, expression and Unknown modes leave it unchanged. SetContent reads it
                // back for Literal content.
                switch (this.PickerMode)
                {
                    case PickerMode.Percent:
                    case PickerMode.Percentile:
                        ValuePickerMode = this.PickerMode;
                        break;
                    case PickerMode.Date:
                    case PickerMode.Time:
                    case PickerMode.DateTime:
                    case PickerMode.TimeSpan:
                    case PickerMode.Numeric:
                    case PickerMode.String:
                        ValuePickerMode = GetPickerModeFromRuleType(this.ruleType);
                        break;
                }

                if (this.selectedQuickMenuItem != originalItem)
                {
                    this.UpdateLabel();
                }
            }
        }

        public RuleExpressionMode ExpressionMode { get; set; }

        public bool Visible { get; set; }

        public PickerMode ValuePickerMode { get; set; }

        public bool ShowQuickPicker { get; set; }

        /// <summary>
        /// List.Find yields null when no item matches, so the selection is null before
        /// InitMenuItems has run.
        /// </summary>
        private void SetSelectedQuickMenuItem()
        {
            // Unknown, the mode a picker starts in before its rule type is known, selects no item.
            this.selectedQuickMenuItem = this.PickerMode == PickerMode.Unknown ? null : this.FindQuickMenuItem(this.GetQuickPickItemForPickerMode());
        }

        /// <summary>
        /// All six literal modes share the Value item; Unknown and any other unlisted mode throw
        /// here, which is why SetSelectedQuickMenuItem tests for Unknown before calling.
        /// </summary>
        private QuickPickItem GetQuickPickItemForPickerMode()
        {
            switch (this.PickerMode)
            {
                case PickerMode.Expression:
                    return QuickPickItem.CustomExpression;
                case PickerMode.Max:
                    return QuickPickItem.Max;
                case PickerMode.Min:
                    return QuickPickItem.Min;
                case PickerMode.Average:
                    return QuickPickItem.Average;
                case PickerMode.Median:
                    return QuickPickItem.Median;
                case PickerMode.Percent:
                    return QuickPickItem.Percent;
                case PickerMode.Percentile:
                    return QuickPickItem.Percentile;
                case PickerMode.Date:
                case PickerMode.Time:
                case PickerMode.DateTime:
                case PickerMode.TimeSpan:
                case PickerMode.Numeric:
                case PickerMode.String:
                    return QuickPickItem.Value;
                default:
                    throw new ArgumentOutOfRangeException(Localization.Format("Unknown picker mode: {0}", this.PickerMode.ToString()));
            }
        }

        public void Initialize(IRuleCollection rules, bool ruleTypePerRule, ColorRuleType ruleType)
        {
            // ruleTypePerRule makes the given rule type win over the collection's; the setter
            // below then clears the text fields if the mode changes and selects the matching item.
            this.ruleType = ruleTypePerRule ? ruleType : rules.RuleType;
            this.PickerMode = GetPickerModeFromRuleType(this.ruleType);
        }

        public void InitMenuItems(IList<QuickPickItem> quickPickItems)
        {
            // Old items are dropped, so the selection is looked up again at the end against the
            // new items; an unmapped QuickPickItem throws from the two helper switches.
            this.quickMenuItems.Clear();

            foreach (var quickPickItem in quickPickItems)
            {
                this.quickMenuItems.Add(new QuickMenuItem(GetResourceFromQuick(quickPickItem), quickPickItem, GetConditionTypeFromQuick(quickPickItem)));
            }

            this.SetSelectedQuickMenuItem();
        }

        void IValuePicker.ClearContent()
        {
            // The interface entry forwards to the internal ClearContent below.
            this.ClearContent();
        }

        public void SetContent(ConditionValueType conditionValueType, string content)
        {
            // Public form used when no expression text exists; with an Expression type this stores
            // an empty expression.
            this.SetContent(conditionValueType, content, string.Empty);
        }

        /// <summary>
        /// Returns false when the current text cannot become a value, leaving conditionValue Empty;
        /// updated is true only when a percent or percentile entry was clamped and written back to
        /// Value, and manualDisplayName is set only in Expression mode.
        /// </summary>
        internal bool GetValue(bool needsInteger, IDataFormatter formatter, out ConditionValue conditionValue, out string manualDisplayName, out bool updated)
        {
            conditionValue = ConditionValue.Empty;
            manualDisplayName = null;
            updated = false;

            if (this.PickerMode == PickerMode.String)
            {
                // Blank text or text containing a backslash gives no value.
                if (string.IsNullOrEmpty(this.Value.Trim()) || this.Value.ContainsOrdinal("\\"))
                {
                    return false;
                }

                Object parsedValue;
                // The formatter's parse is kept only when it yields a string; with no formatter or
                // any other result the raw text becomes the literal.
                if (formatter != null && formatter.TryParse(this.Value, out parsedValue) && parsedValue is string)
                {
                    conditionValue = ConditionValue.CreateLiteral(parsedValue);
                }
                else
                {
                    conditionValue = ConditionValue.CreateLiteral(this.Value);
                }

                return true;
            }

            // Expression mode returns false for an expression that is blank after trimming.
            if (this.PickerMode == PickerMode.Expression)
            {
                var theExpression = this.Expression.Trim();
                if (string.IsNullOrEmpty(theExpression))
                {
                    return false;
                }

                conditionValue = ConditionValue.CreateExpression(theExpression);

                var trimmedDisplayName = this.DisplayName.Trim();
                // Null when the trimmed display name equals the expression: expression "Sum([A])"
                // with display name " Sum([A]) " gives null, while display name "Total" gives
                // "Total".
                manualDisplayName = trimmedDisplayName != theExpression ? trimmedDisplayName : null;

                return true;
            }

            // Aggregate modes need no text; they map straight to fixed condition values.
            if (this.PickerMode == PickerMode.Min)
            {
                conditionValue = ConditionValue.MinValue;
                return true;
            }

            if (this.PickerMode == PickerMode.Max)
            {
                conditionValue = ConditionValue.MaxValue;
                return true;
            }

            if (this.PickerMode == PickerMode.Average)
            {
                conditionValue = ConditionValue.AverageValue;
                return true;
            }

            if (this.PickerMode == PickerMode.Median)
            {
                conditionValue = ConditionValue.MedianValue;
                return true;
            }

            string text = this.Value;

            if (this.PickerMode == PickerMode.Percent)
            {
                object result;
                if (DataType.Real.Formatter.TryParse(text, out result))
                {
                    // Parsed numbers are clamped to 0..100 and the clamped text is written back to
                    // Value: "150" becomes Value "100", a percent of 100.0 and updated true. Text
                    // the Real formatter cannot parse returns false.
                    if ((double)result < 0)
                    {
                        this.Value = "0";
                        result = 0.0;
                        updated = true;
                    }
                    else if ((double)result > 100)
                    {
                        this.Value = "100";
                        result = 100.0;
                        updated = true;
                    }

                    conditionValue = ConditionValue.CreatePercentValue((double)result);
                    return true;
                }

                conditionValue = ConditionValue.Empty;
                return false;
            }

            if (this.PickerMode == PickerMode.Percentile)
            {
                object result;
                if (DataType.Real.Formatter.TryParse(text, out result))
                {
                    // Same clamping as Percent: "-5" becomes Value "0", a percentile of 0.0 and
                    // updated true.
                    if ((double)result < 0)
                    {
                        this.Value = "0";
                        result = 0.0;
                        updated = true;
                    }
                    else if ((double)result > 100)
                    {
                        this.Value = "100";
                        result = 100.0;
                        updated = true;
                    }

                    conditionValue = ConditionValue.CreatePercentileValue((double)result);
                    return true;
                }

                conditionValue = ConditionValue.Empty;
                return false;
            }

            // Literal modes fix the type, with needsInteger forcing Integer for numeric and
            // temporal ones, so Date with needsInteger gives Integer. Modes not handled above,
            // such as Unknown, fall back to the rule type; Boolean is reachable only this way, and
            // a rule type outside the list returns false.
            DataType type;
            if (this.PickerMode == PickerMode.Numeric)
            {
                type = needsInteger ? DataType.Integer : DataType.Real;
            }
            else if (this.PickerMode == PickerMode.Date)
            {
                type = needsInteger ? DataType.Integer : DataType.Date;
            }
            else if (this.PickerMode == PickerMode.DateTime)
            {
                type = needsInteger ? DataType.Integer : DataType.DateTime;
            }
            else if (this.PickerMode == PickerMode.Time)
            {
                type = needsInteger ? DataType.Integer : DataType.Time;
            }
            else if (this.PickerMode == PickerMode.TimeSpan)
            {
                type = needsInteger ? DataType.Integer : DataType.TimeSpan;
            }
            else if (this.ruleType == ColorRuleType.String)
            {
                type = DataType.String;
            }
            else if (this.ruleType == ColorRuleType.Boolean)
            {
                type = DataType.Boolean;
            }
            else if (this.ruleType == ColorRuleType.Numeric)
            {
                type = needsInteger ? DataType.Integer : DataType.Real;
            }
            else if (this.ruleType == ColorRuleType.Date)
            {
                type = DataType.Date;
            }
            else if (this.ruleType == ColorRuleType.Time)
            {
                type = DataType.Time;
            }
            else if (this.ruleType == ColorRuleType.DateTime)
            {
                type = DataType.DateTime;
            }
            else if (this.ruleType == ColorRuleType.TimeSpan)
            {
                type = DataType.TimeSpan;
            }
            else
            {
                return false;
            }

            // Parsing against the chosen type is delegated to ConditionValue, whose result decides
            // the return value.
            if (ConditionValue.TryCreateLiteralConditionValueFromString(text, type, formatter, out conditionValue))
            {
                return true;
            }

            return false;
        }

        public bool QuickEval()
        {
            // Only Numeric, Percent and Percentile values are checked, and an empty Value passes:
            // "abc" in Numeric mode gives false, while an empty Value or any String-mode text
            // gives true. float.TryParse here uses the current culture.
            if (string.IsNullOrEmpty(this.Value)
                || (this.pickerMode != PickerMode.Numeric && this.pickerMode != PickerMode.Percentile && this.PickerMode != PickerMode.Percent))
            {
                return true;
            }

            float x;
            return float.TryParse(this.Value, out x);
        }

        internal void SetContent(ConditionValueType type, string content, string expression)
        {
            switch (type)
            {
                case ConditionValueType.Expression:
                    // The mode is set before the expression and display name because a mode change
                    // clears both.
                    this.PickerMode = PickerMode.Expression;
                    this.expression = expression;
                    this.DisplayName = content;
                    break;
                case ConditionValueType.MinValue:
                    this.PickerMode = PickerMode.Min;
                    break;
                case ConditionValueType.MaxValue:
                    this.PickerMode = PickerMode.Max;
                    break;
                case ConditionValueType.AverageValue:
                    this.PickerMode = PickerMode.Average;
                    break;
                case ConditionValueType.MedianValue:
                    this.PickerMode = PickerMode.Median;
                    break;
                case ConditionValueType.Literal:
                    // Literal content reopens in ValuePickerMode, which the PickerMode setter
                    // updates, so it can be Percent or Percentile rather than the rule type's
                    // literal mode.
                    this.PickerMode = this.ValuePickerMode;
                    break;
                case ConditionValueType.Percent:
                    this.PickerMode = PickerMode.Percent;
                    break;
                case ConditionValueType.Percentile:
                    this.PickerMode = PickerMode.Percentile;
                    break;
                default:
                    throw new EnumNotImplementedException<ConditionValueType>(type);
            }

            // Content lands in Value for value-bearing types, in Label for aggregate types, and in
            // DisplayName (set above) for expressions.
            if (type == ConditionValueType.Literal || type == ConditionValueType.Percent || type == ConditionValueType.Percentile)
            {
                this.Value = content;
            }
            else if (type != ConditionValueType.Expression)
            {
                this.Label = content;
            }
        }

        internal void SetContent(ConditionValueKeeper keeper, Elteno.Dxp.Data.ICategoryKey category)
        {
            string conditionValueDisplayText = null;
            string manualDisplayName = null;

            // Percent and percentile values are formatted as Real numbers; a null value or a value
            // the formatter cannot cast gives empty text.
            if (keeper.ConditionValue.Type == ConditionValueType.Percent || keeper.ConditionValue.Type == ConditionValueType.Percentile)
            {
                try
                {
                    conditionValueDisplayText = keeper.ConditionValue.Value != null ? DataType.Real.Formatter.Format(keeper.ConditionValue.Value) : string.Empty;
                }
                catch (InvalidCastException)
                {
                    conditionValueDisplayText = string.Empty;
                }
            }
            else if (keeper.ConditionValue.Type == ConditionValueType.Expression)
            {
                // For expressions the stored value string becomes the expression and the automatic
                // display name becomes the content, which SetContent puts in DisplayName.
                manualDisplayName = keeper.ConditionValue.Value as string ?? string.Empty;
                conditionValueDisplayText = keeper.AutomaticDisplayName;
            }
            else if (keeper.ConditionValue.Type == ConditionValueType.Literal)
            {
                conditionValueDisplayText = keeper.AutomaticDisplayName;
            }

            // Aggregate types, and Literal or Expression keepers with no automatic display name,
            // take their text from GetDisplayAndValueString for the given category.
            if (conditionValueDisplayText == null)
            {
                conditionValueDisplayText = keeper.GetDisplayAndValueString(category);
            }

            this.SetContent(keeper.ConditionValue.Type, conditionValueDisplayText, manualDisplayName);
        }

        internal void ClearContent()
        {
            this.Expression = string.Empty;
            this.DisplayName = string.Empty;
            this.Value = string.Empty;
            // Selecting the Literal item also resets the mode from the rule type; without a
            // Literal item the selection becomes null and the mode stays as it was.
            this.SelectQuickMenuitem(ConditionValueType.Literal);
        }

        internal void SelectQuickMenuitem(QuickPickItem quickPickItem)
        {
            // The mode setter run by SetPickModeGivenQuickPickItem reselects the item for the new
            // mode and relabels if it differs: with a Boolean rule type the Value item maps to
            // Expression mode, so the selection moves to the custom expression item if the menu
            // has one.
            this.selectedQuickMenuItem = this.FindQuickMenuItem(quickPickItem);
            this.UpdateLabel();
            this.SetPickModeGivenQuickPickItem();
        }

        internal void SelectQuickMenuitem(ConditionValueType type)
        {
            // Matched on condition type rather than quick pick item; the Value item carries
            // Literal.
            this.selectedQuickMenuItem = this.quickMenuItems.Find(i => i.Type == type);
            this.UpdateLabel();
            this.SetPickModeGivenQuickPickItem();
        }

        private static ConditionValueType? GetConditionTypeFromQuick(QuickPickItem quickPickItem)
        {
            // Every listed item returns a type, so the nullable result is never null from this
            // switch.
            switch (quickPickItem)
            {
                case QuickPickItem.Value:
                    return ConditionValueType.Literal;
                case QuickPickItem.Min:
                    return ConditionValueType.MinValue;
                case QuickPickItem.Max:
                    return ConditionValueType.MaxValue;
                case QuickPickItem.Average:
                    return ConditionValueType.AverageValue;
                case QuickPickItem.Median:
                    return ConditionValueType.MedianValue;
                case QuickPickItem.Percent:
                    return ConditionValueType.Percent;
                case QuickPickItem.Percentile:
                    return ConditionValueType.Percentile;
                case QuickPickItem.CustomExpression:
                    return ConditionValueType.Expression;
                default:
                    throw new ArgumentOutOfRangeException("quickPickItem", quickPickItem, null);
            }
        }

        private static string GetResourceFromQuick(QuickPickItem quickPickItem)
        {
            switch (quickPickItem)
            {
                case QuickPickItem.Value:
                    return Resources.QuickPickItemValue;
                case QuickPickItem.Min:
                    return Resources.QuickPickItemMin;
                case QuickPickItem.Max:
                    return Resources.QuickPickItemMax;
                case QuickPickItem.Average:
                    return Resources.QuickPickItemAverage;
                case QuickPickItem.Median:
                    return Resources.QuickPickItemMedian;
                case QuickPickItem.Percent:
                    return Resources.QuickPickItemPercent;
                case QuickPickItem.Percentile:
                    return Resources.QuickPickItemPercentile;
                case QuickPickItem.CustomExpression:
                    return Resources.QuickPickItemCustomExpression;
                default:
                    throw new ArgumentOutOfRangeException("quickPickItem", quickPickItem, null);
            }
        }

        private static PickerMode GetPickerModeFromRuleType(ColorRuleType ruleType)
        {
            // Boolean and any rule type not listed fall through to Expression mode.
            if (ruleType == ColorRuleType.Date)
            {
                return PickerMode.Date;
            }

            if (ruleType == ColorRuleType.Time)
            {
                return PickerMode.Time;
            }

            if (ruleType == ColorRuleType.DateTime)
            {
                return PickerMode.DateTime;
            }

            if (ruleType == ColorRuleType.Numeric)
            {
                return PickerMode.Numeric;
            }

            if (ruleType == ColorRuleType.TimeSpan)
            {
                return PickerMode.TimeSpan;
            }

            if (ruleType == ColorRuleType.String)
            {
                return PickerMode.String;
            }

            return PickerMode.Expression;
        }

        private QuickMenuItem FindQuickMenuItem(QuickPickItem quickPickItem)
        {
            return this.quickMenuItems.Find(i => i.QuickPickItem == quickPickItem);
        }

        private void UpdateLabel()
        {
            // A null selection leaves the current Label untouched.
            if (this.selectedQuickMenuItem != null)
            {
                this.Label = this.selectedQuickMenuItem.Text;
            }
        }

        private void SetPickModeGivenQuickPickItem()
        {
            // With no selection the mode is left as it is.
            if (this.selectedQuickMenuItem == null)
            {
                return;
            }

            switch (this.selectedQuickMenuItem.QuickPickItem)
            {
                // Value maps to the rule type's literal mode, which the setter may turn into a
                // different selected item.
                case QuickPickItem.Value:
                    this.PickerMode = GetPickerModeFromRuleType(this.ruleType);
                    break;
                case QuickPickItem.Min:
                    this.PickerMode = PickerMode.Min;
                    break;
                case QuickPickItem.Max:
                    this.PickerMode = PickerMode.Max;
                    break;
                case QuickPickItem.Average:
                    this.PickerMode = PickerMode.Average;
                    break;
                case QuickPickItem.Median:
                    this.PickerMode = PickerMode.Median;
                    break;
                case QuickPickItem.Percent:
                    this.PickerMode = PickerMode.Percent;
                    break;
                case QuickPickItem.Percentile:
                    this.PickerMode = PickerMode.Percentile;
                    break;
                case QuickPickItem.CustomExpression:
                    this.PickerMode = PickerMode.Expression;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(Localization.Format("Unknown quick pick item: {0}", this.selectedQuickMenuItem.QuickPickItem.ToString()));
            }
        }
    }
}
