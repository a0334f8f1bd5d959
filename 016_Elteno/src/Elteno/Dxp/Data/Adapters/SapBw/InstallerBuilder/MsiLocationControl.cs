/*
 * Wizard step that asks where the built MSI should be saved. It stores the path in the shared
 * model on leaving and enables Next only while the path is non-empty.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

	internal partial class MsiLocationControl : InstallerBuilderStep
	{
		public MsiLocationControl(InstallerBuilderModel model)
			: base(model)
		{
			this.InitializeComponent();
		}

		internal override void EnterStep()
		{
			// With no saved name, it proposes a file in the user's documents folder named from the
			// trimmed product version; for example, version 7.50 gives nwrfcsdk7.50.msi. A name
			// saved on an earlier visit is kept.
			this.msiFileNameTextBox.Text = String.IsNullOrWhiteSpace(this.Model.MsiFileName)
				? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "nwrfcsdk" + (this.Model.ProductVersion ?? String.Empty).Trim() + ".msi")
				: this.Model.MsiFileName;

			this.EnableInstallerBuilderWindowButtons();
		}

		internal override bool LeaveStep(bool isBacking)
		{
			// The path is saved even when backing, so the typed value survives returning to this
			// step.
			this.Model.MsiFileName = this.msiFileNameTextBox.Text;
			return true;
		}

		private void EnableInstallerBuilderWindowButtons()
		{
			this.RaiseChangeEnabledButtons(new EnableWindowButtons(true, !String.IsNullOrEmpty(this.msiFileNameTextBox.Text), true));
		}

		#region Event Handlers

		private void HandleInstallerBrowseButtonClick(object sender, EventArgs e)
		{
			if (this.installerSaveFileDialog.ShowDialog() == DialogResult.OK)
			{
				this.msiFileNameTextBox.Text = this.installerSaveFileDialog.FileName;
			}
		}

		private void HandleMsiFileNameTextBoxTextChanged(object sender, EventArgs e)
		{
			// Next is re-evaluated on every edit, including text set by the browse dialog.
			this.EnableInstallerBuilderWindowButtons();
		}

		#endregion
	}
}
