/*
 * Range editor for an on-demand parameter. Two OnDemandValuesControl instances hold the lower and
 * upper bound, and one include-null check box and one distinct-values check box serve both bounds.
 * Initialize must run first: it wires both value controls, stores the parameter and resets the
 * limitation text boxes. When a bound is a custom expression, its settings button opens
 * OnDemandLimitationDialog, and the chosen selection names and filtering flag are kept per bound
 * and summarised in a read-only text box. The ParameterValue getter combines the bounds into a
 * DataOnDemandParameterValueRange, and the setter spreads such a range back onto the controls
 * through TrySetParameterValue.
 */
namespace Elteno.Dxp.Forms.Data.OnDemand
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.OnDemand;
    using Elteno.Dxp.Forms.Properties;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal partial class OnDemandRangeInputControl : UserControl, IOnDemandInputControl
    {
        /// <summary>
        /// Set by Initialize. ValidateInput reads its DataType, so it stays null until Initialize
        /// has run.
        /// </summary>
        private DataOnDemandParameter parameter;

        /// <summary>
        /// Limitation state for each bound. It only takes effect when that bound is a custom
        /// expression, and it is changed by the settings dialogs and by TrySetParameterValue.
        /// </summary>
        private IList<string> minSelectionNames;
        private IList<string> maxSelectionNames;
        private bool minUseActiveFilteringScheme = false;
        private bool maxUseActiveFilteringScheme = false;

        public OnDemandRangeInputControl()
        {
            this.InitializeComponent();
        }

        public string DisplayName
        {
            get { return Resources.OnDemandRangeInput; }
        }

        DataOnDemandParameterValue IOnDemandInputControl.ParameterValue
        {
            get
            {
                // Both bounds take their include-null and distinct flags from the same pair of
                // check boxes.
                DataOnDemandParameterSimpleValue minValue = GetValue(this.minValuesControl, this.minSelectionNames, this.minUseActiveFilteringScheme, this.includeNullCheckBox.Checked, this.distinctValuesCheckBox.Checked);
                DataOnDemandParameterSimpleValue maxValue = GetValue(this.maxValuesControl, this.maxSelectionNames, this.maxUseActiveFilteringScheme, this.includeNullCheckBox.Checked, this.distinctValuesCheckBox.Checked);

                // An empty bound becomes null. The range as a whole is null only when both bounds
                // are empty, so a one-sided range such as min 5 with no max still produces a
                // value.
                if (minValue == null && maxValue == null)
                {
                    return null;
                }

                return new DataOnDemandParameterValueRange(minValue, maxValue);
            }

            set
            {
                this.TrySetParameterValue(value);
            }
        }

        bool IOnDemandInputControl.Visible
        {
            get { return this.Visible; }
            set { this.Visible = value; }
        }

        private DataManager DataManager { get; set; }

        public bool TrySetParameterValue(DataOnDemandParameterValue value)
        {
            DataOnDemandParameterValueRange rangeValue = value as DataOnDemandParameterValueRange;

            // Any value that is not a range is rejected and leaves every control unchanged.
            if (rangeValue == null)
            {
                return false;
            }

            this.minValuesControl.ParameterValue = rangeValue.LowerBound;

            DataOnDemandParameterExpressionValue expressionValue = rangeValue.LowerBound as DataOnDemandParameterExpressionValue;

            // Limitation state is restored only for expression bounds. For other bounds, the
            // previous selection names and text box content stay as they were.
            if (expressionValue != null)
            {
                this.minSelectionNames = expressionValue.SelectionNames;
                this.minUseActiveFilteringScheme = expressionValue.IncludeActiveFiltering;
                this.UpdateTextBox(this.minLimitationTextBox, this.minSelectionNames, this.minUseActiveFilteringScheme);
            }

            this.maxValuesControl.ParameterValue = rangeValue.UpperBound;

            expressionValue = rangeValue.UpperBound as DataOnDemandParameterExpressionValue;

            if (expressionValue != null)
            {
                this.maxSelectionNames = expressionValue.SelectionNames;
                this.maxUseActiveFilteringScheme = expressionValue.IncludeActiveFiltering;
                this.UpdateTextBox(this.maxLimitationTextBox, this.maxSelectionNames, this.maxUseActiveFilteringScheme);
            }

            this.includeNullCheckBox.Checked = rangeValue.IncludeNull;
            // The distinct flag is read from the lower bound, or from the upper bound when the
            // lower one is null.
            this.distinctValuesCheckBox.Checked = (rangeValue.LowerBound ?? rangeValue.UpperBound).DistinctValues;

            return true;
        }

        // Validates the input after it has been set using the setter of the
        // ParameterValue property. Returns an empty string if the
        // input is valid, otherwise a descriptive error message is returned.
        public string ValidateInput()
        {
            // Checks run in this order: lower bound errors, upper bound errors, both bounds empty,
            // then min-versus-max ordering. The first failure is returned.
            string error = this.minValuesControl.GetValueError();

            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            error = this.maxValuesControl.GetValueError();

            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            if (this.minValuesControl.ParameterValue == null && this.maxValuesControl.ParameterValue == null)
            {
                return Resources.OnDemandNoRangeError;
            }

            DataType type = this.parameter.DataType;

            // Ordering is compared only for numeric types, and only when both bounds reduce to
            // simple literals. For example, min 10 and max 3 returns the min-larger error, while a
            // bound that is not a plain literal skips the comparison.
            if (type.IsNumeric)
            {
                object minValue = this.GetLiteralValue(this.minValuesControl);
                object maxValue = this.GetLiteralValue(this.maxValuesControl);

                if (minValue != null && maxValue != null && type.DefaultComparer.Compare(minValue, maxValue) > 0)
                {
                    return Resources.OnDemandMinLargerThanMaxError;
                }
            }

            return string.Empty;
        }

        public void Initialize(DataManager dataManager, InputControlSettings settings)
        {
            this.DataManager = dataManager;

            this.parameter = settings.Parameter;

            // Both value controls receive the same parameter, loader and settings. Their
            // InputChanged handlers switch the matching settings button on or off.
            this.minValuesControl.InitControl(dataManager, settings.Parameter, settings.DistinctValuesLoader);
            this.minValuesControl.InputChanged += this.MinValuesControl_InputChanged;
            this.minValuesControl.Settings = settings;

            this.maxValuesControl.InitControl(dataManager, settings.Parameter, settings.DistinctValuesLoader);
            this.maxValuesControl.InputChanged += this.MaxValuesControl_InputChanged;
            this.maxValuesControl.Settings = settings;

            // With no names and no active filtering, both text boxes start out showing the
            // all-values text.
            this.UpdateTextBox(this.minLimitationTextBox, null, false);
            this.UpdateTextBox(this.maxLimitationTextBox, null, false);

            // The distinct-values option is offered only for named parameters.
            this.distinctValuesCheckBox.Visible = settings.Parameter is DataOnDemandNamedParameter;

            // The control starts hidden, and the owner shows it through
            // IOnDemandInputControl.Visible.
            this.Visible = false;
        }

        private static DataOnDemandParameterSimpleValue GetValue(OnDemandValuesControl control, IList<string> selectionNames, bool useActiveFilteringScheme, bool includeNull, bool distinctValues)
        {
            if (control.ParameterValue == null)
            {
                return null;
            }

            // A custom expression is rewrapped with this control's selection names and filtering
            // flag, because the values control does not hold that limitation state.
            if (control.IsCustomExpression)
            {
                return new DataOnDemandParameterExpressionValue(((DataOnDemandParameterExpressionValue)control.ParameterValue).Expression, selectionNames, useActiveFilteringScheme, 0, includeNull, distinctValues);
            }

            return control.GetParameterValue(includeNull, distinctValues);
        }

        private void MinValuesControl_InputChanged(object sender, EventArgs e)
        {
            // The limitation only applies to custom expressions, so the label and settings button
            // are enabled only in that case.
            bool custom = this.minValuesControl.IsCustomExpression;

            this.minBaseOnLabel.Enabled = custom;
            this.minSettingsButton.Enabled = custom;
        }

        private void MaxValuesControl_InputChanged(object sender, EventArgs e)
        {
            bool custom = this.maxValuesControl.IsCustomExpression;

            this.maxBaseOnLabel.Enabled = custom;
            this.maxSettingsButton.Enabled = custom;
        }

        private void MinSettingsButton_Click(object sender, EventArgs e)
        {
            using (OnDemandLimitationDialog dialog = new OnDemandLimitationDialog(this.DataManager, this.minSelectionNames, this.minUseActiveFilteringScheme))
            {
                // Only OK commits the dialog's choices. Cancel keeps the previous names and flag.
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    this.minSelectionNames = dialog.SelectionNames;
                    this.minUseActiveFilteringScheme = dialog.UseActiveFilteringScheme;
                    this.UpdateTextBox(this.minLimitationTextBox, this.minSelectionNames, this.minUseActiveFilteringScheme);
                }
            }
        }

        private void MaxSettingsButton_Click(object sender, EventArgs e)
        {
            using (OnDemandLimitationDialog dialog = new OnDemandLimitationDialog(this.DataManager, this.maxSelectionNames, this.maxUseActiveFilteringScheme))
            {
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    this.maxSelectionNames = dialog.SelectionNames;
                    this.maxUseActiveFilteringScheme = dialog.UseActiveFilteringScheme;
                    this.UpdateTextBox(this.maxLimitationTextBox, this.maxSelectionNames, this.maxUseActiveFilteringScheme);
                }
            }
        }

        private void UpdateTextBox(TextBox textBox, IEnumerable<string> selectionNames, bool useActiveFilteringScheme)
        {
            // Each name found among markings sets marking, and each name found among filterings
            // sets filtering. Names in neither set are ignored, and filtering already starts true
            // when the active filtering scheme is used. For example, one marking name together
            // with active filtering produces the marked-and-filtered text.
            bool marking = false;
            bool filtering = useActiveFilteringScheme;

            if (selectionNames != null)
            {
                foreach (string name in selectionNames)
                {
                    if (this.DataManager.Markings.Contains(name))
                    {
                        marking = true;
                    }
                    else if (this.DataManager.Filterings.Contains(name))
                    {
                        filtering = true;
                    }
                }
            }

            if (marking && filtering)
            {
                textBox.Text = Resources.OnDemandLimitationMarkedAndFilteredValues;
            }
            else if (marking)
            {
                textBox.Text = Resources.OnDemandLimitationMarkedValues;
            }
            else if (filtering)
            {
                textBox.Text = Resources.OnDemandLimitationFilteredValues;
            }
            else
            {
                textBox.Text = Resources.OnDemandLimitationAllValues;
            }
        }

        private object GetLiteralValue(OnDemandValuesControl control)
        {
            object literalValue;
            DataOnDemandParameterExpressionValue value = control.ParameterValue as DataOnDemandParameterExpressionValue;

            // Returns null when the bound is not an expression or its expression is not a simple
            // literal, which makes ValidateInput skip the ordering check.
            if (value == null || !ExpressionUtilities.TryGetSimpleLiteral(value.Expression, this.DataManager, out literalValue))
            {
                return null;
            }

            return literalValue;
        }
    }
}
