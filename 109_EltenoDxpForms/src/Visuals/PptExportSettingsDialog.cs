/*
 * Shows the PowerPoint-specific export options on top of the shared export settings dialog and
 * writes the user's choices back into the PptExportSettings object it was given. The constructor
 * keeps that object and, when compatibility mode is off, hides the description and the vector
 * graphics check box. OnLoad fills the controls from the settings and from the list of open
 * presentations. OnSaveSettings copies the control state back into the same object.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.PowerPoint;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Dialog displaying export settings specific to PPT export.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal partial class PptExportSettingsDialog : ExportSettingsDialog
	{
		private readonly PptExportSettings settings;

		/// <summary>
		/// Initializes a new instance of the PptExportSettingsDialog class.
		/// </summary>
		/// <param name="settings">The settings to display.</param>
		public PptExportSettingsDialog(PptExportSettings settings)
			: base(settings, "304001")
		{
			this.settings = settings;
			this.InitializeComponent();
			// The form and the group box both shrink by the hidden check box's height so that no
			// empty gap is left. For example, a 17-pixel check box makes each of them 17 pixels
			// shorter.
			if (!settings.UseCompatibilityMode)
			{
				this.HideDescriptionTextBox();
				this.useVectorGraphicsCheckBox.Visible = false;
				int checkBoxHeight = useVectorGraphicsCheckBox.Height;
				this.optionsGroupBox.Height -= checkBoxHeight;
				this.Height -= checkBoxHeight;
			}
		}

		/// <summary>
		/// Required for designer support.
		/// </summary>
		private PptExportSettingsDialog()
		{
			this.InitializeComponent();
		}

		#region Control event handlers
		/// <summary>
		/// Loads settings into controls.
		/// </summary>
		/// <param name="e">Arguments specifying the event.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			this.useVectorGraphicsCheckBox.Checked = settings.UseVectorGraphics;

			this.presentationsComboBox.Enabled = false;
			this.presentationsComboBox.Items.Clear();
			foreach (string presentation in PowerPointExport.GetOpenPresentations())
			{
				this.presentationsComboBox.Items.Add(presentation);
			}

			// If no presentation is open, only the new-presentation option, which the designer
			// checks by default, can be chosen.
			if (this.presentationsComboBox.Items.Count > 0)
			{
				this.presentationsComboBox.SelectedIndex = 0;
				this.existingPresentationRadioButton.Enabled = true;
				existingPresentationRadioButton.Checked = this.settings.UseExistingPresentation;
				if (this.existingPresentationRadioButton.Checked)
				{
					// FindString does a prefix match. If the saved name is not found, the first
					// open presentation stays selected.
					int existingPresentationIndex = this.presentationsComboBox.FindString(this.settings.ExistingPresentationName);
					if (-1 != existingPresentationIndex)
					{
						presentationsComboBox.SelectedIndex = existingPresentationIndex;
					}
				}
			}
			else
			{
				this.existingPresentationRadioButton.Enabled = false;
			}
		}
		#endregion

		/// <summary>
		/// Saves settings.
		/// </summary>
		protected override void OnSaveSettings()
		{
			base.OnSaveSettings();

			this.settings.UseExistingPresentation = existingPresentationRadioButton.Checked;
			// The name is cleared whenever a new presentation is chosen, so a stale name is not
			// kept.
			this.settings.ExistingPresentationName = existingPresentationRadioButton.Checked ? this.presentationsComboBox.Text : string.Empty;
            this.settings.UseVectorGraphics = this.useVectorGraphicsCheckBox.Checked;
		}

		#region Control event handlers

		private void ExistingPresentationRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			this.presentationsComboBox.Enabled = this.existingPresentationRadioButton.Checked;
		}

		#endregion
	}
}
