using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Dialog that edits the default subset of a visualization: the name it is shown under. An
	/// empty name lets the subset use its automatic name. OK writes the name; Cancel changes nothing.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EditVisualizationDefaultSelectionDialog : Form
	{
		private readonly DefaultVisualizationSubset subset;
		private readonly TextBox nameTextBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="EditVisualizationDefaultSelectionDialog"/> class.
		/// </summary>
		public EditVisualizationDefaultSelectionDialog(DefaultVisualizationSubset subset)
		{
			Robustness.ValidateArgumentNotNull("subset", subset);
			this.subset = subset;

			this.Text = subset.DisplayName;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

			var layout = new TableLayoutPanel { ColumnCount = 3, RowCount = 2, AutoSize = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
			this.nameTextBox = new TextBox { Text = subset.ManualDisplayName ?? string.Empty, Width = 260 };
			layout.Controls.Add(this.nameTextBox, 1, 0);
			layout.SetColumnSpan(this.nameTextBox, 2);
			var okButton = new Button { Text = "OK" };
			okButton.Click += this.OkButtonClick;
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			layout.Controls.Add(okButton, 1, 1);
			layout.Controls.Add(cancelButton, 2, 1);
			this.Controls.Add(layout);
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			this.subset.ManualDisplayName = this.nameTextBox.Text.Trim();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
