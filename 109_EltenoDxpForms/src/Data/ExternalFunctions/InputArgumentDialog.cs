/*
 * Lets the user create or edit one input argument of a function definition, returning it as a
 * newly built InputParameter. The public constructor fills the type combo and the data-type
 * checklist, either from an existing argument or with defaults. Every edit to the name or the
 * checklist re-runs the OK-enabling rules. Pressing OK rejects duplicate or invalid names by
 * keeping the dialog open, and otherwise builds InputArgument from the controls before closing.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Dialog to enter information about a new or existing input argument.
	/// </summary>
	[EltenoInternal]
    public class InputArgumentDialog : Form
    {
        /// <summary>
        /// Supplies the existing input parameters for the duplicate-name check and validates the
        /// entered name.
        /// </summary>
        private readonly FunctionDefinitionModel model;

        private IContainer components;
        private Label label1;
        private TextBox ArgumentNameTextBox;
        private Label label2;
        private Button cancelButton;
        private Button oKButton;
        private TextBox DisplayNameTextBox;
        private Label EltenoType;
        private ComboBox EltenoTypeComboBox;
        private Label label3;
        private CheckBox RequiredArgumentCheckBox;
        private Label label4;
        private CheckedListBox AvailableDataTypesCheckedListBox;
        private Button SelectAllDataTypesButton;
        private Button SelectNoneDataTypesButton;
        private Button Helpbutton;
        private DxpHelpProvider helpProvider;
        private Button SelectNumericTypesButton;
        private Elteno.Dxp.Forms.Application.MultilineTextbox DescriptionTextBox;

        /// <summary>
        /// Create the dialog.
        /// </summary>
        /// <param name="model">The model for the function.</param>
        /// <param name="argument">The argument being changed, or null to create a new argument.</param>
        public InputArgumentDialog(FunctionDefinitionModel model, InputParameter argument)
            : this()
        {
            // Only the model must be non-null; a null argument means a new argument is being
            // created.
            Robustness.ValidateArgumentNotNull("model", model);
            // The order matters: for a new argument, index 0 is selected, so the type defaults to
            // Value.
            this.EltenoTypeComboBox.Items.Add(new ParameterTypeWrapper(ParameterType.Value));
            this.EltenoTypeComboBox.Items.Add(new ParameterTypeWrapper(ParameterType.Column));
            this.EltenoTypeComboBox.Items.Add(new ParameterTypeWrapper(ParameterType.Table));

            this.model = model;
            // A non-null InputArgument marks edit mode, and OKButton_Click skips the
            // duplicate-name check in that mode unless the name changed. On OK this is replaced by a newly built
            // parameter, not changed in place.
            this.InputArgument = argument;
            // Every available data type is listed in both modes; the two modes differ only in
            // which items start checked.
            this.AvailableDataTypesCheckedListBox.BeginUpdate();
            if (argument != null)
            {
                foreach (var availableDataType in FunctionDefinitionModel.AvailableDataTypes)
                {
                    if (argument.AllowedDataTypes.Contains(availableDataType))
                    {
                        this.AvailableDataTypesCheckedListBox.Items.Add(availableDataType, true);
                    }
                    else
                    {
                        this.AvailableDataTypesCheckedListBox.Items.Add(availableDataType, false);
                    }
                }
                this.ArgumentNameTextBox.Text = argument.Name;
                this.DisplayNameTextBox.Text = argument.DisplayName;
                this.DescriptionTextBox.Text = argument.Description;
                // The checkbox shows the inverse of IsOptional, so a required argument appears
                // checked.
                this.RequiredArgumentCheckBox.Checked = !argument.IsOptional;
                // A new wrapper is assigned rather than the instance added above, so the selection
                // depends on the wrapper comparing equal to that earlier item.
                this.EltenoTypeComboBox.SelectedItem = new ParameterTypeWrapper(argument.ParameterType);
            }
            else
            {
                this.EltenoTypeComboBox.SelectedIndex = 0;
                foreach (var availableDataType in FunctionDefinitionModel.AvailableDataTypes)
                {
                    this.AvailableDataTypesCheckedListBox.Items.Add(availableDataType, false);
                }
            }
            this.AvailableDataTypesCheckedListBox.EndUpdate(); 
            // For a new argument, the name is empty and nothing is checked, so OK starts disabled.
            this.SetOkButtonEnabledState();
        }

        /// <summary>
        /// Builds the controls; the public constructor chains here so the controls exist before it
        /// populates them.
        /// </summary>
        private InputArgumentDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Reads and writes the raw text box content, without the trimming applied on OK.
        /// </summary>
        internal string ArgumentName
        {
            get
            {
                return this.ArgumentNameTextBox.Text;
            }

            set
            {
                this.ArgumentNameTextBox.Text = value;
            }
        }

        /// <summary>
        /// Gets the built input argument, or null if the dialog was canceled.
        /// </summary>
        public InputParameter InputArgument { get; private set; }

        /// <summary>
        /// Builds a fresh parameter from the controls, with the name trimmed, and replaces
        /// InputArgument. It is called only after OKButton_Click has accepted the name.
        /// </summary>
        private void PopulateInputArgument()
        {
            string argumentName = string.Empty;
            if (this.ArgumentNameTextBox != null && this.ArgumentNameTextBox.Text != null)
            {
                argumentName = this.ArgumentNameTextBox.Text.Trim();
            }

            // The cast relies on the combo always having a selection, which the constructor sets
            // and the DropDownList style keeps.
            var argBuilder = new InputParameterBuilder(argumentName, ((ParameterTypeWrapper)this.EltenoTypeComboBox.SelectedItem).Type);

            if (this.DescriptionTextBox.Text != null && !string.IsNullOrEmpty(this.DescriptionTextBox.Text))
            {
                argBuilder.Description = this.DescriptionTextBox.Text;
            }

            if (this.DisplayNameTextBox.Text != null && !string.IsNullOrEmpty(this.DisplayNameTextBox.Text))
            {
                argBuilder.DisplayName = this.DisplayNameTextBox.Text;
            }

            // When the box is checked, IsOptional is left at the builder's own value.
            if (this.RequiredArgumentCheckBox.Checked == false)
            {
                argBuilder.IsOptional = true;
            }

            // The order of AllowedDataTypes follows the checklist order, not the order in which
            // items were checked.
            foreach (DataType dataType in this.AvailableDataTypesCheckedListBox.CheckedItems)
            {
                argBuilder.AllowedDataTypes.Add(dataType);
            }

            this.InputArgument = argBuilder.Build();
        }

        /// <summary>
        /// The designer gives oKButton DialogResult.OK, so a click would close the dialog by
        /// default. Each rejection path resets DialogResult to None to keep it open.
        /// </summary>
        private void OKButton_Click(object sender, EventArgs e)
        {
            string argumentName = string.Empty;
            if (!string.IsNullOrEmpty(this.ArgumentNameTextBox.Text))
            {
                argumentName = this.ArgumentNameTextBox.Text.Trim();
            }
            
            if (model.InputParameters != null)
            {
                // In edit mode, an unchanged name skips the loop, so the argument does not collide
                // with its own entry. For example, renaming "x" to " y " compares "y" against
                // every existing name.
                if (this.InputArgument == null || argumentName != this.InputArgument.Name)
                {
                    // ok is being pressed to add a new argument or rename an existing one.
                    foreach (var io in model.InputParameters)
                    {
                        if (io.Name == argumentName)
                        {
                            string message = Localization.Format(Properties.Resources.FunctionDefinitionInputParameterAlreadyDefined, argumentName);
                            Framework.Utilities.MessageBoxUtilities.ShowLocalizedInformation(this, message);
                            this.DialogResult = DialogResult.None;
                            return; // argument already defined, don't close the window.
                        }
                    }
                }
            }

            // This runs for new and edited arguments alike, after the duplicate check has passed.
            if (model.IsValidParameterName(argumentName, out string errorMessage))
            {
                this.PopulateInputArgument();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                Framework.Utilities.MessageBoxUtilities.ShowLocalizedInformation(this, errorMessage);
                this.DialogResult = DialogResult.None;
                return; // invalid argument name, don't close the window.
            }
        }

        private void Helpbutton_Click(object sender, EventArgs e)
        {
           // Opens help using the namespace, navigator and keyword that InitializeComponent
           // registers for this form.
           Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }
        private void SelectAllDataTypesButton_Click(object sender, EventArgs e)
        {
            SetAvailableDataTypesCheckedListBoxState(true);
        }

        /// <summary>
        /// Toggling every item raises ItemCheck once per item. The final SetOkButtonEnabledState
        /// call overrides the interim states those calls leave. For example, "none" with three
        /// items ends with zero checked and OK disabled.
        /// </summary>
        private void SetAvailableDataTypesCheckedListBoxState(bool state)
        {
            this.AvailableDataTypesCheckedListBox.BeginUpdate();
            for (int i = 0; i < AvailableDataTypesCheckedListBox.Items.Count; i++)
            {
                AvailableDataTypesCheckedListBox.SetItemChecked(i, state);
            }
            this.AvailableDataTypesCheckedListBox.EndUpdate();
            SetOkButtonEnabledState();
        }

        /// <summary>
        /// Checks exactly the numeric types and unchecks the rest; null entries are left unchanged.
        /// </summary>
        private void SetAvailableDataTypesCheckedListBoxStateForNumeric()
        {
            this.AvailableDataTypesCheckedListBox.BeginUpdate();
            for (int i = 0; i < AvailableDataTypesCheckedListBox.Items.Count; i++)
            {
                var dataType = (DataType)AvailableDataTypesCheckedListBox.Items[i];
                if (dataType != null)
                {
                    if (dataType.IsNumeric)
                    {
                        AvailableDataTypesCheckedListBox.SetItemChecked(i, true);
                    }
                    else
                    {
                        AvailableDataTypesCheckedListBox.SetItemChecked(i, false);
                    }
                }
            }
            this.AvailableDataTypesCheckedListBox.EndUpdate();
            SetOkButtonEnabledState();
        }

        private void SelectNoneDataTypesButton_Click(object sender, EventArgs e)
        {
            SetAvailableDataTypesCheckedListBoxState(false);
        }

        private void ArgumentNameTextBox_TextChanged(object sender, EventArgs e)
        {
            this.SetOkButtonEnabledState();
        }

        private void AvailableDataTypesCheckedListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
           this.SetOkButtonEnabledState();
        }

		/// <summary>
		/// ItemCheck fires before the check state changes, so CheckedItems still counts the item
		/// being unchecked. A count of 1 or less with NewValue Unchecked means this click would
		/// leave no type allowed. For example, with one item checked, unchecking it disables OK,
		/// while with two checked, OK stays enabled if a name is present.
		/// </summary>
		private void AvailableDataTypesCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {            
            string argumentName = string.Empty;
            if (!string.IsNullOrEmpty(this.ArgumentNameTextBox.Text))
            {
                argumentName = this.ArgumentNameTextBox.Text.Trim();
            }
    
            bool allowedUserCheckUncheck = true;
            if (e.NewValue == CheckState.Unchecked && (this.AvailableDataTypesCheckedListBox.CheckedItems.Count <= 1))
            {
                allowedUserCheckUncheck = false;
            }

            //Sets the OK button enalbed if required arguments are OK.
            this.oKButton.Enabled = (!string.IsNullOrEmpty(argumentName)) & allowedUserCheckUncheck;
        }

        /// <summary>
        /// OK is enabled only when the trimmed name is non-empty and at least one data type is
        /// checked. A name of only spaces counts as empty.
        /// </summary>
        private void SetOkButtonEnabledState()
        {       
            string argumentName = string.Empty;
            if (!string.IsNullOrEmpty(this.ArgumentNameTextBox.Text))
            {
                argumentName = this.ArgumentNameTextBox.Text.Trim();
            }

            if (!string.IsNullOrEmpty(argumentName) &&
                (this.AvailableDataTypesCheckedListBox.CheckedItems.Count > 0))
            {
                this.oKButton.Enabled = true;
            }
            else
            {
                this.oKButton.Enabled = false;
            }
         }

        /// <summary>
        /// Ctrl+A selects the whole multi-line description.
        /// </summary>
        private void DescriptionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && (e.KeyCode == Keys.A))
            {
                this.DescriptionTextBox.SelectAll();
            }
        }

        private void SelectNumericTypesButton_Click(object sender, EventArgs e)
        {
            SetAvailableDataTypesCheckedListBoxStateForNumeric();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Text, positions and help flags come from the form's resources, and
        /// event handlers are wired here. AcceptButton and CancelButton map Enter to OK and Escape
        /// to Cancel. The required checkbox starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InputArgumentDialog));
            this.label1 = new Label();
            this.ArgumentNameTextBox = new TextBox();
            this.label2 = new Label();
            this.cancelButton = new Button();
            this.oKButton = new Button();
            this.DisplayNameTextBox = new TextBox();
            this.EltenoType = new Label();
            this.EltenoTypeComboBox = new ComboBox();
            this.label3 = new Label();
            this.RequiredArgumentCheckBox = new CheckBox();
            this.label4 = new Label();
            this.AvailableDataTypesCheckedListBox = new CheckedListBox();
            this.SelectAllDataTypesButton = new Button();
            this.SelectNoneDataTypesButton = new Button();
            this.Helpbutton = new Button();
            this.SelectNumericTypesButton = new Button();
            this.DescriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, (bool)resources.GetObject("label1.ShowHelp"));
            // 
            // ArgumentNameTextBox
            // 
            resources.ApplyResources(this.ArgumentNameTextBox, "ArgumentNameTextBox");
            this.ArgumentNameTextBox.Name = "ArgumentNameTextBox";
            this.helpProvider.SetShowHelp(this.ArgumentNameTextBox, (bool)resources.GetObject("ArgumentNameTextBox.ShowHelp"));
            this.ArgumentNameTextBox.TextChanged += new EventHandler(this.ArgumentNameTextBox_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, (bool)resources.GetObject("label2.ShowHelp"));
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, (bool)resources.GetObject("cancelButton.ShowHelp"));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // oKButton
            // 
            resources.ApplyResources(this.oKButton, "oKButton");
            this.oKButton.DialogResult = DialogResult.OK;
            this.oKButton.Name = "oKButton";
            this.helpProvider.SetShowHelp(this.oKButton, (bool)resources.GetObject("oKButton.ShowHelp"));
            this.oKButton.UseVisualStyleBackColor = true;
            this.oKButton.Click += new EventHandler(this.OKButton_Click);
            // 
            // DisplayNameTextBox
            // 
            resources.ApplyResources(this.DisplayNameTextBox, "DisplayNameTextBox");
            this.DisplayNameTextBox.Name = "DisplayNameTextBox";
            this.helpProvider.SetShowHelp(this.DisplayNameTextBox, (bool)resources.GetObject("DisplayNameTextBox.ShowHelp"));
            // 
            // EltenoType
            // 
            resources.ApplyResources(this.EltenoType, "EltenoType");
            this.EltenoType.Name = "EltenoType";
            this.helpProvider.SetShowHelp(this.EltenoType, (bool)resources.GetObject("EltenoType.ShowHelp"));
            // 
            // EltenoTypeComboBox
            // 
            resources.ApplyResources(this.EltenoTypeComboBox, "EltenoTypeComboBox");
            this.EltenoTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.EltenoTypeComboBox.FormattingEnabled = true;
            this.EltenoTypeComboBox.Name = "EltenoTypeComboBox";
            this.helpProvider.SetShowHelp(this.EltenoTypeComboBox, (bool)resources.GetObject("EltenoTypeComboBox.ShowHelp"));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.helpProvider.SetShowHelp(this.label3, (bool)resources.GetObject("label3.ShowHelp"));
            // 
            // RequiredArgumentCheckBox
            // 
            resources.ApplyResources(this.RequiredArgumentCheckBox, "RequiredArgumentCheckBox");
            this.RequiredArgumentCheckBox.Checked = true;
            this.RequiredArgumentCheckBox.CheckState = CheckState.Checked;
            this.RequiredArgumentCheckBox.Name = "RequiredArgumentCheckBox";
            this.helpProvider.SetShowHelp(this.RequiredArgumentCheckBox, (bool)resources.GetObject("RequiredArgumentCheckBox.ShowHelp"));
            this.RequiredArgumentCheckBox.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.helpProvider.SetShowHelp(this.label4, (bool)resources.GetObject("label4.ShowHelp"));
            // 
            // AvailableDataTypesCheckedListBox
            // 
            resources.ApplyResources(this.AvailableDataTypesCheckedListBox, "AvailableDataTypesCheckedListBox");
            this.AvailableDataTypesCheckedListBox.CheckOnClick = true;
            this.AvailableDataTypesCheckedListBox.FormattingEnabled = true;
            this.AvailableDataTypesCheckedListBox.Name = "AvailableDataTypesCheckedListBox";
            this.helpProvider.SetShowHelp(this.AvailableDataTypesCheckedListBox, (bool)resources.GetObject("AvailableDataTypesCheckedListBox.ShowHelp"));
            this.AvailableDataTypesCheckedListBox.ItemCheck += new ItemCheckEventHandler(this.AvailableDataTypesCheckedListBox_ItemCheck);
            this.AvailableDataTypesCheckedListBox.SelectedIndexChanged += new EventHandler(this.AvailableDataTypesCheckedListBox_SelectedIndexChanged);
            // 
            // SelectAllDataTypesButton
            // 
            resources.ApplyResources(this.SelectAllDataTypesButton, "SelectAllDataTypesButton");
            this.SelectAllDataTypesButton.Name = "SelectAllDataTypesButton";
            this.helpProvider.SetShowHelp(this.SelectAllDataTypesButton, (bool)resources.GetObject("SelectAllDataTypesButton.ShowHelp"));
            this.SelectAllDataTypesButton.UseVisualStyleBackColor = true;
            this.SelectAllDataTypesButton.Click += new EventHandler(this.SelectAllDataTypesButton_Click);
            // 
            // SelectNoneDataTypesButton
            // 
            resources.ApplyResources(this.SelectNoneDataTypesButton, "SelectNoneDataTypesButton");
            this.SelectNoneDataTypesButton.Name = "SelectNoneDataTypesButton";
            this.helpProvider.SetShowHelp(this.SelectNoneDataTypesButton, (bool)resources.GetObject("SelectNoneDataTypesButton.ShowHelp"));
            this.SelectNoneDataTypesButton.UseVisualStyleBackColor = true;
            this.SelectNoneDataTypesButton.Click += new EventHandler(this.SelectNoneDataTypesButton_Click);
            // 
            // Helpbutton
            // 
            resources.ApplyResources(this.Helpbutton, "Helpbutton");
            this.Helpbutton.Name = "Helpbutton";
            this.helpProvider.SetShowHelp(this.Helpbutton, (bool)resources.GetObject("Helpbutton.ShowHelp"));
            this.Helpbutton.UseVisualStyleBackColor = true;
            this.Helpbutton.Click += new EventHandler(this.Helpbutton_Click);
            // 
            // SelectNumericTypesButton
            // 
            resources.ApplyResources(this.SelectNumericTypesButton, "SelectNumericTypesButton");
            this.SelectNumericTypesButton.Name = "SelectNumericTypesButton";
            this.helpProvider.SetShowHelp(this.SelectNumericTypesButton, (bool)resources.GetObject("SelectNumericTypesButton.ShowHelp"));
            this.SelectNumericTypesButton.UseVisualStyleBackColor = true;
            this.SelectNumericTypesButton.Click += new EventHandler(this.SelectNumericTypesButton_Click);
            // 
            // DescriptionTextBox
            // 
            this.DescriptionTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.DescriptionTextBox, "DescriptionTextBox");
            this.DescriptionTextBox.Name = "DescriptionTextBox";
            this.helpProvider.SetShowHelp(this.DescriptionTextBox, (bool)resources.GetObject("DescriptionTextBox.ShowHelp"));
            this.DescriptionTextBox.KeyDown += new KeyEventHandler(this.DescriptionTextBox_KeyDown);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // InputArgumentDialog
            // 
            this.AcceptButton = this.oKButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.SelectNumericTypesButton);
            this.Controls.Add(this.Helpbutton);
            this.Controls.Add(this.SelectNoneDataTypesButton);
            this.Controls.Add(this.SelectAllDataTypesButton);
            this.Controls.Add(this.AvailableDataTypesCheckedListBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.RequiredArgumentCheckBox);
            this.Controls.Add(this.DescriptionTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.EltenoTypeComboBox);
            this.Controls.Add(this.EltenoType);
            this.Controls.Add(this.DisplayNameTextBox);
            this.Controls.Add(this.oKButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ArgumentNameTextBox);
            this.Controls.Add(this.label1);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputArgumentDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
