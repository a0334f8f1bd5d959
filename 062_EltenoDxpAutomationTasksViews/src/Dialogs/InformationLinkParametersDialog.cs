using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Tasks.Tasks;

namespace Elteno.Dxp.Automation.Tasks.Views.Dialogs
{
	/// <summary>
	/// Edits one information link parameter of a replace data table task: its expression and its
	/// values, one a line. The values keep the type of the parameter's first value. On OK the
	/// parameter is changed in place.
	/// </summary>
	internal class InformationLinkParametersDialog : Form
	{
		private readonly ReplaceDataTable.InformationLinkParameter parameter;
		private readonly TextBox expressionTextBox;
		private readonly TextBox valuesTextBox;

		public InformationLinkParametersDialog(ReplaceDataTable.InformationLinkParameter parameter, bool showGuidFields, string facetName)
		{
			this.parameter = parameter;

			Text = facetName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(400, showGuidFields ? 300 : 270);

			int top = 12;
			var controls = new List<Control>();
			if (showGuidFields)
			{
				controls.Add(new Label { Text = "Column id: " + parameter.ColumnId + "   Parameter id: " + (parameter.ParameterId ?? string.Empty), Left = 12, Top = top, Width = 376 });
				top += 28;
			}

			controls.Add(new Label { Text = "Expression:", Left = 12, Top = top + 3, Width = 80 });
			expressionTextBox = new TextBox { Left = 95, Top = top, Width = 293, Text = parameter.Expression ?? string.Empty, Name = "expressionTextBox" };
			controls.Add(expressionTextBox);
			top += 32;
			controls.Add(new Label { Text = "Values (one a line):", Left = 12, Top = top, Width = 376 });
			valuesTextBox = new TextBox
			{
				Left = 12, Top = top + 20, Width = 376, Height = 150, Multiline = true, ScrollBars = ScrollBars.Vertical, Name = "valuesTextBox",
				Text = string.Join(Environment.NewLine, (parameter.Values ?? new List<object>()).Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))
			};
			controls.Add(valuesTextBox);
			var okButton = new Button { Text = "OK", Left = 232, Top = ClientSize.Height - 35, Width = 75, Name = "okButton" };
			var cancelButton = new Button { Text = "Cancel", Left = 313, Top = ClientSize.Height - 35, Width = 75, DialogResult = DialogResult.Cancel };
			okButton.Click += OkButtonClick;
			controls.Add(okButton);
			controls.Add(cancelButton);
			Controls.AddRange(controls.ToArray());
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			Type valueType = parameter.Values?.FirstOrDefault(v => v != null)?.GetType() ?? typeof(string);
			var values = new List<object>();
			try
			{
				foreach (string line in valuesTextBox.Lines.Where(l => l.Length > 0))
				{
					values.Add(valueType == typeof(string) ? line : Convert.ChangeType(line, valueType, CultureInfo.InvariantCulture));
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			parameter.Expression = expressionTextBox.Text;
			parameter.Values = values;
			DialogResult = DialogResult.OK;
		}
	}
}
