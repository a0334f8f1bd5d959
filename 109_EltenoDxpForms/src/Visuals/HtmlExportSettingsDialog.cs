/*
 * Adds a page layout choice and an open-in-browser option to the shared export settings dialog for
 * HTML export. OnLoad maps the paper size and orientation onto one of four combo entries.
 * OnSaveSettings maps the chosen entry back, then asks for the output file through a save dialog
 * before storing the browser option. Both methods read and write the HtmlExportSettings instance
 * given to the constructor.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Dialog for HTML export settings.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class HtmlExportSettingsDialog : ExportSettingsDialog
    {
        private readonly HtmlExportSettings settings;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox openInWebBrowserCheckBox;
        private System.Windows.Forms.ComboBox pageLayoutComboBox;
        private System.Windows.Forms.Label pageLayoutLabel;

        /// <summary><see cref="ExportSettingsDialog.ExportSettingsDialog(ExportSettings, string)"/></summary>
        /// <param name="settings"><see cref="ExportSettingsDialog.ExportSettingsDialog(ExportSettings, string)"/></param>
        public HtmlExportSettingsDialog(HtmlExportSettings settings) : base(settings, "304003")
        {
            // OnLoad and OnSaveSettings both work on this stored instance, so saved choices land
            // in the caller's settings object.
            this.settings = settings;
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlExportSettingsDialog"/> class.
        /// </summary>
        private HtmlExportSettingsDialog()
        {
            this.InitializeComponent();
        }

        /// <summary><see cref="ExportSettingsDialog.OnLoad(EventArgs)"/></summary>
        /// <param name="e"><see cref="ExportSettingsDialog.OnLoad(EventArgs)"/></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Index = paper row (A4 gives 0, any other size gives 2) plus 1 for landscape. For
            // example, Letter landscape gives 2 + 1 = 3, matching the case order in
            // OnSaveSettings.
            this.pageLayoutComboBox.SelectedIndex = (this.settings.PaperSize == PaperSize.A4 ? 0 : 2) + (this.settings.PageOrientation == PageOrientation.Landscape ? 1 : 0);
            this.openInWebBrowserCheckBox.Checked = this.settings.OpenInWebBrowser;
        }

        /// <summary><see cref="ExportSettingsDialog.OnSaveSettings()"/></summary>
        protected override void OnSaveSettings()
        {
            base.OnSaveSettings();

            // This is the inverse of the mapping in OnLoad. Any index outside 0 to 3, including -1
            // when nothing is selected, throws.
            switch (this.pageLayoutComboBox.SelectedIndex)
            {
                case 0:
                    this.settings.PaperSize = PaperSize.A4;
                    this.settings.PageOrientation = PageOrientation.Portrait;
                    break;

                case 1:
                    this.settings.PaperSize = PaperSize.A4;
                    this.settings.PageOrientation = PageOrientation.Landscape;
                    break;

                case 2:
                    this.settings.PaperSize = PaperSize.Letter;
                    this.settings.PageOrientation = PageOrientation.Portrait;
                    break;

                case 3:
                    this.settings.PaperSize = PaperSize.Letter;
                    this.settings.PageOrientation = PageOrientation.Landscape;
                    break;

                default:
                    throw ExceptionHelper.NotImplemented("Page layout option not implemented.");
            }

            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.FileName = this.settings.SuggestedFileName;
                saveFileDialog.Filter = Localization.FormatInvariant("{0} (*.html)|*.html", Resources.PrinterFriendlyHtmlExportToolSaveAsDialogFilter);
                // The save dialog is owned by the main form. Cancelling it sets this dialog's
                // result to Cancel.
                if (saveFileDialog.ShowDialog(MainForm.Current) == System.Windows.Forms.DialogResult.Cancel)
                {
                    this.DialogResult = DialogResult.Cancel;
                }

                // IndexFilePath takes whatever file name the save dialog holds after it closes.
                this.settings.IndexFilePath = saveFileDialog.FileName;
            }

            // The browser option is read from the check box that OnLoad initialised from the same
            // settings.
            this.settings.OpenInWebBrowser = this.openInWebBrowserCheckBox.Checked;
        }

        /// <summary><see cref="ExportSettingsDialog.Dispose(System.Boolean)"/></summary>
        /// <param name="disposing"><see cref="ExportSettingsDialog.Dispose(System.Boolean)"/></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.components?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HtmlExportSettingsDialog));
            this.openInWebBrowserCheckBox = new System.Windows.Forms.CheckBox();
            this.pageLayoutComboBox = new System.Windows.Forms.ComboBox();
            this.pageLayoutLabel = new System.Windows.Forms.Label();
            this.optionsGroupBox.SuspendLayout();
            this.SuspendLayout();
            //
            // optionsGroupBox
            //
            this.optionsGroupBox.Controls.Add(this.openInWebBrowserCheckBox);
            this.optionsGroupBox.Controls.Add(this.pageLayoutComboBox);
            this.optionsGroupBox.Controls.Add(this.pageLayoutLabel);
            resources.ApplyResources(this.optionsGroupBox, "optionsGroupBox");
            //
            // okButton
            //
            resources.ApplyResources(this.okButton, "okButton");
            //
            // cancelButton
            //
            resources.ApplyResources(this.cancelButton, "cancelButton");
            //
            // helpButton
            //
            resources.ApplyResources(this.helpButton, "helpButton");
            //
            // openInWebBrowserCheckBox
            //
            resources.ApplyResources(this.openInWebBrowserCheckBox, "openInWebBrowserCheckBox");
            this.openInWebBrowserCheckBox.Name = "openInWebBrowserCheckBox";
            this.openInWebBrowserCheckBox.UseVisualStyleBackColor = true;
            //
            // pageLayoutComboBox
            //
            resources.ApplyResources(this.pageLayoutComboBox, "pageLayoutComboBox");
            this.pageLayoutComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.pageLayoutComboBox.FormattingEnabled = true;
            this.pageLayoutComboBox.Items.AddRange(new object[] { resources.GetString("pageLayoutComboBox.Items"), resources.GetString("pageLayoutComboBox.Items1"), resources.GetString("pageLayoutComboBox.Items2"), resources.GetString("pageLayoutComboBox.Items3") });
            this.pageLayoutComboBox.Name = "pageLayoutComboBox";
            //
            // pageLayoutLabel
            //
            resources.ApplyResources(this.pageLayoutLabel, "pageLayoutLabel");
            this.pageLayoutLabel.Name = "pageLayoutLabel";
            //
            // HtmlExportSettingsDialog
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "HtmlExportSettingsDialog";
            this.optionsGroupBox.ResumeLayout(false);
            this.optionsGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
