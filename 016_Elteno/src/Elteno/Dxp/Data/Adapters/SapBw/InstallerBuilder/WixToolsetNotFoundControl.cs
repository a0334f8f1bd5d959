/*
 * A wizard step shown when no WiX Toolset directory was found, offering a download link and a
 * directory picker. On entry it reads the model's WixExecutablesDirectory into a DirectoryInfo and
 * sets the window buttons from the toolset check. Picks in the directory control replace that
 * field. On leaving, the field goes back to the model as a full path or an empty string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
    /// <summary>
    /// Dialog that is shown when the Wix Toolset directory has not been found.
    /// </summary>
    internal class WixToolsetNotFoundControl : InstallerBuilderStep
    {
        /// <summary>
        /// Null means no directory. LeaveStep turns that into an empty string in the model.
        /// </summary>
        private DirectoryInfo wixDirectory;

        private IContainer components;

        private Panel topPanel;

        private Label label2;

        private Label label1;

        private LinkLabel wixDownloadLinkLabel;

        private Label label5;

        private Label label4;

        private Label label3;

        private WixDirectoryControl wixDirectoryControl;

        internal WixToolsetNotFoundControl(InstallerBuilderModel model)
            : base(model)
        {
            this.InitializeComponent();

            string url = Resources.WixDownloadLocation;
            // The resource text is a format string, so the download location can only be filled in
            // after InitializeComponent has loaded it.
            string text = string.Format(CultureInfo.CurrentCulture, this.wixDownloadLinkLabel.Text, url);
            this.wixDownloadLinkLabel.Text = text;
            int index = text.IndexOf(url, StringComparison.CurrentCulture);
            // An index of 0 or a miss leaves the link area as loaded. For example, "Get it at {0}"
            // with a 20-character location gives LinkArea(10, 20).
            if (0 < index)
            {
                this.wixDownloadLinkLabel.LinkArea = new LinkArea(index, url.Length);
            }

            this.wixDirectoryControl.ChangedWixDirectory += this.HandleChangedWixDirectory;
        }

        internal override void EnterStep()
        {
            this.wixDirectory = string.IsNullOrEmpty(this.Model.WixExecutablesDirectory) ?
                null : new DirectoryInfo(this.Model.WixExecutablesDirectory);
            // Unlike the found step, the directory control is not given the model's directory
            // here. Only the buttons reflect it.
            this.RaiseChangeEnabledButtons(new EnableWindowButtons(
                false, WixToolset.IsWixToolsetDirectory(this.wixDirectory), true));
        }

        internal override bool LeaveStep(bool isBacking)
        {
            // Runs when going back as well, so a pick is kept in the model either way.
            this.Model.WixExecutablesDirectory = this.wixDirectory == null ?
                string.Empty : this.wixDirectory.FullName;
            return true;
        }

        private void HandleChangedWixDirectory(object sender, DirectoryInfo wixDir)
        {
            this.wixDirectory = wixDir;

            // Any non-null pick sets the middle flag, without the toolset check used on entry.
            this.RaiseChangeEnabledButtons(new EnableWindowButtons(
                false, this.wixDirectory != null, true));
        }

        private void HandleWixDownloadLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://wixtoolset.org/releases/");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WixToolsetNotFoundControl));
            this.topPanel = new Panel();
            this.wixDirectoryControl = new WixDirectoryControl();
            this.label5 = new Label();
            this.label4 = new Label();
            this.label3 = new Label();
            this.wixDownloadLinkLabel = new LinkLabel();
            this.label2 = new Label();
            this.label1 = new Label();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // topPanel
            //
            this.topPanel.Controls.Add(this.wixDirectoryControl);
            this.topPanel.Controls.Add(this.label5);
            this.topPanel.Controls.Add(this.label4);
            this.topPanel.Controls.Add(this.label3);
            this.topPanel.Controls.Add(this.wixDownloadLinkLabel);
            this.topPanel.Controls.Add(this.label2);
            this.topPanel.Controls.Add(this.label1);
            resources.ApplyResources(this.topPanel, "topPanel");
            this.topPanel.Name = "topPanel";
            //
            // wixDirectoryControl
            //
            resources.ApplyResources(this.wixDirectoryControl, "wixDirectoryControl");
            this.wixDirectoryControl.Name = "wixDirectoryControl";
            //
            // label5
            //
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            //
            // label4
            //
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            //
            // label3
            //
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            //
            // wixDownloadLinkLabel
            //
            resources.ApplyResources(this.wixDownloadLinkLabel, "wixDownloadLinkLabel");
            this.wixDownloadLinkLabel.Name = "wixDownloadLinkLabel";
            this.wixDownloadLinkLabel.TabStop = true;
            this.wixDownloadLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.HandleWixDownloadLinkLabelLinkClicked);
            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            //
            // WixToolsetNotFoundControl
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.topPanel);
            this.Name = "WixToolsetNotFoundControl";
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
