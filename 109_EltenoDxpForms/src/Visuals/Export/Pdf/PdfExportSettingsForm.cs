using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// The settings dialog of the PDF export: hosts a <see cref="PdfExportSettingsControl"/> for
	/// the settings given, which are written back on OK.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class PdfExportSettingsForm : Form
	{
		private readonly PdfExportSettingsControl settingsControl;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfExportSettingsForm"/> class.
		/// </summary>
		public PdfExportSettingsForm(PdfExportSettings2 settings)
		{
			this.Text = "Export to PDF";
			this.ShowInTaskbar = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(640, 560);

			this.settingsControl = new PdfExportSettingsControl { Dock = DockStyle.Fill };
			Panel buttonPanel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
			Button okButton = new Button { Text = "Export", DialogResult = DialogResult.OK, Width = 75, Top = 8, Anchor = AnchorStyles.Top | AnchorStyles.Right };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 75, Top = 8, Anchor = AnchorStyles.Top | AnchorStyles.Right };
			cancelButton.Left = buttonPanel.Width - cancelButton.Width - 12;
			okButton.Left = cancelButton.Left - okButton.Width - 6;
			okButton.Click += (sender, e) => this.settingsControl.GetSettings();
			buttonPanel.Controls.Add(okButton);
			buttonPanel.Controls.Add(cancelButton);
			this.Controls.Add(this.settingsControl);
			this.Controls.Add(buttonPanel);
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;

			this.settingsControl.Initialize(settings);
			this.settingsControl.LoadSettings(settings);
		}

		/// <summary>
		/// Stops any loading of the control before the form closes.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			this.settingsControl.CancelLoading(true);
			base.OnFormClosing(e);
		}
	}
}
