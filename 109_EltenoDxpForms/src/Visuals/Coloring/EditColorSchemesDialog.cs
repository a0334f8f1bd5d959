using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

	/// <summary>
	/// Lists the color schemes kept in the document and lets the user remove them. The removals
	/// are made on the collection at once; the caller keeps them on OK and undoes them otherwise.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class EditColorSchemesDialog : Form
	{
		private readonly ColoringTemplateCollection collection;
		private readonly ListBox schemesListBox;
		private readonly Button removeButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditColorSchemesDialog"/> class.
		/// </summary>
		public EditColorSchemesDialog(ColoringTemplateCollection collection)
		{
			this.collection = collection;
			this.Text = "Document Color Schemes";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(320, 280);

			this.schemesListBox = new ListBox { Left = 12, Top = 12, Width = 210, Height = 256, SelectionMode = SelectionMode.MultiExtended };
			this.removeButton = new Button { Text = "Remove", Left = 233, Top = 12, Width = 75, Enabled = false };
			Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 233, Top = 216, Width = 75 };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 233, Top = 245, Width = 75 };
			this.schemesListBox.SelectedIndexChanged += (sender, e) => this.removeButton.Enabled = this.schemesListBox.SelectedIndices.Count > 0;
			this.removeButton.Click += RemoveButtonClick;
			this.Controls.AddRange(new Control[] { this.schemesListBox, this.removeButton, okButton, cancelButton });
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
			FillList();
		}

		private void FillList()
		{
			this.schemesListBox.BeginUpdate();
			this.schemesListBox.Items.Clear();
			foreach (Coloring coloring in this.collection)
			{
				this.schemesListBox.Items.Add(coloring.DisplayName);
			}

			this.schemesListBox.EndUpdate();
			this.removeButton.Enabled = false;
		}

		private void RemoveButtonClick(object sender, EventArgs e)
		{
			// Removed from the highest index down, so the lower indices stay valid.
			int[] indices = new int[this.schemesListBox.SelectedIndices.Count];
			this.schemesListBox.SelectedIndices.CopyTo(indices, 0);
			Array.Sort(indices);
			for (int i = indices.Length - 1; i >= 0; i--)
			{
				this.collection.RemoveAt(indices[i]);
			}

			FillList();
		}
	}
}
