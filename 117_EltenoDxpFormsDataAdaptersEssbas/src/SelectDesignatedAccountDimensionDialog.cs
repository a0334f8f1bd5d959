/*
 * Builds the dimension picker in code and leaves the result to the caller, who reads
 * DesignatedAccountDimension after ShowDialog. OK and Cancel both close through their
 * DialogResult, so nothing is checked here, and OK with no row selected yields null.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Adapters.Essbase;

namespace Elteno.Dxp.Forms.Data.Adapters.Essbase
{
	/// <summary>
	/// Asks which dimension of an outline that has none designated is its account dimension: a
	/// list of the dimensions (the current choice selected) with OK and Cancel.
	/// </summary>
	internal sealed class SelectDesignatedAccountDimensionDialog : Form
	{
		private readonly ListBox dimensionsListBox;

		public SelectDesignatedAccountDimensionDialog(DimensionNameInformation[] dimensions, DimensionNameInformation currentAccountDimension)
		{
			this.Text = Properties.Resources.SelectAccountDimensionTitle;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(320, 280);

			var label = new Label { Text = Properties.Resources.SelectAccountDimensionPrompt, Dock = DockStyle.Top, Height = 40 };
			this.dimensionsListBox = new ListBox { Dock = DockStyle.Fill, DisplayMember = nameof(DimensionNameInformation.Name) };
			// A null dimensions array gives an empty list instead of failing; the lookup below
			// uses the same fallback.
			this.dimensionsListBox.Items.AddRange((dimensions ?? new DimensionNameInformation[0]).Cast<object>().ToArray());
			if (currentAccountDimension != null)
			{
				// The preselection matches UniqueName with an ordinal, case-sensitive compare;
				// with no match FirstOrDefault gives null and no row is selected.
				this.dimensionsListBox.SelectedItem = (dimensions ?? new DimensionNameInformation[0]).FirstOrDefault(d => d.UniqueName.Equals(currentAccountDimension.UniqueName, StringComparison.Ordinal));
			}

			var okButton = new Button { Text = Properties.Resources.OkButtonText, DialogResult = DialogResult.OK, Dock = DockStyle.Right };
			var cancelButton = new Button { Text = Properties.Resources.CancelButtonText, DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
			var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
			buttons.Controls.Add(okButton);
			buttons.Controls.Add(cancelButton);

			// Docked controls are laid out from the last added to the first, so the fill list,
			// added first, gets only the space that the top label and the bottom panel leave.
			this.Controls.Add(this.dimensionsListBox);
			this.Controls.Add(label);
			this.Controls.Add(buttons);
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
		}

		/// <summary>
		/// The dimension chosen, or null when none is selected.
		/// </summary>
		public DimensionNameInformation DesignatedAccountDimension => this.dimensionsListBox.SelectedItem as DimensionNameInformation;
	}
}
