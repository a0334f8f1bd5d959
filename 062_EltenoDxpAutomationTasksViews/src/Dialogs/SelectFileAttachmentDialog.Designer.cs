using System.Windows.Forms;

namespace Elteno.Dxp.Automation.Tasks.Views.Dialogs
{
	partial class SelectFileAttachmentDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectFileAttachmentDialog));
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.browsButton = new System.Windows.Forms.Button();
            this.pathTextBox = new System.Windows.Forms.TextBox();
            this.pathLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.titleTextBox = new System.Windows.Forms.TextBox();
            this.deleteAfterSendCheckBox = new System.Windows.Forms.CheckBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.topMenu = new System.Windows.Forms.MenuStrip();
            this.insertFieldMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.errorProviderWarning = new Elteno.Dxp.Automation.Tasks.Views.SubControls.InformationErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.topMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderWarning)).BeginInit();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // browsButton
            // 
            resources.ApplyResources(this.browsButton, "browsButton");
            this.browsButton.Name = "browsButton";
            this.toolTip.SetToolTip(this.browsButton, resources.GetString("browsButton.ToolTip"));
            this.browsButton.UseVisualStyleBackColor = true;
            this.browsButton.Click += new System.EventHandler(this.BrowsButtonClick);
            // 
            // pathTextBox
            // 
            resources.ApplyResources(this.pathTextBox, "pathTextBox");
            this.pathTextBox.Name = "pathTextBox";
            this.toolTip.SetToolTip(this.pathTextBox, resources.GetString("pathTextBox.ToolTip"));
            this.pathTextBox.TextChanged += new System.EventHandler(this.PathTextBoxTextChanged);
            // 
            // pathLabel
            // 
            resources.ApplyResources(this.pathLabel, "pathLabel");
            this.pathLabel.Name = "pathLabel";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // titleTextBox
            // 
            resources.ApplyResources(this.titleTextBox, "titleTextBox");
            this.titleTextBox.Name = "titleTextBox";
            this.toolTip.SetToolTip(this.titleTextBox, resources.GetString("titleTextBox.ToolTip"));
            // 
            // deleteAfterSendCheckBox
            // 
            resources.ApplyResources(this.deleteAfterSendCheckBox, "deleteAfterSendCheckBox");
            this.deleteAfterSendCheckBox.Name = "deleteAfterSendCheckBox";
            this.deleteAfterSendCheckBox.UseVisualStyleBackColor = true;
            this.deleteAfterSendCheckBox.CheckedChanged += new System.EventHandler(this.DeleteAfterSendCheckBoxCheckedChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 20000;
            this.toolTip.InitialDelay = 300;
            this.toolTip.ReshowDelay = 100;
            // 
            // topMenu
            // 
            this.topMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.insertFieldMenuItem});
            resources.ApplyResources(this.topMenu, "topMenu");
            this.topMenu.Name = "topMenu";
            // 
            // insertFieldMenuItem
            // 
            this.insertFieldMenuItem.Image = global::Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.ArrowDown;
            this.insertFieldMenuItem.Name = "insertFieldMenuItem";
            resources.ApplyResources(this.insertFieldMenuItem, "insertFieldMenuItem");
            // 
            // errorProviderWarning
            // 
            this.errorProviderWarning.ContainerControl = this;
            // 
            // SelectFileAttachmentDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.topMenu);
            this.Controls.Add(this.deleteAfterSendCheckBox);
            this.Controls.Add(this.browsButton);
            this.Controls.Add(this.titleTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pathTextBox);
            this.Controls.Add(this.pathLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.MainMenuStrip = this.topMenu;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectFileAttachmentDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.topMenu.ResumeLayout(false);
            this.topMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderWarning)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion
		private Button cancelButton;
		private Button okButton;
		private Button browsButton;
		private TextBox pathTextBox;
		private Label pathLabel;
		private Label label1;
		private TextBox titleTextBox;
		private CheckBox deleteAfterSendCheckBox;
		private ErrorProvider errorProvider;
		private ToolTip toolTip;
		private MenuStrip topMenu;
		private ToolStripMenuItem insertFieldMenuItem;
		private SubControls.InformationErrorProvider errorProviderWarning;
    }
}
