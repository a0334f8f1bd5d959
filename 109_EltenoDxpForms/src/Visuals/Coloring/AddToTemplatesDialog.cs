using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;

	/// <summary>
	/// Asks for a name and adds a copy of a coloring to the color scheme templates of the
	/// document, so other visualizations can use it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AddToTemplatesDialog : Form
	{
		private readonly TextBox nameTextBox;
		private Coloring coloring;

		/// <summary>
		/// Initializes a new instance of the <see cref="AddToTemplatesDialog"/> class.
		/// </summary>
		public AddToTemplatesDialog()
		{
			this.Text = "Add to Document Color Schemes";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(320, 96);

			Label nameLabel = new Label { Text = "Color scheme name:", Left = 12, Top = 12, AutoSize = true };
			this.nameTextBox = new TextBox { Left = 12, Top = 32, Width = 296 };
			Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 152, Top = 62, Width = 75 };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 233, Top = 62, Width = 75 };
			okButton.Click += OkButton_Click;
			this.nameTextBox.TextChanged += (sender, e) => okButton.Enabled = this.nameTextBox.Text.Trim().Length > 0;
			this.Controls.AddRange(new Control[] { nameLabel, this.nameTextBox, okButton, cancelButton });
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
		}

		/// <summary>
		/// Sets the coloring to add; its name is offered as the template name.
		/// </summary>
		public void Initialize(Coloring coloring)
		{
			this.coloring = coloring;
			this.nameTextBox.Text = coloring != null ? coloring.DisplayName : string.Empty;
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			ColoringTemplateCollection templates = this.coloring?.Context.GetService<ColoringTemplateCollection>();
			if (templates == null)
			{
				return;
			}

			string name = this.nameTextBox.Text.Trim();
			templates.Transactions.ExecuteTransaction(() => templates.AddCopy(this.coloring, name));
		}
	}
}
