using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using DataTable = Elteno.Dxp.Data.DataTable;

namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Asks which table of a table group a details visualization is to be based on. The tables of
	/// the group of the given table are listed, that table selected first; OK hands back the
	/// table chosen in <see cref="DataTable"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DetailsVisualizationDialog : Form
	{
		private readonly ListBox tablesListBox;

		/// <summary>
		/// Creates the dialog for the table group of <paramref name="dataTable"/>.
		/// </summary>
		public DetailsVisualizationDialog(DataTable dataTable)
		{
			Text = "Details Visualization";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 240);

			var label = new Label { Text = "Data table:", Location = new Point(12, 12), AutoSize = true };
			tablesListBox = new ListBox { Location = new Point(12, 32), Size = new Size(296, 160), DisplayMember = "Name" };
			DataTableCollection tables = dataTable.Context.GetService<DataManager>().Tables;
			foreach (Guid id in dataTable.TableGroup.TableIdentifiers)
			{
				DataTable table;
				if (tables.TryGetValue(id, out table))
				{
					tablesListBox.Items.Add(table);
				}
			}
			tablesListBox.SelectedItem = tablesListBox.Items.Cast<DataTable>().FirstOrDefault(table => table.Equals(dataTable));

			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 205), Width = 75 };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 205), Width = 75 };
			tablesListBox.SelectedIndexChanged += delegate { okButton.Enabled = tablesListBox.SelectedItem != null; };
			tablesListBox.DoubleClick += delegate
			{
				if (tablesListBox.SelectedItem != null)
				{
					DialogResult = DialogResult.OK;
				}
			};
			okButton.Enabled = tablesListBox.SelectedItem != null;

			Controls.AddRange(new Control[] { label, tablesListBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Gets the table chosen.
		/// </summary>
		public DataTable DataTable
		{
			get { return (DataTable)tablesListBox.SelectedItem; }
		}
	}
}
