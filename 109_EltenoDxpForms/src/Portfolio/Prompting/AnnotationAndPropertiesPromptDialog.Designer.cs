using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Portfolio.Help;

namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
	internal partial class AnnotationAndPropertiesPromptDialog
	{
		private IContainer components;
		private Button helpButton;
		protected Button cancelButton;
		protected Button okButton;
		private Label titleLabel;
		protected TextBox titleTextBox;
		protected Button newAnnotationButton;
		protected Button editAnnotationButton;
		protected Button deleteAnnotationButton;
		protected ToolTipListBox annotationsListBox;
		private Label label1;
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(AnnotationAndPropertiesPromptDialog));
			helpButton = new Button();
			cancelButton = new Button();
			okButton = new Button();
			titleLabel = new Label();
			titleTextBox = new TextBox();
			newAnnotationButton = new Button();
			editAnnotationButton = new Button();
			deleteAnnotationButton = new Button();
			annotationsListBox = new ToolTipListBox();
			label1 = new Label();
			errorProvider = new ErrorProvider(components);
			helpProvider = new DxpHelpProvider();
			((ISupportInitialize)errorProvider).BeginInit();
			SuspendLayout();
			// 
			// helpButton
			// 
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.CausesValidation = false;
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += new System.EventHandler(HelpButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.CausesValidation = false;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += new System.EventHandler(OkButton_Click);
			// 
			// titleLabel
			// 
			resources.ApplyResources(titleLabel, "titleLabel");
			titleLabel.Name = "titleLabel";
			// 
			// titleTextBox
			// 
			resources.ApplyResources(titleTextBox, "titleTextBox");
			errorProvider.SetError(titleTextBox, resources.GetString("titleTextBox.Error"));
			errorProvider.SetIconPadding(titleTextBox, (int)resources.GetObject("titleTextBox.IconPadding"));
			titleTextBox.Name = "titleTextBox";
			titleTextBox.Enter += new System.EventHandler(TitleTextBox_Enter);
			titleTextBox.Validating += new CancelEventHandler(TitleTextBox_Validating);
			// 
			// newAnnotationButton
			// 
			resources.ApplyResources(newAnnotationButton, "newAnnotationButton");
			newAnnotationButton.Name = "newAnnotationButton";
			newAnnotationButton.UseVisualStyleBackColor = true;
			newAnnotationButton.Click += new System.EventHandler(NewAnnotationButton_Click);
			// 
			// editAnnotationButton
			// 
			resources.ApplyResources(editAnnotationButton, "editAnnotationButton");
			editAnnotationButton.Name = "editAnnotationButton";
			editAnnotationButton.UseVisualStyleBackColor = true;
			editAnnotationButton.Click += new System.EventHandler(EditAnnotationButton_Click);
			// 
			// deleteAnnotationButton
			// 
			resources.ApplyResources(deleteAnnotationButton, "deleteAnnotationButton");
			deleteAnnotationButton.Name = "deleteAnnotationButton";
			deleteAnnotationButton.UseVisualStyleBackColor = true;
			deleteAnnotationButton.Click += new System.EventHandler(DeleteAnnotationButton_Click);
			// 
			// annotationsListBox
			// 
			resources.ApplyResources(annotationsListBox, "annotationsListBox");
			annotationsListBox.DisplayMember = "DisplayName";
			annotationsListBox.Name = "annotationsListBox";
			annotationsListBox.SelectionMode = SelectionMode.MultiExtended;
			annotationsListBox.MouseDoubleClick += new MouseEventHandler(AnnotationsListBox_MouseDoubleClick);
			annotationsListBox.SelectedIndexChanged += new System.EventHandler(AnnotationsListBox_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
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
			// AnnotationAndPropertiesPromptDialog
			// 
			AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = cancelButton;
			Controls.Add(annotationsListBox);
			Controls.Add(deleteAnnotationButton);
			Controls.Add(editAnnotationButton);
			Controls.Add(newAnnotationButton);
			Controls.Add(titleTextBox);
			Controls.Add(label1);
			Controls.Add(titleLabel);
			Controls.Add(helpButton);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "AnnotationAndPropertiesPromptDialog";
			helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = SizeGripStyle.Hide;
			HelpRequested += new HelpEventHandler(AnnotationAndPropertiesPromptDialog_HelpRequested);
			((ISupportInitialize)errorProvider).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion
	}
}
