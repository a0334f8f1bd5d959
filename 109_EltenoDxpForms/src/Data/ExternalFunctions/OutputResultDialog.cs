/*
 * Modal form that edits one output result of a function definition. The public constructor fills
 * the name, display name, description and a three-entry type list from an existing
 * OutputParameter, or picks the first type when none is given. The OK handler keeps the dialog
 * open when the trimmed name clashes with another output of the model or when the model's
 * IsValidParameterName refuses it. On acceptance, and again on every read of OutputResult,
 * PopulateOutputResult builds a new OutputParameter from the controls, so callers read the result
 * after the dialog closes.
 */
namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Data;
	using Elteno.Dxp.Data.DataFunctions;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Import;
	using Elteno.Dxp.Forms.Framework.Utilities;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	[EltenoInternal]
	public class OutputResultDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Supplies the existing output parameters and the naming rule the OK handler checks
		/// against; the constructor rejects null.
		/// </summary>
		private readonly FunctionDefinitionModel model;
		/// <summary>
		/// Holds the parameter passed in, possibly null, until PopulateOutputResult replaces it;
		/// the duplicate check compares with its name so that keeping an unchanged name is not
		/// reported as a clash.
		/// </summary>
		private OutputParameter outputResult;

		/// <summary>
		/// Create an OutputResultDialog.
		/// </summary>
		/// <param name="model">Model for which to create the output result.</param>
		/// <param name="argument">Result to edit.</param>
		public OutputResultDialog(FunctionDefinitionModel model, OutputParameter argument) : this()
		{
            Robustness.ValidateArgumentNotNull("model", model);

            this.EltenoTypeComboBox.Items.Add(new ParameterTypeWrapper(ParameterType.Value));
            this.EltenoTypeComboBox.Items.Add(new ParameterTypeWrapper(ParameterType.Column));
            this.EltenoTypeComboBox.Items.Add(new ParameterTypeWrapper(ParameterType.Table));
            this.model = model;
			this.outputResult = argument;
            if (argument != null)
            {
                this.ArgumentNameTextBox.Text = argument.Name;
                this.DisplayNameTextBox.Text = argument.DisplayName;
                this.DescriptionTextBox.Text = argument.Description;
                // A new wrapper can select an existing entry because ParameterTypeWrapper compares
                // only the wrapped ParameterType.
                this.EltenoTypeComboBox.SelectedItem = new ParameterTypeWrapper(argument.ParameterType);
            }
            else
            {
                // A new result defaults to the first entry, Value, so PopulateOutputResult has a
                // selection to cast.
                this.EltenoTypeComboBox.SelectedIndex = 0;
            }

            // Setting the text above already fires TextChanged, but with no argument the name
            // stays empty and no event fires, so this call starts OK disabled.
            this.SetOkButtonEnabledState();
		}

        private OutputResultDialog()
        {
            InitializeComponent();
        }

		internal String ArgumentName
		{
			get { return ArgumentNameTextBox.Text; }
			set { ArgumentNameTextBox.Text = value; }
		}

        /// <summary>
        /// The edited result.
        /// </summary>
        public OutputParameter OutputResult
        {
            get
            {
                // Rebuilds from the current control values on each read, so each read returns a
                // fresh OutputParameter rather than the one passed to the constructor.
                this.PopulateOutputResult();
                return this.outputResult;
            }
        }

        private void PopulateOutputResult()
        {
            string name = string.Empty;
            if (ArgumentNameTextBox != null && ArgumentNameTextBox.Text != null)
            {
                name = ArgumentNameTextBox.Text.Trim();
            }
            OutputParameterBuilder builder = new OutputParameterBuilder(name, ((ParameterTypeWrapper)this.EltenoTypeComboBox.SelectedItem).Type);
            // Description and display name are not trimmed, so whitespace-only text is kept; empty
            // ones are left unset on the builder.
            if (!string.IsNullOrEmpty(this.DescriptionTextBox.Text))
            {
                builder.Description = this.DescriptionTextBox.Text;
            }
            if (!string.IsNullOrEmpty(this.DisplayNameTextBox.Text))
            {
                builder.DisplayName = this.DisplayNameTextBox.Text;
            }
            this.outputResult = builder.Build();
        }

		#region Windows Form Designer generated code

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox EltenoTypeComboBox;
        private System.Windows.Forms.Label EltenoType;
        private System.Windows.Forms.TextBox DisplayNameTextBox;
        private System.Windows.Forms.Button OKbutton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox ArgumentNameTextBox;
        private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button Helpbutton;
		private DxpHelpProvider helpProvider;
        private Elteno.Dxp.Forms.Application.MultilineTextbox DescriptionTextBox;

        #region Component Designer generated code
        private System.ComponentModel.IContainer components = null;
        #endregion

        /// <summary>
        /// The OK button also carries DialogResult.OK, so each rejecting path resets DialogResult
        /// to None to keep the form open.
        /// </summary>
        private void OKbutton_Click(object sender, System.EventArgs e)
        {
            string resultName = string.Empty;
            if (!string.IsNullOrEmpty(this.ArgumentNameTextBox.Text))
            {
                resultName = this.ArgumentNameTextBox.Text.Trim();
            }
            string message;
            // Duplicates are checked when adding or renaming. When editing under the same name, the
            // result's own name would otherwise match itself. Comparison is exact and case-sensitive
            // on the trimmed name.
            if (this.model.OutputParameters != null && (this.outputResult == null || resultName != this.outputResult.Name))
            {
                foreach (OutputParameter item in this.model.OutputParameters)
                {
                    if (item.Name == resultName)
                    {
                        message = Elteno.Dxp.Internal.Utilities.Localization.Format(
                            Elteno.Dxp.Forms.Properties.Resources.FunctionDefinitionOutputParameterAlreadyDefined, resultName);
                        MessageBoxUtilities.ShowLocalizedInformation(this, message);
                        this.DialogResult = DialogResult.None;
                        return;
                    }
                }
            }

            // For example, "  sum  " is checked as "sum"; only when the model accepts it is the
            // result built and the form closed with OK.
            if (this.model.IsValidParameterName(resultName, out message))
            {
                this.PopulateOutputResult();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                MessageBoxUtilities.ShowLocalizedInformation(this, message);
                this.DialogResult = DialogResult.None;
            }
        }

		private void Helpbutton_Click(object sender, System.EventArgs e)
		{
			// Uses the help namespace, navigator and keyword registered for this form in
			// InitializeComponent.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

        private void SetOkButtonEnabledState()
        {
            string name = this.ArgumentNameTextBox.Text;
            // Whitespace-only names count as empty, so "   " disables OK.
            this.OKbutton.Enabled = !string.IsNullOrEmpty(name.Trim());
        }

        private void ArgumentNameTextBox_TextChanged(object sender, EventArgs e)
        {
            this.SetOkButtonEnabledState();
        }

        private void DescriptionTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //Handle select all keyboard shortcut
            if (e.Control && e.KeyCode == Keys.A)
            {
                this.DescriptionTextBox.SelectAll();
            }
        }

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

		/// <summary>
		/// Layout and texts come from the form's resources; OK and Cancel are bound to Enter and
		/// Escape, and the name, OK, help and description handlers are attached here.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutputResultDialog));
            this.DescriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.label3 = new System.Windows.Forms.Label();
            this.EltenoTypeComboBox = new System.Windows.Forms.ComboBox();
            this.EltenoType = new System.Windows.Forms.Label();
            this.DisplayNameTextBox = new System.Windows.Forms.TextBox();
            this.OKbutton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.ArgumentNameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.Helpbutton = new System.Windows.Forms.Button();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.SuspendLayout();
            // 
            // DescriptionTextBox
            // 
            this.DescriptionTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.DescriptionTextBox, "DescriptionTextBox");
            this.DescriptionTextBox.Name = "DescriptionTextBox";
            this.helpProvider.SetShowHelp(this.DescriptionTextBox, ((bool)(resources.GetObject("DescriptionTextBox.ShowHelp"))));
            this.DescriptionTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DescriptionTextBox_KeyDown);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.helpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // EltenoTypeComboBox
            // 
            resources.ApplyResources(this.EltenoTypeComboBox, "EltenoTypeComboBox");
            this.EltenoTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.EltenoTypeComboBox.FormattingEnabled = true;
            this.EltenoTypeComboBox.Name = "EltenoTypeComboBox";
            this.helpProvider.SetShowHelp(this.EltenoTypeComboBox, ((bool)(resources.GetObject("EltenoTypeComboBox.ShowHelp"))));
            // 
            // EltenoType
            // 
            resources.ApplyResources(this.EltenoType, "EltenoType");
            this.EltenoType.Name = "EltenoType";
            this.helpProvider.SetShowHelp(this.EltenoType, ((bool)(resources.GetObject("EltenoType.ShowHelp"))));
            // 
            // DisplayNameTextBox
            // 
            resources.ApplyResources(this.DisplayNameTextBox, "DisplayNameTextBox");
            this.DisplayNameTextBox.Name = "DisplayNameTextBox";
            this.helpProvider.SetShowHelp(this.DisplayNameTextBox, ((bool)(resources.GetObject("DisplayNameTextBox.ShowHelp"))));
            // 
            // OKbutton
            // 
            resources.ApplyResources(this.OKbutton, "OKbutton");
            this.OKbutton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OKbutton.Name = "OKbutton";
            this.helpProvider.SetShowHelp(this.OKbutton, ((bool)(resources.GetObject("OKbutton.ShowHelp"))));
            this.OKbutton.UseVisualStyleBackColor = true;
            this.OKbutton.Click += new System.EventHandler(this.OKbutton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // ArgumentNameTextBox
            // 
            resources.ApplyResources(this.ArgumentNameTextBox, "ArgumentNameTextBox");
            this.ArgumentNameTextBox.Name = "ArgumentNameTextBox";
            this.helpProvider.SetShowHelp(this.ArgumentNameTextBox, ((bool)(resources.GetObject("ArgumentNameTextBox.ShowHelp"))));
            this.ArgumentNameTextBox.TextChanged += new System.EventHandler(this.ArgumentNameTextBox_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // Helpbutton
            // 
            resources.ApplyResources(this.Helpbutton, "Helpbutton");
            this.Helpbutton.Name = "Helpbutton";
            this.helpProvider.SetShowHelp(this.Helpbutton, ((bool)(resources.GetObject("Helpbutton.ShowHelp"))));
            this.Helpbutton.UseVisualStyleBackColor = true;
            this.Helpbutton.Click += new System.EventHandler(this.Helpbutton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // OutputResultDialog
            // 
            this.AcceptButton = this.OKbutton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.Helpbutton);
            this.Controls.Add(this.DescriptionTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.EltenoTypeComboBox);
            this.Controls.Add(this.EltenoType);
            this.Controls.Add(this.DisplayNameTextBox);
            this.Controls.Add(this.OKbutton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ArgumentNameTextBox);
            this.Controls.Add(this.label1);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OutputResultDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion
	}
}
