/*
 * A diagnostic dialog that shows product and build details in a read-only text box, followed by
 * the exception text when there is one. The constructor that takes an application and an exception
 * builds that text once. The copy button puts the text on the clipboard. The dump button passes
 * the stored application and exception to CrashDumpCreator.CreateDump. The parameterless
 * constructor only builds the controls, so both fields stay null.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.CrashDump
{
    [DoNotUseOutsideAssembly]
    internal class CrashDiagnoseDialog : Form
    {
        #region Member Variables

        private readonly Exception exception;
        private readonly AnalysisApplication application;
        #endregion

        private IContainer components;
        private Button createDumpButton;
        private Button closebutton;
        private MultilineTextbox detailsTextBox;
        private Label detailsLabel;
        private Button copyToClipboardButton;
        private Label messageLabel;

        public CrashDiagnoseDialog()
        {
            InitializeComponent();
        }

        public CrashDiagnoseDialog(AnalysisApplication application, Exception exception)
        {
            InitializeComponent();

            this.application = application;
            this.exception = exception;

            var builder = new StringBuilder();
            // The first line is the trademarked caption, version name, source version and source
            // revision, joined with single spaces.
            builder.AppendLine(Localization.Format("{0} {1} {2} {3}",
                ProductConstants.InstalledClientProductCaptionTrademarked,
                ProductConstants.ProductVersionName,
                ProductConstants.SourceVersion,
                ProductConstants.SourceRevision));
            builder.AppendLine(Localization.Format(Resources.AboutFileVersionFormat, ProductConstants.ProductBuildVersionString));
            builder.AppendLine(Localization.Format(Resources.AboutBuildDateFormat, GetBuildDate()));

            // With a null exception, the text holds only the three version lines and no blank
            // separator.
            if (this.exception != null)
            {
                builder.AppendLine();
                builder.AppendLine(this.exception.ToString());
            }

            this.detailsTextBox.Text = builder.ToString();
        }

        private static string GetBuildDate()
        {
            // Reads the executing assembly's file version string, parses it into a Version, and
            // lets AssemblyInformation derive the date from it; the Version constructor throws if
            // the string cannot be parsed.
            return AssemblyInformation.GetBuildDate(new Version(AssemblyInformation.GetFileVersion(Assembly.GetExecutingAssembly())));
        }

        private void CreateDumpButtonClick(object sender, EventArgs e)
        {
            // Passes this dialog as the owner, so the save dialog and message boxes open over it.
            CrashDumpCreator.CreateDump(this, application, exception);
        }

        private void CopyToClipBoardButtonClick(object sender, EventArgs e)
        {
            var text = this.detailsTextBox.Text;
            // Skips the clipboard call when the text box is empty.
            if (!string.IsNullOrEmpty(text))
            {
                ClipboardHelper.TrySetText(text, true);
            }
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CrashDiagnoseDialog));
            this.createDumpButton = new Button();
            this.closebutton = new Button();
            this.detailsTextBox = new MultilineTextbox();
            this.detailsLabel = new Label();
            this.copyToClipboardButton = new Button();
            this.messageLabel = new Label();
            this.SuspendLayout();
            // 
            // createDumpButton
            // 
            resources.ApplyResources(this.createDumpButton, "createDumpButton");
            this.createDumpButton.Name = "createDumpButton";
            this.createDumpButton.UseVisualStyleBackColor = true;
            this.createDumpButton.Click += new EventHandler(this.CreateDumpButtonClick);
            // 
            // closebutton
            // 
            resources.ApplyResources(this.closebutton, "closebutton");
            this.closebutton.DialogResult = DialogResult.OK;
            this.closebutton.Name = "closebutton";
            this.closebutton.UseVisualStyleBackColor = true;
            // 
            // detailsTextBox
            // 
            resources.ApplyResources(this.detailsTextBox, "detailsTextBox");
            this.detailsTextBox.Name = "detailsTextBox";
            this.detailsTextBox.ReadOnly = true;
            // 
            // detailsLabel
            // 
            resources.ApplyResources(this.detailsLabel, "detailsLabel");
            this.detailsLabel.Name = "detailsLabel";
            // 
            // copyToClipboardButton
            // 
            resources.ApplyResources(this.copyToClipboardButton, "copyToClipboardButton");
            this.copyToClipboardButton.Name = "copyToClipboardButton";
            this.copyToClipboardButton.UseVisualStyleBackColor = true;
            this.copyToClipboardButton.Click += new EventHandler(this.CopyToClipBoardButtonClick);
            // 
            // messageLabel
            // 
            resources.ApplyResources(this.messageLabel, "messageLabel");
            this.messageLabel.Name = "messageLabel";
            // 
            // CrashDiagnoseDialog
            // 
            this.AcceptButton = this.closebutton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.copyToClipboardButton);
            this.Controls.Add(this.detailsLabel);
            this.Controls.Add(this.messageLabel);
            this.Controls.Add(this.detailsTextBox);
            this.Controls.Add(this.closebutton);
            this.Controls.Add(this.createDumpButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CrashDiagnoseDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
