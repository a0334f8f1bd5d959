/*
 * A wizard step that lets the user confirm or change the WiX Toolset directory. On entry it turns
 * the model's WixExecutablesDirectory string into a DirectoryInfo, shows it in the embedded
 * directory control and sets the window buttons. Picks made in that control replace the field and
 * reset the buttons. On leaving, the field is written back to the model as a full path, or as an
 * empty string when none is set.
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
    /// Dialog that is shown when the Wix Toolset directory has been found.
    /// </summary>
    internal class WixToolsetFoundControl : InstallerBuilderStep
    {
        /// <summary>
        /// Null stands for no directory. LeaveStep stores that case in the model as an empty
        /// string.
        /// </summary>
        private DirectoryInfo wixDirectory;

        private IContainer components;

        private Panel topPanel;

        private Label label1;

        private LinkLabel wixDownloadLinkLabel;

        private Label label3;

        private Label label2;

        private WixDirectoryControl wixDirectoryControl;

        public WixToolsetFoundControl(InstallerBuilderModel model)
            : base(model)
        {
            this.InitializeComponent();

            string url = Resources.WixDownloadLocation;
            // The label text loaded from resources is a format string whose placeholder takes the
            // download location, so this has to run after InitializeComponent.
            string text = string.Format(CultureInfo.CurrentCulture, this.wixDownloadLinkLabel.Text, url);
            this.wixDownloadLinkLabel.Text = text;
            int index = text.IndexOf(url, StringComparison.CurrentCulture);
            // Only a match after the first character sets the link area. For example, the text
            // "Get it at {0}" with a 20-character location gives index 10 and LinkArea(10, 20).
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
            this.wixDirectoryControl.Directory = this.wixDirectory;
            // On entry the middle flag comes from the full toolset check. A later change in the
            // directory control only needs a non-null directory.
            this.RaiseChangeEnabledButtons(new EnableWindowButtons(
                false, WixToolset.IsWixToolsetDirectory(this.wixDirectory), true));
        }

        internal override bool LeaveStep(bool isBacking)
        {
            this.Model.WixExecutablesDirectory = this.wixDirectory == null ?
                string.Empty : this.wixDirectory.FullName;
            // Leaving is allowed in both directions.
            return true;
        }

        private void HandleChangedWixDirectory(object sender, DirectoryInfo wixDir)
        {
            this.wixDirectory = wixDir;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WixToolsetFoundControl));
            this.topPanel = new Panel();
            this.wixDirectoryControl = new WixDirectoryControl();
            this.wixDownloadLinkLabel = new LinkLabel();
            this.label3 = new Label();
            this.label2 = new Label();
            this.label1 = new Label();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // topPanel
            //
            this.topPanel.Controls.Add(this.wixDirectoryControl);
            this.topPanel.Controls.Add(this.wixDownloadLinkLabel);
            this.topPanel.Controls.Add(this.label3);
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
            // wixDownloadLinkLabel
            //
            resources.ApplyResources(this.wixDownloadLinkLabel, "wixDownloadLinkLabel");
            this.wixDownloadLinkLabel.Name = "wixDownloadLinkLabel";
            this.wixDownloadLinkLabel.TabStop = true;
            this.wixDownloadLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.HandleWixDownloadLinkLabelLinkClicked);
            //
            // label3
            //
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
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
            // WixToolsetFoundControl
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.topPanel);
            this.Name = "WixToolsetFoundControl";
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
