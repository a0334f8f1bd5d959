using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Asks for the alpha level of the comparison circles of a box plot: a number greater than 0
	/// and less than 1.
	/// </summary>
	internal sealed class AlphaLevelDialog : Form
	{
		private readonly TextBox alphaTextBox = new TextBox();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();

		/// <summary>
		/// Creates the dialog showing <paramref name="alphaLevel"/>.
		/// </summary>
		public AlphaLevelDialog(double alphaLevel)
		{
			AlphaLevel = alphaLevel;
			Text = "Alpha Level";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(260, 80);
			var label = new Label { Text = "Alpha level:", Location = new Point(10, 14), AutoSize = true };
			alphaTextBox.Location = new Point(90, 10);
			alphaTextBox.Width = 158;
			alphaTextBox.Text = alphaLevel.ToString(CultureInfo.CurrentCulture);
			alphaTextBox.TextChanged += delegate { okButton.Enabled = TryParse(alphaTextBox.Text, out _); };
			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new Point(92, 45);
			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new Point(173, 45);
			Controls.AddRange(new Control[] { label, alphaTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Gets the alpha level entered; it is set when the dialog closes with OK.
		/// </summary>
		public double AlphaLevel { get; private set; }

		/// <inheritdoc />
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (DialogResult == DialogResult.OK && TryParse(alphaTextBox.Text, out double value))
			{
				AlphaLevel = value;
			}
		}

		private static bool TryParse(string text, out double value)
		{
			return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value) && value > 0 && value < 1;
		}
	}
}
