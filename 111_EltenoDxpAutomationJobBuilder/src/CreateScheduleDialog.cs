/*
 * Displays a URI as a clickable link, with a button that copies it to the clipboard and shows an
 * error dialog if copying fails. Clicking the link does not open the URI here; it runs the action
 * the caller supplied. The public constructor chains to the private one so the controls exist
 * before the link text is filled in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Automation.JobBuilder.Properties;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;


namespace Elteno.Dxp.Automation.JobBuilder
{
    internal class CreateScheduleDialog : Form
    {
        private readonly Uri linkUri;
        private readonly Action executeUrlAction;

        /// <summary>
        /// Reached only through the public constructor's this() call, which needs linkLabel created
        /// before it assigns linkLabel.Text.
        /// </summary>
        private CreateScheduleDialog()
        {
            InitializeComponent();
        }


        public CreateScheduleDialog(Uri linkUri, Action executeUrlAction)
            : this()
        {
            this.linkUri = linkUri;
            this.executeUrlAction = executeUrlAction;
            linkLabel.Text = linkUri.AbsoluteUri;
        }


        private void CopyLinkButtonClick(object sender, EventArgs e)
        {
            if (!ClipboardHelper.TrySetText(linkUri.AbsoluteUri, true))
            {
                ErrorDialog.ShowDialog(Text, Resources.ErrorCopyScheduleLinkToClipBoard, null);
            }
        }


        private void LinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // What a click does is decided entirely by the caller's delegate.
            executeUrlAction();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// closeButton is both AcceptButton and CancelButton and has DialogResult.Cancel, so Enter,
        /// Escape and clicking it all close the dialog with Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(CreateScheduleDialog));
            closeButton = new Button();
            label1 = new Label();
            linkLabel = new LinkLabel();
            copyLinkButton = new Button();
            label2 = new Label();
            pictureBox1 = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).BeginInit();
            SuspendLayout();
            resources.ApplyResources(closeButton, "closeButton");
            closeButton.DialogResult = DialogResult.Cancel;
            closeButton.Name = "closeButton";
            closeButton.UseVisualStyleBackColor = true;
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            resources.ApplyResources(linkLabel, "linkLabel");
            linkLabel.Name = "linkLabel";
            linkLabel.TabStop = true;
            linkLabel.LinkClicked += LinkLabelLinkClicked;
            resources.ApplyResources(copyLinkButton, "copyLinkButton");
            copyLinkButton.Name = "copyLinkButton";
            copyLinkButton.UseVisualStyleBackColor = true;
            copyLinkButton.Click += CopyLinkButtonClick;
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            pictureBox1.Image = Resources.Schedule;
            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            AcceptButton = closeButton;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = closeButton;
            Controls.Add(pictureBox1);
            Controls.Add(label2);
            Controls.Add(copyLinkButton);
            Controls.Add(linkLabel);
            Controls.Add(label1);
            Controls.Add(closeButton);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CreateScheduleDialog";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            ((System.ComponentModel.ISupportInitialize)(pictureBox1)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private Button closeButton;
        private Label label1;
        private LinkLabel linkLabel;
        private Button copyLinkButton;
        private Label label2;
        private PictureBox pictureBox1;
    }
}
