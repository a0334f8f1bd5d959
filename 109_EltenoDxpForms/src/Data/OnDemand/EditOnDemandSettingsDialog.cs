/*
 * Hosts the shared on-demand settings control plus a "load all at once" box for an
 * EditDataOnDemandPromptModel. The constructor fills the control from the model. On OK,
 * OkButtonClick validates through the control, writes every value back to the model, and then
 * calls the model's Execute action. The dialog closes with OK only if Execute does not throw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Internal;
using Resources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.OnDemand
{
	/// <summary>
	/// Dialog for an <see cref="EditDataOnDemandPromptModel"/>: the user edits the on-demand
	/// settings, the refresh mode, caching and whether all data loads at once. OK writes them
	/// to the model and runs its Execute action.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class EditOnDemandSettingsDialog : Form
	{
		private readonly EditDataOnDemandPromptModel model;
		private readonly OnDemandSettingsControl settingsControl = new OnDemandSettingsControl();
		private readonly CheckBox loadAllDataAtOnceCheckBox = new CheckBox { Text = "Load all data at once", AutoSize = true };

		/// <summary>
		/// Creates the dialog showing the settings of the model.
		/// </summary>
		public EditOnDemandSettingsDialog(EditDataOnDemandPromptModel model)
		{
			this.model = model;
			Text = "On-Demand Settings";
			ShowInTaskbar = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(640, 460);
			settingsControl.Location = new Point(8, 8);
			settingsControl.Size = new Size(624, 400);
			settingsControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			var okButton = new Button { Text = "OK", Location = new Point(476, 424), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(557, 424), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { settingsControl, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			// The position is taken from the client height set above, which puts the box 30 pixels
			// above the bottom edge, so ClientSize has to be assigned first.
			loadAllDataAtOnceCheckBox.Location = new Point(8, ClientSize.Height - 30);
			loadAllDataAtOnceCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			loadAllDataAtOnceCheckBox.Checked = model.LoadAllDataAtOnce;
			Controls.Add(loadAllDataAtOnceCheckBox);
			// The control receives the model's data manager, metadata, table reference, settings,
			// caching flag and distinct-values loader, and it edits these until OK.
			settingsControl.Initialize(model.DataManager, model.Metadata, model.DataTableReference, model.Settings, model.AllowCaching, model.DistinctValuesLoader);
			settingsControl.RefreshMode = model.RefreshMode;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// When validation fails, the dialog stays open and the model is left unchanged.
			if (!ValidateSettings())
			{
				return;
			}

			// The model is written before Execute runs, so Execute sees the new values. If Execute
			// then throws, these values stay in the model even though the dialog remains open.
			model.Settings = settingsControl.Settings;
			model.RefreshMode = settingsControl.RefreshMode;
			model.AllowCaching = settingsControl.AllowCaching;
			model.LoadAllDataAtOnce = loadAllDataAtOnceCheckBox.Checked;
			try
			{
				// If no Execute action is set, nothing runs and the dialog simply closes with OK.
				model.Execute?.Invoke();
			}
			catch (Exception ex) when (!(ex is OutOfMemoryException))
			{
				ErrorDialog.ShowDialog(this, Text, Resources.EditOnDemandSettingsDialog_CouldNotApply, ex);
				return;
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		private bool ValidateSettings()
		{
			IList<string> errors = settingsControl.ValidateSettings();
			// A null or empty error list counts as valid. Several errors are shown together, one
			// per line.
			if (errors != null && errors.Count > 0)
			{
				MessageBox.Show(this, string.Join(Environment.NewLine, errors), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			return true;
		}
	}
}
