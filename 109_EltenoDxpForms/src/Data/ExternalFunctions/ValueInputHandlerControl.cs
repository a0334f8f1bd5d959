/*
 * Edits a data function input as one typed literal: the user picks one of the parameter's simple
 * allowed data types and types a value. The constructor loads both from the function's current
 * input while IsUpdating is set. Each change to the text or the type parses the text again into
 * storedExpression and then calls SetInput. SetInputCore then either removes the input, when the
 * stored expression is empty, or sets it as a Value input. A parse failure shows an error icon and
 * stores an empty expression, which removes the input.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    /// <summary>
    /// An input handler to support value input arguments.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ValueInputHandlerControl : BaseInputHandlerControl
    {
        /// <summary>
        /// The literal expression text from the last parse; empty when the box is blank or the
        /// parse failed.
        /// </summary>
        private string storedExpression;
        private System.ComponentModel.IContainer components;
        private TextBox ValueTextBox;
        private Label label16;
        private ErrorProvider ErrorProvider;
        private Label dataTypeLabel;
        private ComboBox dataTypeComboBox;

        internal ValueInputHandlerControl(DataFunction dataFunction, InputParameter inputArgument, DataFunctionActionLogContext logContext)
            : base(dataFunction, inputArgument, logContext)
        {
            InitializeComponent();

            IsUpdating = true;

            //fetch input and find out whats the selection method
            DataValue currentValue = null;
            DataFunctionInput input;
            if (dataFunction.Inputs.TryGetValue(inputArgument, out input))
            {
                input.TryGetValue(out currentValue);
            }

            foreach (var dataTypeObject in InputParameter.AllowedDataTypes)
            {
                if (dataTypeObject.IsSimple)
                {
                    dataTypeComboBox.Items.Add(dataTypeObject);
                }
            }

            // Only simple types are listed, so the current type is selected only when it is
            // simple; otherwise the first item is used.
            if (currentValue != null && currentValue.DataType.IsSimple)
            {
                //set to the current data type if we have one
                dataTypeComboBox.SelectedItem = currentValue.DataType;
            }

            if (dataTypeComboBox.Items.Count > 0 && dataTypeComboBox.SelectedItem == null)
            {
                //select first item if selection is still null - must be an empty selection
                dataTypeComboBox.SelectedIndex = 0;
            }

            // The value is formatted with the type's own formatter, so the same formatter's
            // TryParse can read it back.
            ValueTextBox.Text = currentValue == null ? string.Empty : currentValue.DataType.Formatter.Format(currentValue.ValidValue);

            IsUpdating = false;
        }

        private ValueInputHandlerControl()
        {
            //required by visual designer
            InitializeComponent();
        }

        protected override void SetInputCore()
        {
            if (string.IsNullOrEmpty(this.storedExpression))
            {
                DataFunction.Inputs.Remove(InputParameter);
                return;
            }

            DataFunction.Inputs.SetInput(InputParameter, this.storedExpression, false, DataFunctionInputType.Value, LogContext);
        }

        private void ValueTextBoxTextChanged(object sender, EventArgs e)
        {
            ValidateAndParse();
            SetInput();
        }

        private void ValidateAndParse()
        {
            // Text that is only whitespace counts as empty and removes the input.
            if (string.IsNullOrEmpty(ValueTextBox.Text.Trim()))
            {
                storedExpression = String.Empty;
                return;
            }

            var dataType = (DataType)dataTypeComboBox.SelectedItem;
            object parsed;
            var expressionString = String.Empty;
            if (dataType.Formatter.TryParse(ValueTextBox.Text.Trim(), out parsed))
            {
                var parsedValue = DataValue.Create(dataType, parsed);
                ErrorProvider.Clear();
                // The parsed value is turned into an expression literal, and any earlier error
                // icon is cleared.
                expressionString = ExpressionUtilities.FormatObjectValue(parsedValue.ValidValue);
            }
            else
            {
                var errorText = dataType.GetParseErrorMessage();
                // Negative padding places the error icon over the right edge of the text box.
                ErrorProvider.SetIconPadding(ValueTextBox, -16);
                ErrorProvider.SetError(ValueTextBox, errorText);
            }

            this.storedExpression = expressionString;
        }

        /// <summary>
        /// Changing the type parses the same text again under the new type, so text that was valid
        /// before can now fail.
        /// </summary>
        private void DataTypeComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            ValidateAndParse();
            SetInput();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValueInputHandlerControl));
            this.ValueTextBox = new TextBox();
            this.label16 = new Label();
            this.ErrorProvider = new ErrorProvider(this.components);
            this.dataTypeComboBox = new ComboBox();
            this.dataTypeLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)this.ErrorProvider).BeginInit();
            this.SuspendLayout();
            // 
            // ValueTextBox
            // 
            resources.ApplyResources(this.ValueTextBox, "ValueTextBox");
            this.ValueTextBox.Name = "ValueTextBox";
            this.ValueTextBox.TextChanged += new EventHandler(this.ValueTextBoxTextChanged);
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.Name = "label16";
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.ErrorProvider.ContainerControl = this;
            // 
            // dataTypeComboBox
            // 
            resources.ApplyResources(this.dataTypeComboBox, "dataTypeComboBox");
            this.dataTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.dataTypeComboBox.FormattingEnabled = true;
            this.dataTypeComboBox.Name = "dataTypeComboBox";
            this.dataTypeComboBox.SelectedIndexChanged += new EventHandler(this.DataTypeComboBoxSelectedIndexChanged);
            // 
            // dataTypeLabel
            // 
            resources.ApplyResources(this.dataTypeLabel, "dataTypeLabel");
            this.dataTypeLabel.Name = "dataTypeLabel";
            // 
            // ValueInputHandlerControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dataTypeLabel);
            this.Controls.Add(this.dataTypeComboBox);
            this.Controls.Add(this.ValueTextBox);
            this.Controls.Add(this.label16);
            this.MinimumSize = new System.Drawing.Size(100, 47);
            this.Name = "ValueInputHandlerControl";
            ((System.ComponentModel.ISupportInitialize)this.ErrorProvider).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
