using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Dialog that edits a subset of a visualization limited by a custom WHERE clause: its name and
	/// its expression, edited in the expression dialog. OK writes both; Cancel changes nothing.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EditVisualizationWhereSelectionDialog : Form
	{
		private readonly WhereClauseVisualizationSubset subset;
		private readonly bool isEdit;
		private readonly TextBox nameTextBox;
		private readonly TextBox expressionTextBox;
		private readonly Button okButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditVisualizationWhereSelectionDialog"/> class.
		/// </summary>
		/// <param name="subset">The subset to edit.</param>
		/// <param name="isEdit">True when an existing subset is edited, false when a new one is set up.</param>
		public EditVisualizationWhereSelectionDialog(WhereClauseVisualizationSubset subset, bool isEdit)
		{
			Robustness.ValidateArgumentNotNull("subset", subset);
			this.subset = subset;
			this.isEdit = isEdit;

			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var layout = new TableLayoutPanel { ColumnCount = 3, RowCount = 3, AutoSize = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
			this.nameTextBox = new TextBox { Width = 280 };
			layout.Controls.Add(this.nameTextBox, 1, 0);
			layout.Controls.Add(new Label { Text = "Expression:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
			this.expressionTextBox = new TextBox { Width = 280, ReadOnly = true };
			layout.Controls.Add(this.expressionTextBox, 1, 1);
			var editButton = new Button { Text = "...", AutoSize = true };
			editButton.Click += this.EditButtonClick;
			layout.Controls.Add(editButton, 2, 1);
			this.okButton = new Button { Text = "OK" };
			this.okButton.Click += this.OkButtonClick;
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			layout.Controls.Add(this.okButton, 1, 2);
			layout.Controls.Add(cancelButton, 2, 2);
			this.Controls.Add(layout);
			this.AcceptButton = this.okButton;
			this.CancelButton = cancelButton;
		}

		/// <summary>
		/// Fills the controls from the subset.
		/// </summary>
		public void Init()
		{
			this.Text = this.isEdit ? this.subset.DisplayName : Resources.EditExpressionDialogTitle;
			this.nameTextBox.Text = this.subset.ManualDisplayName ?? string.Empty;
			this.expressionTextBox.Text = this.subset.WhereClauseExpression ?? string.Empty;
			this.UpdateOkButton();
		}

		private void EditButtonClick(object sender, EventArgs e)
		{
			Visualization visualization = this.subset.Context.GetAncestor<Visualization>();
			var expression = new WhereClauseExpression(visualization?.Data.DataTableReference) { Expression = this.expressionTextBox.Text };
			using (var dialog = new ExpressionDialog(Resources.EditExpressionDialogTitle, expression, this.subset, string.Empty))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.expressionTextBox.Text = expression.Expression;
					this.UpdateOkButton();
				}
			}
		}

		/// <summary>
		/// A subset without an expression limits nothing, so OK waits for one.
		/// </summary>
		private void UpdateOkButton()
		{
			this.okButton.Enabled = this.expressionTextBox.Text.Trim().Length > 0;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			this.subset.ManualDisplayName = this.nameTextBox.Text.Trim();
			this.subset.WhereClauseExpression = this.expressionTextBox.Text;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
