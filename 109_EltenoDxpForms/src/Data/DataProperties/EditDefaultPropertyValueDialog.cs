using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.DataProperties
{
	/// <summary>
	/// Dialog where the user edits the default value and the description of a data property.
	/// The value text is parsed with the formatter of the property's data type on OK.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class EditDefaultPropertyValueDialog : Form
	{
		private readonly DataType dataType;
		private readonly bool allowEmptyValue;
		private readonly TextBox valueTextBox = new TextBox();
		private readonly TextBox descriptionTextBox = new TextBox();
		private object value;

		/// <summary>
		/// Creates the dialog.
		/// </summary>
		/// <param name="value">The current default value.</param>
		/// <param name="description">The current description.</param>
		/// <param name="formattedValue">The current default value as shown to the user.</param>
		/// <param name="dataType">The data type of the property.</param>
		/// <param name="allowEmptyValue">True if an empty text gives an empty (null) default value.</param>
		public EditDefaultPropertyValueDialog(object value, string description, string formattedValue, DataType dataType, bool allowEmptyValue)
		{
			this.value = value;
			this.dataType = dataType;
			this.allowEmptyValue = allowEmptyValue;

			Text = "Edit Default Value";
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 200);

			var valueLabel = new Label { Text = "Default value:", Location = new Point(8, 10), AutoSize = true };
			valueTextBox.Location = new Point(8, 28);
			valueTextBox.Size = new Size(344, 20);
			valueTextBox.Text = formattedValue ?? string.Empty;
			var descriptionLabel = new Label { Text = "Description:", Location = new Point(8, 58), AutoSize = true };
			descriptionTextBox.Location = new Point(8, 76);
			descriptionTextBox.Size = new Size(344, 80);
			descriptionTextBox.Multiline = true;
			descriptionTextBox.Text = description ?? string.Empty;
			var okButton = new Button { Text = "OK", Location = new Point(196, 168) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(277, 168) };
			okButton.Click += OkButtonClick;
			Controls.AddRange(new Control[] { valueLabel, valueTextBox, descriptionLabel, descriptionTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// The default value entered, valid after OK.
		/// </summary>
		public object Value => value;

		/// <summary>
		/// The description entered.
		/// </summary>
		public string Description => descriptionTextBox.Text;

		private void OkButtonClick(object sender, EventArgs e)
		{
			object parsed = null;
			if (valueTextBox.Text.Length == 0 && allowEmptyValue)
			{
				parsed = null;
			}
			else if (dataType == null || !dataType.Formatter.TryParse(valueTextBox.Text, out parsed))
			{
				MessageBox.Show(this, "The value is not valid for the data type of the property.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				valueTextBox.Select();
				return;
			}

			value = parsed;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
