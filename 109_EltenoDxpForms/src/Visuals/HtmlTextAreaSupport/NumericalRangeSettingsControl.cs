/*
 * Edits the minimum, maximum, interval and label visibility of a NumericalRangeValueProvider on a
 * settings page. Assigning the provider copies its values into the min, max and interval fields
 * and formats them into the text boxes. Each edit re-parses all three boxes into those fields and
 * records whether they form a valid range. Save writes the fields back to the provider in one
 * transaction, not the box text. The provider must be assigned before Load, because Load
 * subscribes to changes of the owning PropertyControl's data property reference; those changes
 * reformat the boxes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
    [DoNotUseOutsideAssembly]
    class NumericalRangeSettingsControl : SettingsControl
    {
        /// <summary>
        /// Created on Load and disposed with the control; it holds the data-property trigger
        /// subscription.
        /// </summary>
        ExternalEventManager externalEventManager;
        decimal interval;
        /// <summary>
        /// Set while UpdateControls writes the text boxes, so the TextChanged events this causes
        /// skip validation.
        /// </summary>
        bool isUpdating;
        decimal max;
        decimal min;
        NumericalRangeValueProvider provider;
        private IContainer components;
        private Label minLabel;
        private Label maxLabel;
        private TextBox minTextBox;
        private TextBox maxTextBox;
        private TextBox intervalTextBox;
        private Label intervalLabel;
        private ErrorProvider errorProvider;
        private CheckBox showLabelsCheckBox;
        /// <summary>
        /// Starts true, so an untouched page counts as valid; afterwards it reflects the most
        /// recent edit.
        /// </summary>
        private bool isValid = true;

        public NumericalRangeSettingsControl()
        {
            InitializeComponent();
            this.Load += NumericalRangeSettingsControlLoad;
        }

        public override bool IsValid
        {
            get { return this.isValid; }
        }

        public NumericalRangeValueProvider NumericalRangeValueProvider
        {
            get
            {
                return provider;
            }
            set
            {
                provider = value;
                // Values are read from the model before the boxes are filled, so the boxes show
                // the new provider's numbers.
                UpdateValuesFromModel();
                UpdateControls();
            }
        }

        public override void OnRenderTypeChanged(RenderType renderType)
        {
            base.OnRenderTypeChanged(renderType);
            // The labels option only applies to the slider rendering, so it is disabled for any
            // other render type.
            this.showLabelsCheckBox.Enabled = renderType == RenderType.Slider;
        }

        public override void Save()
        {
            base.Save();

            // Uses the values from the last parse or from the model; the text boxes are not
            // re-read here.
            this.provider.Transactions.ExecuteTransaction(() =>
            {
                provider.Min = min;
                provider.Max = max;
                provider.Interval = interval;
                provider.ShowLabels = this.showLabelsCheckBox.Checked;
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.externalEventManager != null)
            {
                this.externalEventManager.Dispose();
                this.externalEventManager = null;
            }

            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void DataPropertyChanged()
        {
            // Only the formatting changes; the stored min, max and interval are re-displayed with
            // the new data type's formatter.
            UpdateControls();
        }

        private IDataFormatter GetFormatter()
        {
            // The default is a currency formatter, in order to show the correct settings before a data property is selected (the empty case)
            IDataFormatter formatter = DataType.Currency.Formatter;
            // A null or non-numeric data property keeps the currency formatter.
            if (provider.DataProperty != null && provider.DataProperty.DataType.IsNumeric)
            {
                formatter = PropertiesFormatterFactory.CreateFormatter(provider.DataProperty.DataType);
            }

            return formatter;
        }

        private void NumericalRangeSettingsControlLoad(object sender, EventArgs e)
        {
            externalEventManager = new ExternalEventManager();
            Trigger trigger = Trigger.CreatePropertyTrigger(provider.Context.GetAncestor<PropertyControl>(), PropertyControl.PropertyNames.DataPropertyReference);
            externalEventManager.AddEventHandler(DataPropertyChanged, trigger);
        }

        private void TextBoxTextChanged(object sender, EventArgs e)
        {
            // While isUpdating is set, this records valid and still raises OnSettingsChanged.
            isValid = this.ValidateInput((TextBox)sender);
            OnSettingsChanged();
        }

        private bool TryParse(string str, out decimal result)
        {
            object parsedValue;
            // Parsing uses the same formatter as display, so formatted text parses back; the
            // parsed object is then converted to decimal using the current culture.
            if (GetFormatter().TryParse(str, out parsedValue))
            {
                result = (decimal)Convert.ChangeType(parsedValue, typeof(decimal), Elteno.Dxp.Internal.Utilities.Localization.CurrentCulture);
                return true;
            }

            result = 0;
            return false;
        }

        private void UpdateControls()
        {
            isUpdating = true;
            IDataFormatter formatter = GetFormatter();
            minTextBox.Text = formatter.Format(min);
            maxTextBox.Text = formatter.Format(max);
            intervalTextBox.Text = formatter.Format(interval);
            this.showLabelsCheckBox.Checked = provider.ShowLabels;
            isUpdating = false;
        }

        private void UpdateValuesFromModel()
        {
            min = provider.Min;
            max = provider.Max;
            interval = provider.Interval;
        }

        private bool ValidateInput(TextBox focusedTextBox)
        {
            // Text written by UpdateControls comes from already-stored values, so it is not
            // re-parsed.
            if (isUpdating)
            {
                return true;
            }

            // Clears the previous error first, so at most one error is shown at a time.
            errorProvider.Clear();

            // Checks the boxes in the order min, max, interval and stops at the first one that
            // does not parse. That field is set to 0, and later fields keep their values.
            if (!TryParse(minTextBox.Text, out min))
            {
                errorProvider.SetError(minTextBox, Resources.NumericalRangeSettingsControlParseError);
                return false;
            }
            if (!TryParse(maxTextBox.Text, out max))
            {
                errorProvider.SetError(maxTextBox, Resources.NumericalRangeSettingsControlParseError);
                return false;
            }
            if (!TryParse(intervalTextBox.Text, out interval))
            {
                errorProvider.SetError(intervalTextBox, Resources.NumericalRangeSettingsControlParseError);
                return false;
            }

            // Now we know that the input values are numbers. Check that the values are consistent.
            if (!NumericalRangeValueProvider.IsValidRange(min, max, interval))
            {
                string errorMessage;
                // For example, min 0, max 10, interval 20 gives the interval message, and min 10,
                // max 0 gives the negative-range message. Any other rejection by IsValidRange gets
                // the many-values message.
                if (min > max)
                {
                    errorMessage = Resources.NumericalRangeSettingsControlRangeNegative;
                }
                else if (interval > (max - min))
                {
                    errorMessage = Resources.NumericalRangeSettingsControlIntervalError;
                }
                else
                {
                    errorMessage = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(Resources.NumericalRangeSettingsControlManyValuesError, 1000);
                }

                // Range errors are attached to the box whose edit triggered validation, which need
                // not be the box holding the offending value.
                errorProvider.SetError(focusedTextBox, errorMessage);
                return false;
            }

            return true;
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NumericalRangeSettingsControl));
            this.minLabel = new Label();
            this.maxLabel = new Label();
            this.minTextBox = new TextBox();
            this.maxTextBox = new TextBox();
            this.intervalTextBox = new TextBox();
            this.intervalLabel = new Label();
            this.errorProvider = new ErrorProvider(this.components);
            this.showLabelsCheckBox = new CheckBox();
            ((ISupportInitialize)this.errorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // minLabel
            // 
            resources.ApplyResources(this.minLabel, "minLabel");
            this.minLabel.Name = "minLabel";
            // 
            // maxLabel
            // 
            resources.ApplyResources(this.maxLabel, "maxLabel");
            this.maxLabel.Name = "maxLabel";
            // 
            // minTextBox
            // 
            resources.ApplyResources(this.minTextBox, "minTextBox");
            this.minTextBox.Name = "minTextBox";
            this.minTextBox.TextChanged += new EventHandler(this.TextBoxTextChanged);
            // 
            // maxTextBox
            // 
            resources.ApplyResources(this.maxTextBox, "maxTextBox");
            this.maxTextBox.Name = "maxTextBox";
            this.maxTextBox.TextChanged += new EventHandler(this.TextBoxTextChanged);
            // 
            // intervalTextBox
            // 
            resources.ApplyResources(this.intervalTextBox, "intervalTextBox");
            this.intervalTextBox.Name = "intervalTextBox";
            this.intervalTextBox.TextChanged += new EventHandler(this.TextBoxTextChanged);
            // 
            // intervalLabel
            // 
            resources.ApplyResources(this.intervalLabel, "intervalLabel");
            this.intervalLabel.Name = "intervalLabel";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // showLabelsCheckBox
            // 
            resources.ApplyResources(this.showLabelsCheckBox, "showLabelsCheckBox");
            this.showLabelsCheckBox.Name = "showLabelsCheckBox";
            this.showLabelsCheckBox.UseVisualStyleBackColor = true;
            // 
            // NumericalRangeSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.showLabelsCheckBox);
            this.Controls.Add(this.intervalTextBox);
            this.Controls.Add(this.intervalLabel);
            this.Controls.Add(this.maxTextBox);
            this.Controls.Add(this.minTextBox);
            this.Controls.Add(this.maxLabel);
            this.Controls.Add(this.minLabel);
            this.Name = "NumericalRangeSettingsControl";
            ((ISupportInitialize)this.errorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
