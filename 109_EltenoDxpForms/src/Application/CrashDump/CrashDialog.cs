/*
 * A fixed-size prompt with a warning icon and Yes and No buttons. No returns DialogResult.OK and
 * serves as both accept and cancel button, so Enter, Escape and No never produce Yes.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Forms.SharedComponents.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.CrashDump
{
    [DoNotUseOutsideAssembly]
    internal class CrashDialog : Form
    {
        private IContainer components;
        private Button noButton;
        private Button yesButton;
        private PictureBox errorIcon;
        private Label messageLabel;

        public CrashDialog()
        {
            InitializeComponent();
            this.errorIcon.Image = Resources.Warning_32x32;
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CrashDialog));
            this.noButton = new Button();
            this.yesButton = new Button();
            this.errorIcon = new PictureBox();
            this.messageLabel = new Label();
            ((ISupportInitialize)this.errorIcon).BeginInit();
            this.SuspendLayout();
            // 
            // noButton
            // 
            resources.ApplyResources(this.noButton, "noButton");
            this.noButton.DialogResult = DialogResult.OK;
            this.noButton.Name = "noButton";
            this.noButton.UseVisualStyleBackColor = true;
            // 
            // yesButton
            // 
            resources.ApplyResources(this.yesButton, "yesButton");
            this.yesButton.DialogResult = DialogResult.Yes;
            this.yesButton.Name = "yesButton";
            this.yesButton.UseVisualStyleBackColor = true;
            // 
            // errorIcon
            // 
            resources.ApplyResources(this.errorIcon, "errorIcon");
            this.errorIcon.Name = "errorIcon";
            this.errorIcon.TabStop = false;
            // 
            // messageLabel
            // 
            resources.ApplyResources(this.messageLabel, "messageLabel");
            this.messageLabel.Name = "messageLabel";
            // 
            // CrashDialog
            // 
            this.AcceptButton = this.noButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.noButton;
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.errorIcon);
            this.Controls.Add(this.yesButton);
            this.Controls.Add(this.noButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CrashDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((ISupportInitialize)this.errorIcon).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
