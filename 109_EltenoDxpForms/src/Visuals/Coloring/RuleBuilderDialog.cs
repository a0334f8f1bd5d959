/*
 * Hosts the dialog that adds a new conditional rule or edits an existing one for coloring, shape,
 * font style or filtering, keeping the rule data in a RuleBuilderModel. The public constructor
 * builds the model, shows only the panels the caller's flags ask for, and then calls
 * UpdateControl, which fills the rule-type list, enables or disables controls from the tray
 * expression's validity, and loads either defaults or the existing rule's values. Changing the
 * rule type passes the value pickers to the model. OK runs two checks, rule type and then
 * condition values, before the model commits the rule, and keeps the dialog open by setting
 * DialogResult to None when either check fails. The form is also a message filter: it is
 * registered in the private constructor and removed in Dispose.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Drawing.SystemDrawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Color = System.Drawing.Color;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    internal sealed partial class RuleBuilderDialog : Form, IMessageFilter
    {
        /// <summary>
        /// True from the private constructor until UpdateControl has finished its first load, and
        /// passed to the model on every rule-type change; once cleared it is never set back, so
        /// later UpdateControl runs happen with it false.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// Holds the rule collection, the rule being edited and the usage flags, and does the
        /// lookups between combo indexes, rule types and operators.
        /// </summary>
        private RuleBuilderModel model;

        /// <summary>
        /// Chains to the private constructor so that the controls exist and the message filter is
        /// registered before the model is created and any panel visibility is set.
        /// </summary>
        public RuleBuilderDialog(IRuleCollection rules, int selectedIndex, bool addRule, bool useForColor, bool useForShape, bool useForFontStyle, bool useForFilter, bool useOneAxisPerRule)
            : this()
        {
            this.model = new RuleBuilderModel(rules, selectedIndex, addRule, useForColor, useForShape, useForFontStyle, useForFilter, useOneAxisPerRule);

            this.colorPanel.Visible = useForColor;
            this.symbolPanel.Visible = useForShape;
            this.fontStylePanel.Visible = useForFontStyle;
            this.panel1.Visible = useOneAxisPerRule;
            // The cast to DocumentNode is only evaluated when useOneAxisPerRule is true, because
            // && short-circuits; the per-trellis option appears only when the rules sit under a
            // TrellisVisualization.
            this.trellisOptionPanel.Visible = useOneAxisPerRule && ((DocumentNode)rules).Context.GetAncestor<TrellisVisualization>() != null;
            this.filterPanel.Visible = useForFilter;
            this.displayNamePanel.Visible = useForFilter | useForColor;
            this.axisTrayControl.AutoSize = false; // Turn off the default AutoSize which looks bad on tray
            if (useForShape)
            {
                // Shape rules get a marker palette reset to its defaults; other rule kinds leave
                // the shape combo without a palette.
                MarkerShapePalette shapes = new MarkerShapePalette();
                shapes.SetDefault();
                this.shapeComboBox.Palette = shapes;
            }

            if (useOneAxisPerRule)
            {
                // When editing, the per-trellis flag and the display name are loaded here, and a
                // null display name is shown as an empty box.
                if (!addRule)
                {
                    this.evaluatePerTrellisCheckBox.Checked = this.model.Rule.EvaluatePerTrellis;
                    this.displayNameTextBox.Text = this.model.Rule.ManualDisplayName ?? string.Empty;
                }
                // The tray edits the model's expression adapter directly, and each change to that
                // expression reruns UpdateControl, which rebuilds the rule-type list and applies
                // the validity of the new expression to the controls.
                this.axisTrayControl.ReplaceExpressionAdapter(this.model.ExpressionAdapter);
                this.model.ExpressionAdapter.OnExpressionChanged += (sender, args) => this.UpdateControl();
            }
                
            this.UpdateControl();
        }

        #region Infrastructure

        private RuleBuilderDialog()
        {
            InitializeComponent();

            // Stays true until UpdateControl finishes, so selection changes made while loading
            // reach the model flagged as initialization.
            this.initializing = true;
            colorComboBox.Palette = ColorPalette.PaletteColors;
            // Only the end value picker gets the quick picker; the start picker keeps its default.
            this.endValuePickerControl.ShowQuickPicker = true;
            System.Windows.Forms.Application.AddMessageFilter(this);
        }


        /// <summary>
        /// Returning true consumes the message before it is dispatched; returning false lets normal
        /// processing go on.
        /// </summary>
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            // Without a live handle, Handle cannot be compared safely, so the filter passes such
            // messages through untouched.
            if (!this.IsHandleCreated || this.IsDisposed)
            {
                return false;
            }

            // Only messages addressed to the form's own window with message number 256 are
            // examined; messages for child controls such as text boxes pass through.
            if (m.HWnd != this.Handle || m.Msg != 256)
            {
                return false;
            }

            // KeyCode strips the modifier bits, so Shift+Enter or Ctrl+Delete match the same cases
            // as the plain keys.
            KeyEventArgs kea = new KeyEventArgs((Keys)(int)m.WParam | ModifierKeys);

            switch (kea.KeyCode)
            {
                case Keys.Enter:
                    return true;
                case Keys.Up:
                    return true;
                case Keys.Down:
                    return true;
                case Keys.Delete:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Replaces the help keyword that InitializeComponent loaded from resources;
        /// HelpButton_Click reads it back from the provider.
        /// </summary>
        internal void SetHelpKeyword(string helpKeyword)
        {
            this.helpProvider.SetHelpKeyword(this, helpKeyword);
        }

        #endregion

        #region Model

        /// <summary>
        /// Clearing and refilling the rule-type items drops any current selection, so each run has
        /// to choose the selection again: index 0 when adding, or the rule's own type when editing.
        /// </summary>
        private void UpdateControl()
        {
            this.InitializeRuleTypes();
            DataColumnProperties properties;
            ColumnOrigin origin;
            bool valid = this.model.HasValidExpression(out properties, out origin);
            // In one-axis-per-rule mode, every input control follows the validity of the tray
            // expression, so no condition can be entered until the expression type-checks.
            if (this.model.UseOneAxisPerRule)
            {
                this.startValuePickerControl.Enabled = valid;
                this.endValuePickerControl.Enabled = valid;
                this.ruleTypeComboBox.Enabled = valid;
                this.shapeComboBox.Enabled = valid;
                this.colorComboBox.Enabled = valid;
                this.showRadioButton.Enabled = valid;
                this.hideRadioButton.Enabled = valid;
                this.evaluatePerTrellisCheckBox.Enabled = valid;
                this.fontStyleComboBox.Enabled = valid;
                this.displayNameTextBox.Enabled = valid;
            }
            // Color rules keep the display name editable even when the expression is invalid,
            // which overrides the disabling above.
            if (this.model.UseForColor)
            {
                this.displayNameTextBox.Enabled = true;
            }
            ColorRuleType ruleType = this.model.GetRuleType();
            // Both pickers are set up with the same rule type, properties and origin; SetContent
            // below then fills them when a rule is being edited.
            this.startValuePickerControl.Initialize(this.model.Rules, this.model.UseOneAxisPerRule, ruleType, properties, origin); 
            this.endValuePickerControl.Initialize(this.model.Rules, this.model.UseOneAxisPerRule, ruleType, properties, origin); 

            // Add mode runs again on every expression change, so the color, shape, rule type and
            // show option are reset to these defaults each time.
            if (this.model.AddRule)
            {
                this.Text = Resources.RuleBuilderDialogAddRuleTitle;
                colorComboBox.Color = this.model.PickUnusedColorFromPalette();
                shapeComboBox.MarkerShape = new MarkerShape(MarkerType.Plus);
                ruleTypeComboBox.SelectedIndex = 0;
                showRadioButton.Checked = true;
            }
            else
            {
                this.Text = Resources.RuleBuilderDialogEditRuleTitle;
                IRule rule = this.model.Rule;
                
                // Update common rule fields
                if (this.model.UseForColor)
                {
                    colorComboBox.Color = rule.Color;
                }

                if (this.model.UseForShape)
                {
                    shapeComboBox.MarkerShape = rule.Shape;
                }

                if (this.model.UseForFontStyle)
                {
                    fontStyleComboBox.FontStyle = SystemDrawingEnumConverter.ToFontStyle(rule.FontStyle);
                }

                if (this.model.UseForFilter)
                {
                    // When UseForFilter is set, the rule must be a FilterRule; any other type
                    // makes this cast throw.
                    FilterRule filterRule = (FilterRule)rule;
                    this.hideRadioButton.Checked = filterRule.HideMatchedItems;
                    this.showRadioButton.Checked = !filterRule.HideMatchedItems;
                }

                this.displayNameTextBox.Text = rule.ManualDisplayName ?? string.Empty;
                
                // Divert: different rule types have different layout
                RuleCondition ruleCondition = rule.RuleCondition;

                // Each condition type selects its matching combo entry, fills the pickers,
                // validates and clears initializing, then returns; only Between fills the end
                // picker.
                RangeRuleCondition rangeRule = ruleCondition as RangeRuleCondition;
                if (rangeRule != null)
                {
                    // No separate fields of its own for color, so leave those fields with their current values
                    this.SetSelectedRuleType(RuleBuilderModel.RuleType.Between);

                    this.startValuePickerControl.SetContent(rangeRule.StartValueKeeper, CategoryKey.Empty);
                    this.endValuePickerControl.SetContent(rangeRule.EndValueKeeper, CategoryKey.Empty);
                    this.ValidateSelectedRuleType();
                    this.initializing = false;
                    return;
                }

                StringRuleCondition stringRule = ruleCondition as StringRuleCondition;
                if (stringRule != null)
                {
                    this.SetSelectedRuleType(stringRule.ComparisonOperator);

                    this.startValuePickerControl.SetContent(stringRule.ValueKeeper, CategoryKey.Empty);
                    this.ValidateSelectedRuleType();
                    this.initializing = false;
                    return;
                }

                ThresholdRuleCondition thresholdRule = ruleCondition as ThresholdRuleCondition;
                if (thresholdRule != null)
                {
                   this.SetSelectedRuleType(thresholdRule.ComparisonOperator);

                   this.startValuePickerControl.SetContent(thresholdRule.ValueKeeper, CategoryKey.Empty);
                   this.ValidateSelectedRuleType();
                   this.initializing = false;
                   return;
                }

                TopBottomRuleCondition topBottomRule = ruleCondition as TopBottomRuleCondition;
                if (topBottomRule != null)
                {
                    this.SetSelectedRuleType(topBottomRule.IsBottom ? RuleBuilderModel.RuleType.Bottom : RuleBuilderModel.RuleType.Top);

                    this.startValuePickerControl.SetContent(topBottomRule.ValueKeeper, CategoryKey.Empty);
                    this.ValidateSelectedRuleType();
                    this.initializing = false;
                    return;
                }

                ExpressionRuleCondition expressionRule = ruleCondition as ExpressionRuleCondition;
                if (expressionRule != null)
                {
                    this.SetSelectedRuleType(RuleBuilderModel.RuleType.Expression);

                    this.startValuePickerControl.SetContent(expressionRule.ValueKeeper, CategoryKey.Empty);
                    this.ValidateSelectedRuleType();
                    this.initializing = false;
                    return;
                }
            }

            // Reached in add mode, or when an edited rule's condition matches none of the types
            // above.
            this.ValidateSelectedRuleType();
            this.initializing = false;
        }

        /// <summary>
        /// The OK button carries DialogResult.OK, so the form would close after this click; setting
        /// None on any failure keeps it open with the error icons shown.
        /// </summary>
        private void CommitChanges()
        {
            if (!this.ValidateSelectedRuleType())
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            // Validate condition values
            IDataFormatter integerFormatter;
            // Reports whether the selected rule type needs integer input, with the formatter used
            // to parse it; this is checked only after ValidateSelectedRuleType has confirmed a
            // selection exists.
            bool needsInteger = this.model.GetFormattingInfo(this.ruleTypeComboBox.SelectedIndex, out integerFormatter);
            ConditionValue startValue, endValue;
            string startValueDisplayName, endValueDisplayName;
            // Because && short-circuits, the model commits only when both condition values parse
            // and, for expression rules, type-check to Boolean.
            if (this.ValidateConditionValues(needsInteger, integerFormatter, out startValue, out startValueDisplayName, out endValue, out endValueDisplayName)
                // Commit data to rule
                && this.model.CommitChanges(this.ruleTypeComboBox.SelectedIndex,
                    this.colorComboBox.Color,
                    this.shapeComboBox.MarkerShape,
                    SystemDrawingEnumConverter.ToSfFontStyle(this.fontStyleComboBox.FontStyle),
                    this.hideRadioButton.Checked,
                    this.displayNameTextBox.Text,
                    this.evaluatePerTrellisCheckBox.Checked,
                startValue,
                startValueDisplayName,
                endValue,
                endValueDisplayName))
            {
                // The tray is reset before closing on success, just as CancelButton_Click does
                // before closing on cancel.
                this.axisTrayControl.Reset();
                this.DialogResult = DialogResult.OK;
                return;
            }

            this.DialogResult = DialogResult.None;
        }

        /// <summary>
        /// Clearing the items can raise SelectedIndexChanged, with the selection at -1, before the
        /// new list is added.
        /// </summary>
        private void InitializeRuleTypes()
        {
            var ruleTypes = this.model.InitializeRuleTypes();
            this.ruleTypeComboBox.Items.Clear();
            this.ruleTypeComboBox.Items.AddRange(ruleTypes.ToArray());
        }

        private void SetSelectedRuleType(RuleBuilderModel.RuleType ruleType)
        {
            // A negative index means the model has no entry for this type in the current list, so
            // the previous selection is left as it is and ValidateSelectedRuleType flags an empty
            // one.
            int index = this.model.GetIndexFor(ruleType);
            if (index >= 0)
            {
                this.ruleTypeComboBox.SelectedIndex = index;
            }
        }

        private void SetSelectedRuleType(RuleComparisonOperator ruleComparisonOperator)
        {
            int index = this.model.GetIndexFor(ruleComparisonOperator);
            if (index >= 0)
            {
                this.ruleTypeComboBox.SelectedIndex = index;
            }
        }

        private void SetSelectedRuleType(StringComparisonOperator stringComparisonOperator)
        {
            int index = this.model.GetIndexFor(stringComparisonOperator);
            if (index >= 0)
            {
                this.ruleTypeComboBox.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Clears every error icon first, so any earlier condition-value errors disappear too; the
        /// OK button is enabled only while a rule type is selected.
        /// </summary>
        private bool ValidateSelectedRuleType()
        {
            this.errorProvider.Clear();
            bool valid = true;
            if (ruleTypeComboBox.SelectedIndex == -1)
            {
                this.errorProvider.SetError(this.ruleTypeComboBox, Resources.ColoringErrorInvalidRuleType);
                valid = false;
            }

            okButton.Enabled = valid;

            return valid;
        }

        /// <summary>
        /// The end value is read only for Between rules; otherwise it stays ConditionValue.Empty
        /// with a null display name, and valid tracks the end picker alone.
        /// </summary>
        private bool ValidateConditionValues(bool needsInteger, IDataFormatter formatter, out ConditionValue startValue, out string startValueDisplayName, out ConditionValue endValue, out string endValueDisplayName)
        {
            this.errorProvider.Clear();
            endValue = ConditionValue.Empty;
            endValueDisplayName = null;
            bool valid = true;
            bool validStartValue = this.startValuePickerControl.GetValue(needsInteger, formatter, out startValue, out startValueDisplayName);
            var ri = this.model.GetRuleInfo(this.ruleTypeComboBox.SelectedIndex);
            if (ri.RuleType == RuleBuilderModel.RuleType.Between)
            {
                valid = this.endValuePickerControl.GetValue(needsInteger, formatter, out endValue, out endValueDisplayName);
            }

            // Expression rules in one-axis mode are checked as well: the condition must compile
            // against the tray's column and return Boolean.
            if (validStartValue && this.model.UseOneAxisPerRule && ri.RuleType == RuleBuilderModel.RuleType.Expression)
            {
                // The formula refers to the placeholder column, and this branch assumes the rule
                // collection is a FilterRuleCollection.
                string formula = startValue.CreateValueExpression(FilterRuleCollection.FilterPlaceHolderColumn);
                FilterRuleCollection rules = (FilterRuleCollection)this.model.Rules;
                ColumnExpressionParsed expression = ColumnExpressionParsed.Create(formula, rules);
                
                GlobalMethodRegistry codeRegistry = rules.Context.GetService<GlobalMethodRegistry>();
                IDataPropertyRegistry dataPropertiesService = rules.Context.GetService<IDataPropertyRegistry>();
                CxxSession cxxSession = rules.Context.GetService<CxxSession>();
                QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(codeRegistry, dataPropertiesService, cxxSession);
                DataTable table = this.model.ExpressionAdapter.DataTable;
                typeCheckContext.Add(table);
                var patQualifiedName = new QualifiedName(System.Guid.NewGuid().ToString(), table.Name);

                PlotExpressionTypeChecked typeChecked;
                bool hasTypeCheckedExpression = this.model.ExpressionAdapter.TypeChecked.TryGetExpression(out typeChecked);
                if (!hasTypeCheckedExpression)
                {
                    validStartValue = false; // Should never get here since initialize code should not setup ConditionValue builder if not valid
                }
                else if (typeChecked.IsEmpty)
                {
                    validStartValue = false;
                }
                else
                {
                    try
                    {
                        typeCheckContext.AddAdditionalFakeColumn(patQualifiedName, typeChecked.AxisExpressions[0].Properties, typeChecked.AxisExpressions[0].TypecheckedSyntaxTree.ColumnOrigin);
                        expression = expression.ReplaceHierarchyWithColumn(FilterRuleCollection.FilterPlaceHolderColumn.Name, patQualifiedName);
                        ColumnOrigin origin;
                        if (expression.GetExpressionReturnType(typeCheckContext, table.Name, out origin) != DataType.Boolean)
                        {
                            validStartValue = false;
                        }
                    }
                    catch (ExpressionException)
                    {
                        validStartValue = false;
                    }
                }
                
            }

            if (!validStartValue)
            {
                this.errorProvider.SetError(this.startValuePickerControl, Resources.RuleBuilderDialogInvalidCondition);
            }

            if (!valid)
            {
                this.errorProvider.SetError(this.endValuePickerControl, Resources.RuleBuilderDialogInvalidCondition);
            }

            if (validStartValue && valid)
            {
                return true;
            }
            // Also set here so the dialog stays open even if a caller does not reset the result
            // itself.
            this.DialogResult = DialogResult.None;
            return false;
        }

        #endregion

        #region Handlers

        /// <summary>
        /// The rule info is read before the model handles the change; the initializing flag lets
        /// the model tell loading from a user selection.
        /// </summary>
        private void ComparisonOperatorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var valueType = this.model.GetRuleInfo(this.ruleTypeComboBox.SelectedIndex);
            this.model.OnSelectedIndexChange(this.startValuePickerControl, this.endValuePickerControl, this.initializing, this.ruleTypeComboBox.SelectedIndex);

            // label2 is shown only for Between, the one type that uses the end picker.
            this.label2.Visible = (valueType.RuleType == RuleBuilderModel.RuleType.Between);
            this.ValidateSelectedRuleType();
        }

        #endregion

        #region UI event handlers

        private void OkButton_Click(object sender, EventArgs e)
        {
            this.CommitChanges();
        }

        /// <summary>
        /// The button's own DialogResult is Cancel as well; setting it here makes the close
        /// explicit after the tray reset.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Need to reset axisTrayControl instance variable because it is stored at a static context level
            this.axisTrayControl.Reset(); 
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Uses the provider's namespace together with the navigator and keyword registered for
        /// this form, which includes any keyword set through SetHelpKeyword.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }
        #endregion
        
    }
}
