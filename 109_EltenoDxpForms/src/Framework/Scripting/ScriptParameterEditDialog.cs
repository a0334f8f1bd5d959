using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework.Scripting
{
	/// <summary>
	/// Adds or edits one parameter of a script: its name, type, description and the value the
	/// script is run with.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ScriptParameterEditDialog : Form
	{
		private static readonly ScriptParameterType[] ParameterTypes =
		{
			ScriptParameterType.String, ScriptParameterType.Integer, ScriptParameterType.LongInteger,
			ScriptParameterType.Real, ScriptParameterType.SingleReal, ScriptParameterType.Currency,
			ScriptParameterType.Boolean, ScriptParameterType.Date, ScriptParameterType.DateTime,
			ScriptParameterType.Time, ScriptParameterType.TimeSpan, ScriptParameterType.DataTable,
			ScriptParameterType.Page, ScriptParameterType.Visualization
		};

		private readonly TextBox nameTextBox;

		private readonly ComboBox typeComboBox;

		private readonly TextBox descriptionTextBox;

		private readonly ScriptArgumentValueControl valueControl;

		private readonly Button okButton;

		/// <summary>
		/// Opens the dialog for a new parameter, named after the text selected in the script.
		/// </summary>
		public ScriptParameterEditDialog(ScriptManager scriptManager, ScriptLanguage scriptLanguage, string expression)
			: this(scriptManager, scriptLanguage, expression, ScriptParameterType.String, string.Empty, null)
		{
		}

		/// <summary>
		/// Opens the dialog on an existing parameter and its value.
		/// </summary>
		public ScriptParameterEditDialog(ScriptManager scriptManager, ScriptLanguage scriptLanguage, ScriptParameter oldParameter, object oldValue)
			: this(scriptManager, scriptLanguage, oldParameter.Name, oldParameter.Type, oldParameter.Description, oldValue)
		{
		}

		private ScriptParameterEditDialog(ScriptManager scriptManager, ScriptLanguage scriptLanguage, string name, ScriptParameterType type, string description, object value)
		{
			Text = "Script Parameter";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(420, 330);

			nameTextBox = new TextBox { Left = 110, Top = 12, Width = 298, Text = name ?? string.Empty };
			typeComboBox = new ComboBox { Left = 110, Top = 42, Width = 298, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "DisplayName" };
			typeComboBox.Items.AddRange(ParameterTypes);
			typeComboBox.SelectedItem = type;
			descriptionTextBox = new TextBox { Left = 110, Top = 72, Width = 298, Height = 50, Multiline = true, Text = description ?? string.Empty };
			valueControl = new ScriptArgumentValueControl(scriptManager, scriptLanguage, type, value) { Left = 12, Top = 130, Width = 396, Height = 150 };
			okButton = new Button { Text = "OK", Left = 252, Top = 292, DialogResult = DialogResult.OK };
			var cancelButton = new Button { Text = "Cancel", Left = 333, Top = 292, DialogResult = DialogResult.Cancel };

			nameTextBox.TextChanged += (sender, e) => UpdateOkButton();
			typeComboBox.SelectedIndexChanged += (sender, e) =>
			{
				// Another type keeps no value of the old type.
				if (typeComboBox.SelectedItem is ScriptParameterType selectedType && selectedType != valueControl.ScriptParameterType)
				{
					valueControl.SetTypeAndValue(selectedType, null);
				}
				UpdateOkButton();
			};
			valueControl.ConfigurationChanged += (sender, e) => UpdateOkButton();

			Controls.AddRange(new Control[]
			{
				new Label { Text = "Name:", Left = 12, Top = 15, AutoSize = true }, nameTextBox,
				new Label { Text = "Type:", Left = 12, Top = 45, AutoSize = true }, typeComboBox,
				new Label { Text = "Description:", Left = 12, Top = 75, AutoSize = true }, descriptionTextBox,
				valueControl, okButton, cancelButton
			});
			AcceptButton = okButton;
			CancelButton = cancelButton;
			UpdateOkButton();
		}

		/// <summary>
		/// Makes the parameter as entered, and gives the value chosen for it.
		/// </summary>
		public ScriptParameter CreateNewScriptParameter(out object value)
		{
			value = valueControl.ArgumentValue;
			return new ScriptParameter(nameTextBox.Text.Trim(), valueControl.ScriptParameterType, descriptionTextBox.Text);
		}

		private void UpdateOkButton()
		{
			// A parameter needs a name and a type.
			okButton.Enabled = nameTextBox.Text.Trim().Length > 0 && typeComboBox.SelectedItem != null;
		}
	}
}
