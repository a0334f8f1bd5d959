/*
 * Builds a fixed-size property picker in code. The constructor fills a list box from the adapter's
 * GetProperties. The OK button, a double-click and the Enter key all run one handler, which passes
 * the selected property to TryApply. The form closes with OK only when TryApply succeeds;
 * otherwise a warning shows the adapter's message and the user can pick again. Cancel closes
 * through its own DialogResult without asking the adapter.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Lists the document properties that an adapter offers; on OK the property picked is handed
	/// to the adapter, and the dialog stays open with the adapter's message when it is refused.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SelectSinglePropertyDialog : Form
	{
		/// <summary>
		/// Supplies the list once, in the constructor, and judges every pick; the dialog keeps no
		/// other state.
		/// </summary>
		private readonly SelectSinglePropertyDialogAdapter adapter;
		private readonly ListBox propertiesListBox;
		private readonly Button okButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectSinglePropertyDialog"/> class.
		/// </summary>
		public SelectSinglePropertyDialog(SelectSinglePropertyDialogAdapter adapter)
		{
			this.adapter = adapter;
			this.Text = "Select Property";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(300, 290);

			Label label = new Label { Text = "Document properties:", Left = 12, Top = 12, AutoSize = true };
			// DisplayMember shows each row by its Name while the row itself stays the
			// IDataProperty that the handler reads back.
			this.propertiesListBox = new ListBox { Left = 12, Top = 32, Width = 276, Height = 214, DisplayMember = "Name" };
			foreach (IDataProperty property in adapter.GetProperties())
			{
				this.propertiesListBox.Items.Add(property);
			}

			// OK starts disabled and has no DialogResult, so a click reaches the handler but never
			// closes the form by itself.
			this.okButton = new Button { Text = "OK", Left = 132, Top = 256, Width = 75, Enabled = false };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 213, Top = 256, Width = 75 };
			this.propertiesListBox.SelectedIndexChanged += (sender, e) => this.okButton.Enabled = this.propertiesListBox.SelectedItem != null;
			this.propertiesListBox.DoubleClick += OkButtonClick;
			this.okButton.Click += OkButtonClick;
			this.Controls.AddRange(new Control[] { label, this.propertiesListBox, this.okButton, cancelButton });
			this.AcceptButton = this.okButton;
			this.CancelButton = cancelButton;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			IDataProperty property = this.propertiesListBox.SelectedItem as IDataProperty;
			if (property == null)
			{
				return;
			}

			if (this.adapter.TryApply(property, out string errorMessage))
			{
				this.DialogResult = DialogResult.OK;
				Close();
			}
			else
			{
				MessageBox.Show(this, errorMessage, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
