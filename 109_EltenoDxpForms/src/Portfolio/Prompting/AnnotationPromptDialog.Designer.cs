using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Portfolio.Help;

namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
	internal partial class AnnotationPromptDialog
	{
		private IContainer components;
		private Label nameLabel;
		private Label annotationLabel;
		protected TextBox nameTextBox;
		protected TextBox annotationTextBox;
		protected Button okButton;
		protected Button cancelButton;
		protected Button helpButton;
		protected ErrorProvider errorProvider;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AnnotationPromptDialog));
			nameTextBox = new TextBox();
			nameLabel = new Label();
			annotationTextBox = new MultilineTextbox();
			annotationLabel = new Label();
			okButton = new Button();
			cancelButton = new Button();
			helpButton = new Button();
			errorProvider = new ErrorProvider(components);
			helpProvider = new DxpHelpProvider();
			((ISupportInitialize)errorProvider).BeginInit();
			SuspendLayout();
			// 
			// nameTextBox
			// 
			resources.ApplyResources(nameTextBox, "nameTextBox");
			nameTextBox.CausesValidation = false;
			nameTextBox.Name = "nameTextBox";
			// 
			// nameLabel
			// 
			resources.ApplyResources(nameLabel, "nameLabel");
			nameLabel.Name = "nameLabel";
			// 
			// annotationTextBox
			// 
			resources.ApplyResources(annotationTextBox, "annotationTextBox");
			errorProvider.SetError(annotationTextBox, resources.GetString("annotationTextBox.Error"));
			errorProvider.SetIconPadding(annotationTextBox, (int)resources.GetObject("annotationTextBox.IconPadding"));
			annotationTextBox.Name = "annotationTextBox";
			annotationTextBox.Validating += new CancelEventHandler(AnnotationTextBox_Validating);
			// 
			// annotationLabel
			// 
			resources.ApplyResources(annotationLabel, "annotationLabel");
			annotationLabel.Name = "annotationLabel";
			// 
			// okButton
			// 
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += new System.EventHandler(OkButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.CausesValidation = false;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.CausesValidation = false;
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new System.EventHandler(HelpButton_Click);
			// 
			// errorProvider
			// 
			errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// AnnotationPromptDialog
			// 
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(helpButton);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			Controls.Add(annotationLabel);
			Controls.Add(nameLabel);
			Controls.Add(annotationTextBox);
			Controls.Add(nameTextBox);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AnnotationPromptDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			HelpRequested += new HelpEventHandler(AnnotationPromptDialog_HelpRequested);
			((ISupportInitialize)errorProvider).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
