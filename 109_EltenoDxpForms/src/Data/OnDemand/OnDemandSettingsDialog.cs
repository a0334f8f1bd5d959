using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.OnDemand
{
	/// <summary>
	/// Dialog where the user edits how an on-demand table gets its parameter values, whether it
	/// reloads automatically and whether its data may be cached. OK applies the settings to the
	/// on-demand loader; the refresh mode is read by the caller.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class OnDemandSettingsDialog : Form
	{
		private readonly DataOnDemand dataOnDemand;
		private readonly OnDemandSettingsControl settingsControl = new OnDemandSettingsControl();

		/// <summary>
		/// Creates the dialog showing the current settings of the on-demand loader.
		/// </summary>
		public OnDemandSettingsDialog(DataManager dataManager, DataOnDemand dataOnDemand, DataOnDemandMetadata metadata, DataTable dataTableReference, IDataOnDemandDistinctValuesLoader distinctValuesLoader, DataTableRefreshMode refreshMode)
		{
			this.dataOnDemand = dataOnDemand;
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
			settingsControl.Initialize(dataManager, metadata, dataTableReference, dataOnDemand.Settings, dataOnDemand.Implementation.FunctionDefinition.AllowCaching, distinctValuesLoader);
			settingsControl.RefreshMode = refreshMode;
		}

		/// <summary>
		/// The refresh mode chosen in the dialog.
		/// </summary>
		public DataTableRefreshMode RefreshMode => settingsControl.RefreshMode;

		private void OkButtonClick(object sender, EventArgs e)
		{
			if (!ValidateSettings())
			{
				return;
			}

			dataOnDemand.SetSettings(settingsControl.Settings, settingsControl.AllowCaching);
			DialogResult = DialogResult.OK;
			Close();
		}

		private bool ValidateSettings()
		{
			IList<string> errors = settingsControl.ValidateSettings();
			if (errors != null && errors.Count > 0)
			{
				MessageBox.Show(this, string.Join(Environment.NewLine, errors), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}

			return true;
		}
	}
}
