/*
 * Wizard step that collects the output MSI path. On entry it shows the path from the model, or a
 * default one when the model has none. Button 2 stays enabled only while the text box is not
 * empty, and leaving the step copies the text into Model.MsiFileName.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	using System;
	using System.IO;
	using System.Windows.Forms;

	using Properties;

	/// <summary>
	/// User input provider control for the location of the output MSI-file.
	/// </summary>
	internal partial class MsiLocationControl : InstallerBuilderStep
	{
		/// <summary>
		/// Instantiates a new <see cref="MsiLocationControl"/> with the given model.
		/// </summary>
		/// <param name="model"></param>
		public MsiLocationControl(InstallerBuilderModel model)
			: base(model)
		{
			InitializeComponent();
		}

		internal override void EnterStep()
		{
			// A previous choice is kept when the step is revisited. Otherwise, a ProductVersion of
			// " 1.2 " gives "EssbaseClientDxp1.2.msi" in the Personal folder.
			msiFileNameTextBox.Text = string.IsNullOrWhiteSpace(Model.MsiFileName) ?
				Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EssbaseClientDxp" + (Model.ProductVersion ?? string.Empty).Trim() + ".msi") : Model.MsiFileName;
			EnableInstallerBuilderWindowButtons();
		}

		internal override bool LeaveStep()
		{
			// The text is stored as typed, and the step never blocks moving on.
			Model.MsiFileName = msiFileNameTextBox.Text;

			return true;
		}

		private void EnableInstallerBuilderWindowButtons()
		{
			// Back and cancel stay enabled, and text made only of spaces still counts as a name.
			RaiseChangeEnabledButtons(new EnableWindowButtons(true, !string.IsNullOrEmpty(msiFileNameTextBox.Text), true));
		}

		private void HandleInstallerBrowseButtonClick(object sender, EventArgs e)
		{
			if (installerSaveFileDialog.ShowDialog() == DialogResult.OK)
			{
				// Setting Text raises TextChanged, which re-checks the buttons.
				msiFileNameTextBox.Text = installerSaveFileDialog.FileName;
			}
		}

		private void HandleMsiFileNameTextBoxTextChanged(object sender, EventArgs e)
		{
			EnableInstallerBuilderWindowButtons();
		}
	}
}
