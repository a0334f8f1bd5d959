using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Dialog where the user changes the data type of a column. OK changes the column's data
	/// type; the caller holds the transaction and commits it on OK.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ChangeDataTypeSettingsDialog : Form
	{
		private readonly DataColumn column;
		private readonly ComboBox dataTypeComboBox = new ComboBox();

		/// <summary>
		/// Creates the dialog for the column, showing its current data type.
		/// </summary>
		public ChangeDataTypeSettingsDialog(DataColumn column)
		{
			this.column = column;

			Text = "Change Data Type";
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 110);

			var columnLabel = new Label { Text = "Column: " + column.Name, Location = new Point(8, 10), AutoSize = true };
			var typeLabel = new Label { Text = "Data type:", Location = new Point(8, 40), AutoSize = true };
			dataTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			dataTypeComboBox.Location = new Point(90, 36);
			dataTypeComboBox.Size = new Size(222, 21);
			foreach (DataType dataType in DataType.AvailableDataTypesInDisplayOrder)
			{
				int index = dataTypeComboBox.Items.Add(dataType);
				if (dataType == column.DataType)
				{
					dataTypeComboBox.SelectedIndex = index;
				}
			}

			var okButton = new Button { Text = "OK", Location = new Point(156, 78) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(237, 78) };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { columnLabel, typeLabel, dataTypeComboBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// The data type chosen in the dialog.
		/// </summary>
		public DataType SelectedDataType => dataTypeComboBox.SelectedItem as DataType;

		private void OkButtonClick(object sender, EventArgs e)
		{
			DataType newDataType = SelectedDataType;
			if (newDataType != null && newDataType != column.DataType)
			{
				try
				{
					column.Context.GetService<ProgressService>().ExecuteWithProgress(Text, column.Name, () => column.ChangeDataType(newDataType));
				}
				catch (CanceledException)
				{
					return;
				}
			}

			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
