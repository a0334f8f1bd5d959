// ReSharper disable LocalizableElement
using System;
using System.ComponentModel;
using System.Drawing.Printing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Print
{
	/// <summary>
	/// Internal part of the implementation of print actions.
	///
	/// Keep in sync with the implementation of
	/// <see cref="Elteno.Dxp.Web.Controls.Shared.Print.PrintSettingsDialog">
	///  PrintSettingsDialog</see> in the Elteno.Dxp.Web.Controls.Shared assembly.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PrintSettingsDialog : ExportSettingsDialog
	{
		/// <summary>
		/// The caller's PrintSettings instance; the dialogs below read its printer and page
		/// settings and update them.
		/// </summary>
		private readonly PrintSettings settings;
		private IContainer components;
		private Button previewButton;
		private Button pageSetupButton;

		public PrintSettingsDialog(PrintSettings settings)
			: base(settings, "303000")
		{
			this.settings = settings;
			InitializeComponent();
		}

		//Parameterless constructor used by the designer
		private PrintSettingsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs the base save, then asks for a printer; the PrintDialog edits
		/// settings.PrinterSettings directly. OK with a valid printer returns at once. Cancel, or
		/// OK with an invalid printer (after a message), ends with DialogResult set to None.
		/// </summary>
		protected override void OnSaveSettings()
		{
			base.OnSaveSettings();

			using (PrintDialog printDialog = new PrintDialog())
			{
				printDialog.UseEXDialog = true;
				printDialog.PrinterSettings = settings.PrinterSettings;
				if (printDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					if (printDialog.PrinterSettings.IsValid)
					{
						return;
					}
					MessageBox.Show(Resources.InvalidPrinterSelected, Resources.PrintFailed,
						MessageBoxButtons.OK, MessageBoxIcon.Hand,
						MessageBoxDefaultButton.Button1);
				}
			}

			DialogResult = DialogResult.None;
		}

		private void PreviewButton_Click(object sender, EventArgs e)
		{
			// Stores the dialog's options without the printer prompt so the preview reflects them;
			// an invalid printer stops the preview with a message.
			base.OnSaveSettings();

			if (!settings.PrinterSettings.IsValid)
			{
				MessageBox.Show(Resources.InvalidPrinterSelected, Resources.PrintFailed,
						MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
						MessageBoxDefaultButton.Button1);

				return;
			}

			using (PrintPreviewDialog dialog = new PrintPreviewDialog())
			{
				dialog.UseAntiAlias = true;
				dialog.MinimumSize = new System.Drawing.Size(375, 250);
				dialog.Size = new System.Drawing.Size(600, 400);
				dialog.ShowIcon = false;

				// The preview document is built from the current settings and disposed once the
				// preview closes.
				using (PrintDocument doc = PrintTool.CreatePrintDocument(settings))
				{
					dialog.Document = doc;
					dialog.ShowDialog(MainForm.Current);
				}
			}
		}

		private void PageSetupButton_Click(object sender, EventArgs e)
		{
			using (PageSetupDialog pageSetupDialog = new PageSetupDialog())
			{
				pageSetupDialog.EnableMetric = true;
				// Both settings objects are handed to the dialog.
				pageSetupDialog.PrinterSettings = settings.PrinterSettings;
				pageSetupDialog.PageSettings = settings.PageSettings;

				using (PrintDocument doc = PrintTool.CreatePrintDocument(settings))
				{
					pageSetupDialog.Document = doc;

					// The stored PageSettings is replaced only when the user confirms with OK.
					if (pageSetupDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
					{
						settings.PageSettings = pageSetupDialog.PageSettings;
					}
				}
			}
		}

		private void OkButton_EnabledChanged(object sender, EventArgs e)
		{
			// Preview is enabled exactly when OK is.
			previewButton.Enabled = okButton.Enabled;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Applies localized resources to the inherited and new controls and hooks up their events;
		/// the SetChildIndex calls fix the controls' z-order.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(PrintSettingsDialog));
			previewButton = new Button();
			pageSetupButton = new Button();
			SuspendLayout();

			resources.ApplyResources(optionsGroupBox, "optionsGroupBox");

			resources.ApplyResources(okButton, "okButton");
			okButton.EnabledChanged += new EventHandler(OkButton_EnabledChanged);

			resources.ApplyResources(cancelButton, "cancelButton");

			resources.ApplyResources(helpButton, "helpButton");

			resources.ApplyResources(label1, "label1");

			resources.ApplyResources(previewButton, "previewButton");
			previewButton.Name = "previewButton";
			previewButton.UseVisualStyleBackColor = true;
			previewButton.Click += new EventHandler(PreviewButton_Click);

			resources.ApplyResources(pageSetupButton, "pageSetupButton");
			pageSetupButton.Name = "pageSetupButton";
			pageSetupButton.UseVisualStyleBackColor = true;
			pageSetupButton.Click += new EventHandler(PageSetupButton_Click);

			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(pageSetupButton);
			Controls.Add(previewButton);
			Name = "PrintSettingsDialog";
			Controls.SetChildIndex(label1, 0);
			Controls.SetChildIndex(previewButton, 0);
			Controls.SetChildIndex(optionsGroupBox, 0);
			Controls.SetChildIndex(okButton, 0);
			Controls.SetChildIndex(helpButton, 0);
			Controls.SetChildIndex(cancelButton, 0);
			Controls.SetChildIndex(pageSetupButton, 0);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
