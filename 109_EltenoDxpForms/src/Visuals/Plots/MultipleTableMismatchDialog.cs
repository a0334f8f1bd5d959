/*
 * Fixed-size modal dialog showing a message and three buttons. Each button closes the dialog with
 * its own result: undo returns Abort, continue returns Ignore, and configure returns OK. Configure
 * is also the accept button, so pressing Enter chooses it.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal sealed class MultipleTableMismatchDialog : Form
	{
		private IContainer components;

		private Label messageLabel;

		private Button undoButton;

		private Button continueButton;

		private Button configureButton;

		public MultipleTableMismatchDialog()
		{
			InitializeComponent();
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(MultipleTableMismatchDialog));
			this.messageLabel = new Label();
			this.undoButton = new Button();
			this.continueButton = new Button();
			this.configureButton = new Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			resources.ApplyResources(this.messageLabel, "messageLabel");
			this.messageLabel.Name = "messageLabel";
			// 
			// undoButton
			// 
			resources.ApplyResources(this.undoButton, "undoButton");
			this.undoButton.DialogResult = DialogResult.Abort;
			this.undoButton.Name = "undoButton";
			this.undoButton.UseVisualStyleBackColor = true;
			// 
			// continueButton
			// 
			resources.ApplyResources(this.continueButton, "continueButton");
			this.continueButton.DialogResult = DialogResult.Ignore;
			this.continueButton.Name = "continueButton";
			this.continueButton.UseVisualStyleBackColor = true;
			// 
			// configureButton
			// 
			resources.ApplyResources(this.configureButton, "configureButton");
			this.configureButton.DialogResult = DialogResult.OK;
			this.configureButton.Name = "configureButton";
			this.configureButton.UseVisualStyleBackColor = true;
			// 
			// MultipleTableMismatchDialog
			// 
			this.AcceptButton = this.configureButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.configureButton);
			this.Controls.Add(this.continueButton);
			this.Controls.Add(this.undoButton);
			this.Controls.Add(this.messageLabel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MultipleTableMismatchDialog";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
