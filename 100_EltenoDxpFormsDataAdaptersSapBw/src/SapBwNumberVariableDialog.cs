/*
 * Dialog for typing a numeric variable value. Each text change re-parses the text through
 * SelectedValue and updates the OK button and error label from the result. An empty text is
 * accepted only when the variable is not required. The cancel handler also cancels any task
 * running in the task manager.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.SapBw;
using Elteno.Dxp.Forms.Data.Access;


namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	/// <summary>
	/// Dialog for SAP-BW variables.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Controlled by Designer.")]
	internal class SapBwNumberVariableDialog : VariableDialog
	{
		private readonly SapBwVariableMetadata variable;

		/// <summary>
		/// Initializes a new instance of the <see cref="SapBwNumberVariableDialog"/> class.
		/// </summary>
		/// <param name="variable">The variable.</param>
		/// <param name="initialValue">The initial value.</param>
		public SapBwNumberVariableDialog(
			SapBwVariableMetadata variable,
			VariableValueInput initialValue) : this()
		{
			this.variable = variable;

			captionLabel.Text = string.Format(CultureInfo.InvariantCulture, captionLabel.Text, variable.Caption);
			// With no initial value or caption, the text box starts empty.
			if (initialValue != null && initialValue.Value != null)
			{
				numberTextBox.Text = initialValue.Value.Caption;
			}

			EnableOrDisableControls();
		}

		private SapBwNumberVariableDialog()
		{
			this.InitializeComponent();
		}

		/// <inheritdoc />
		public override VariableValueInput SelectedValue
		{
			// Parses on every read, using the current culture with float syntax and thousands
			// separators. For example, in en-US "1,234.5" gives 1234.5. Empty or unparseable text
			// yields null, and a parsed number is always returned as manual input.
			get
			{
				double value;

				if (!double.TryParse(this.numberTextBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value))
				{
					return null;
				}

				return new VariableValueInput(true, new NumericVariableValue(value));
			}
		}

		/// <summary>
		/// Empty text on an optional variable enables OK while SelectedValue stays null. Text such
		/// as "abc" disables OK and shows the error label, while empty text never shows the error.
		/// </summary>
		private void EnableOrDisableControls()
		{
			bool textIsEmpty = string.IsNullOrWhiteSpace(this.numberTextBox.Text);
			bool valueIsValid = this.SelectedValue != null;

			bool isRequired = this.variable.IsRequired;

			okButton.Enabled = valueIsValid || (textIsEmpty && !isRequired);
			errorLabel.Visible = !valueIsValid && !textIsEmpty;
		}

		/// <summary>
		/// While a task is running, resetting DialogResult to None keeps the dialog open and
		/// cancels the task instead of closing.
		/// </summary>
		private void OnCancel(object sender, EventArgs e)
		{
			if (this.asynchronousTaskManager.IsRunning)
			{
				DialogResult = DialogResult.None;
				this.asynchronousTaskManager.Cancel();
			}
		}

		private void OnHelp(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void OnNumberTextBoxTextChanged(object sender, EventArgs e)
		{
			this.EnableOrDisableControls();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;
		private Button okButton;
		private Button cancelButton;
		private Label captionLabel;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private AsynchronousTaskManager asynchronousTaskManager;
		private TextBox numberTextBox;
		private Label errorLabel;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SapBwNumberVariableDialog));
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.captionLabel = new Label();
			this.helpButton = new Button();
			this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator();
			this.asynchronousTaskManager = new AsynchronousTaskManager(this.components);
			this.helpProvider = new DxpHelpProvider();
			this.numberTextBox = new TextBox();
			this.errorLabel = new Label();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new EventHandler(this.OnCancel);
			// 
			// captionLabel
			// 
			resources.ApplyResources(this.captionLabel, "captionLabel");
			this.captionLabel.Name = "captionLabel";
			this.helpProvider.SetShowHelp(this.captionLabel, ((bool)(resources.GetObject("captionLabel.ShowHelp"))));
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.OnHelp);
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asynchronousTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, ((bool)(resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"))));
			this.asynchronousTaskStatusIndicator.TabStop = false;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// numberTextBox
			// 
			resources.ApplyResources(this.numberTextBox, "numberTextBox");
			this.numberTextBox.Name = "numberTextBox";
			this.numberTextBox.TextChanged += new EventHandler(this.OnNumberTextBoxTextChanged);
			// 
			// errorLabel
			// 
			resources.ApplyResources(this.errorLabel, "errorLabel");
			this.errorLabel.ForeColor = Color.Red;
			this.errorLabel.Name = "errorLabel";
			// 
			// SapBwNumberVariableDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.errorLabel);
			this.Controls.Add(this.numberTextBox);
			this.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.captionLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SapBwNumberVariableDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
