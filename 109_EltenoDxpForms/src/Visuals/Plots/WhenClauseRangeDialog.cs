using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Dialog that edits the start and end expressions of a WHEN clause on a table. Each expression
	/// is edited in the expression dialog; OK writes both to the clause in one transaction.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class WhenClauseRangeDialog : Form
	{
		private readonly DataManager dataManager;
		private readonly DataTable dataTable;
		private readonly WhenClause whenClause;
		private readonly TextBox startTextBox;
		private readonly TextBox endTextBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="WhenClauseRangeDialog"/> class with the
		/// clause's current start and end expressions.
		/// </summary>
		public WhenClauseRangeDialog(DataManager dataManager, DataTable dataTable, WhenClause whenClause)
		{
			Robustness.ValidateArgumentNotNull("whenClause", whenClause);
			this.dataManager = dataManager;
			this.dataTable = dataTable;
			this.whenClause = whenClause;

			this.Text = "WHEN";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var layout = new TableLayoutPanel { ColumnCount = 3, RowCount = 3, AutoSize = true, Padding = new Padding(8) };
			this.startTextBox = AddRow(layout, 0, "Start:", whenClause.Start.InputExpression, "...");
			this.endTextBox = AddRow(layout, 1, "End:", whenClause.End.InputExpression, Resources.WhenClauseRangeDialog_EditEndExpressionButtonText);

			var okButton = new Button { Text = "OK", DialogResult = DialogResult.None };
			okButton.Click += this.OkButtonClick;
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			layout.Controls.Add(okButton, 1, 2);
			layout.Controls.Add(cancelButton, 2, 2);
			this.Controls.Add(layout);
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
		}

		private TextBox AddRow(TableLayoutPanel layout, int row, string label, string expression, string buttonText)
		{
			layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
			var textBox = new TextBox { Text = expression ?? string.Empty, Width = 280, ReadOnly = true };
			layout.Controls.Add(textBox, 1, row);
			var button = new Button { Text = buttonText, AutoSize = true };
			button.Click += (sender, e) => this.EditExpression(textBox);
			layout.Controls.Add(button, 2, row);
			return textBox;
		}

		/// <summary>
		/// Edits the box's expression in the expression dialog; the box changes only on OK.
		/// </summary>
		private void EditExpression(TextBox textBox)
		{
			var expression = new WhenClauseExpression(this.dataTable) { Expression = textBox.Text };
			using (var dialog = new ExpressionDialog(Resources.EditExpressionDialogTitle, expression, this.dataManager))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					textBox.Text = expression.Expression;
				}
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			this.whenClause.Transactions.ExecuteTransaction(() =>
			{
				this.whenClause.Start.SetExpression(this.startTextBox.Text, this.dataTable);
				this.whenClause.End.SetExpression(this.endTextBox.Text, this.dataTable);
			});
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
