/*
 * Collects the fields of a new procedure result column and exposes them as a ProcedureResultColumn
 * after OK. The OK button stays disabled until the trimmed name and source name are both non-empty
 * and the source name is not in the given collection. Every text change in either box re-runs that
 * check through UpdateOkButton.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Asks for a new result column of a procedure: its name, the name of the column in the
	/// procedure's result (which must not be taken yet), its data type and a description.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ProcedureResultColumnDialog : Form
	{
		private readonly ICollection<string> existingNames;
		private readonly TextBox nameTextBox = new TextBox();
		private readonly TextBox sourceNameTextBox = new TextBox();
		private readonly ComboBox dataTypeComboBox = new ComboBox();
		private readonly TextBox descriptionTextBox = new TextBox();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog; a source name among <paramref name="existingNames"/> is refused.
		/// </summary>
		public ProcedureResultColumnDialog(ICollection<string> existingNames)
		{
			Robustness.ValidateArgumentNotNull("existingNames", existingNames);
			this.existingNames = existingNames;
			InitializeComponent();
			// Every enum value except Undefined becomes a choice. The list starts on String, so
			// SelectedItem has a value when ResultColumn casts it.
			foreach (ColumnElementDataType dataType in Enum.GetValues(typeof(ColumnElementDataType)))
			{
				if (dataType != ColumnElementDataType.Undefined)
				{
					dataTypeComboBox.Items.Add(dataType);
				}
			}
			dataTypeComboBox.SelectedItem = ColumnElementDataType.String;
			// Runs once here so that OK starts disabled while both boxes are still empty.
			UpdateOkButton();
		}

		/// <summary>
		/// Gets the result column as entered; valid after the dialog closed with OK.
		/// </summary>
		public ProcedureResultColumn ResultColumn
		{
			get
			{
				// Name and source name are trimmed, but the description is kept exactly as typed.
				return new ProcedureResultColumn(nameTextBox.Text.Trim(), descriptionTextBox.Text, (ColumnElementDataType)dataTypeComboBox.SelectedItem, sourceNameTextBox.Text.Trim());
			}
		}

		private void UpdateOkButton()
		{
			string sourceName = sourceNameTextBox.Text.Trim();
			// Only the trimmed source name is compared, so " ID " is checked as "ID". Contains
			// uses the collection's own comparer, so whether case matters depends on that
			// collection.
			okButton.Enabled = nameTextBox.Text.Trim().Length > 0 && sourceName.Length > 0 && !existingNames.Contains(sourceName);
		}

		private void InitializeComponent()
		{
			SuspendLayout();

			var layout = new TableLayoutPanel();
			layout.ColumnCount = 2;
			layout.RowCount = 4;
			layout.Location = new System.Drawing.Point(12, 12);
			layout.Size = new System.Drawing.Size(360, 130);
			layout.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			AddRow(layout, 0, "Name:", nameTextBox);
			AddRow(layout, 1, "Source name:", sourceNameTextBox);
			AddRow(layout, 2, "Data type:", dataTypeComboBox);
			AddRow(layout, 3, "Description:", descriptionTextBox);
			dataTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			nameTextBox.TextChanged += (sender, e) => UpdateOkButton();
			sourceNameTextBox.TextChanged += (sender, e) => UpdateOkButton();

			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new System.Drawing.Point(216, 152);
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(297, 152);
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Text = "New Result Column";
			ClientSize = new System.Drawing.Size(384, 187);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { layout, okButton, cancelButton });

			ResumeLayout(false);
		}

		private static void AddRow(TableLayoutPanel layout, int row, string label, Control control)
		{
			layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
			control.Dock = DockStyle.Fill;
			layout.Controls.Add(control, 1, row);
		}
	}
}
