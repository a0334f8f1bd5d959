using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	/// <summary>
	/// Asks how a categorical color scheme is applied to a coloring that already has categories:
	/// its colors taken as a palette in order, or its colors matched to the categories by value.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CategoricalColoringImportMethodDialog : Form
	{
		private readonly RadioButton paletteRadioButton;

		/// <summary>
		/// Initializes a new instance of the <see cref="CategoricalColoringImportMethodDialog"/> class.
		/// </summary>
		public CategoricalColoringImportMethodDialog()
		{
			this.Text = "Apply Color Scheme";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new System.Drawing.Size(340, 120);

			RadioButton matchRadioButton = new RadioButton { Text = "Match the colors to the categories by value", Left = 12, Top = 12, Width = 316, Checked = true };
			this.paletteRadioButton = new RadioButton { Text = "Use the colors as a palette, in order", Left = 12, Top = 40, Width = 316 };
			Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 172, Top = 84, Width = 75 };
			Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 253, Top = 84, Width = 75 };
			this.Controls.AddRange(new Control[] { matchRadioButton, this.paletteRadioButton, okButton, cancelButton });
			this.AcceptButton = okButton;
			this.CancelButton = cancelButton;
		}

		/// <summary>
		/// Gets a value indicating whether the user chose to import the scheme as a palette.
		/// </summary>
		public bool ImportAsPalette
		{
			get { return this.paletteRadioButton.Checked; }
		}
	}
}
