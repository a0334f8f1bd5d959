using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Dialog showing how each data table of the analysis is stored when it is saved (linked to
	/// its source or embedded). OK commits the choices made in it; Cancel drops them.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataAccessSettingsDialog : Form
	{
		private static readonly Size CompactSize = new Size(520, 240);
		private static readonly Size FullSize = new Size(720, 480);
		private readonly DataAccessSettingsControl settingsControl;

		private DataAccessSettingsDialog(DataManager dataManager, bool allowCompact, bool startCompact)
		{
			Text = "Data Loading Settings";
			ShowInTaskbar = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = startCompact ? CompactSize : FullSize;

			settingsControl = new DataAccessSettingsControl(dataManager, allowCompact, startCompact, OnCompactModeChanged);
			settingsControl.Location = new Point(8, 8);
			settingsControl.Size = new Size(ClientSize.Width - 16, ClientSize.Height - 50);
			settingsControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			var okButton = new Button { Text = "OK", Location = new Point(ClientSize.Width - 170, ClientSize.Height - 33), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var cancelButton = new Button { Text = "Cancel", Location = new Point(ClientSize.Width - 87, ClientSize.Height - 33), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			okButton.Click += delegate
			{
				settingsControl.View.CommitChanges();
				DialogResult = DialogResult.OK;
				Close();
			};
			cancelButton.Click += delegate
			{
				settingsControl.View.RollbackChanges();
				DialogResult = DialogResult.Cancel;
				Close();
			};
			Controls.AddRange(new Control[] { settingsControl, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Creates the dialog in its compact form, from which the user can switch to the full one.
		/// </summary>
		public static DataAccessSettingsDialog CreateCompact(DataManager dataManager)
		{
			return new DataAccessSettingsDialog(dataManager, true, true);
		}

		private void OnCompactModeChanged(bool isCompact)
		{
			ClientSize = isCompact ? CompactSize : FullSize;
		}
	}
}
