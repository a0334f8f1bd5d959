/*
 * Gives a column's display value settings their own editing dialog. The constructor copies the
 * current expression and sort mode into a text box and two radio buttons. Apply writes both back
 * to the column. Apply catches expression, not-supported and argument exceptions, shows their
 * message in a warning box and returns false, so the user can correct the input without losing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{
	/// <summary>
	/// Dialog where the user sets the display values of a column: the expression that gives the
	/// label shown for each value, and whether values sort by label or by value. Apply and OK
	/// write the settings to the column, each in a transaction of its own.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class EditDisplayValuesSettingsDialog : Form
	{
		private readonly DataColumn column;
		private readonly TextBox expressionTextBox = new TextBox();
		private readonly RadioButton sortByLabelRadioButton = new RadioButton { Text = "Sort by display value", AutoSize = true };
		private readonly RadioButton sortByValueRadioButton = new RadioButton { Text = "Sort by data value", AutoSize = true };

		/// <summary>
		/// Creates the dialog showing the display value settings of the column.
		/// </summary>
		public EditDisplayValuesSettingsDialog(DataColumn column)
		{
			this.column = column;
			Text = "Display Values: " + column.Name;
			ShowInTaskbar = false;
			MinimizeBox = false;
			// With a manual start position, the form opens at whatever Location the caller sets
			// before showing it.
			StartPosition = FormStartPosition.Manual;
			ClientSize = new Size(440, 200);

			var expressionLabel = new Label { Text = "Display value expression (empty to show the values):", Location = new Point(8, 8), AutoSize = true };
			expressionTextBox.Location = new Point(8, 28);
			expressionTextBox.Size = new Size(424, 60);
			expressionTextBox.Multiline = true;
			expressionTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			expressionTextBox.Text = column.DisplayValueSettings.Expression;
			sortByLabelRadioButton.Location = new Point(8, 100);
			sortByValueRadioButton.Location = new Point(8, 124);
			// Only the DisplayValues mode checks the label button; every other sort mode shows as
			// sort by value, and Apply then writes DataValues for it.
			sortByLabelRadioButton.Checked = column.DisplayValueSettings.SortMode == DisplayValueSortMode.DisplayValues;
			sortByValueRadioButton.Checked = !sortByLabelRadioButton.Checked;

			var okButton = new Button { Text = "OK", Location = new Point(196, 166), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var applyButton = new Button { Text = "Apply", Location = new Point(277, 166), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			var closeButton = new Button { Text = "Close", Location = new Point(358, 166), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			okButton.Click += delegate
			{
				// OK closes only when Apply succeeds; after a failure the dialog stays open with
				// the text the user typed.
				if (Apply())
				{
					Close();
				}
			};
			// The result is dropped here because a failed Apply has already shown its message.
			applyButton.Click += delegate { Apply(); };
			closeButton.Click += delegate { Close(); };
			Controls.AddRange(new Control[] { expressionLabel, expressionTextBox, sortByLabelRadioButton, sortByValueRadioButton, okButton, applyButton, closeButton });
			AcceptButton = okButton;
			// Escape runs the Close button, which writes nothing beyond what an earlier Apply
			// already wrote.
			CancelButton = closeButton;
		}

		private bool Apply()
		{
			try
			{
				// Both setters run inside one transaction call, so the expression and the sort
				// mode are written together as a single step.
				column.Transactions.ExecuteTransaction(() =>
				{
					column.DisplayValueSettings.Expression = expressionTextBox.Text;
					column.DisplayValueSettings.SortMode = sortByLabelRadioButton.Checked ? DisplayValueSortMode.DisplayValues : DisplayValueSortMode.DataValues;
				});
				return true;
			}
			catch (Exception ex) when (ex is Elteno.Dxp.Data.Exceptions.ExpressionException || ex is NotSupportedException || ex is ArgumentException)
			{
				// Exceptions of any other kind are not caught and leave the button handler.
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
		}
	}
}
