using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework
{
	/// <summary>
	/// Asks for the name and color of a new marking, or new ones for an existing marking. OK is
	/// refused while the name is empty or taken by another selection.
	/// </summary>
	internal class MarkingDialog : Form
	{
		/// <summary>
		/// Whether the dialog adds a marking or edits one.
		/// </summary>
		internal enum DialogMode
		{
			/// <summary>A new marking is named and colored.</summary>
			Add,
			/// <summary>An existing marking is renamed or recolored.</summary>
			Edit
		}

		private readonly string initialName;
		private readonly HashSet<string> takenNames;
		private readonly TextBox nameTextBox;
		private readonly Button colorButton;
		private readonly Button okButton;
		private readonly Color[] paletteColors;

		/// <summary>
		/// Names and colors a marking, starting from <paramref name="initialColor"/> and
		/// <paramref name="initialName"/>; the palette colors are offered in the color chooser and
		/// the <paramref name="takenNames"/> can not be chosen (the initial name can be kept).
		/// </summary>
		public MarkingDialog(DialogMode mode, Color initialColor, string initialName, IEnumerable<Color> paletteColors, IEnumerable<string> takenNames)
		{
			this.initialName = initialName;
			this.takenNames = new HashSet<string>(takenNames ?? Enumerable.Empty<string>(), StringComparer.CurrentCultureIgnoreCase);
			this.paletteColors = (paletteColors ?? Enumerable.Empty<Color>()).ToArray();

			Text = mode == DialogMode.Add ? Resources.MarkingDialogTitleAdd : Localization.Format(Resources.MarkingDialogTitleEditFormat, initialName);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(320, 120);

			var nameLabel = new Label { Text = "Name:", Location = new Point(12, 15), AutoSize = true };
			nameTextBox = new TextBox { Text = initialName, Location = new Point(70, 12), Width = 238 };
			var colorLabel = new Label { Text = "Color:", Location = new Point(12, 47), AutoSize = true };
			colorButton = new Button { Location = new Point(70, 42), Width = 60, BackColor = initialColor, FlatStyle = FlatStyle.Flat };
			okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 85), Width = 75 };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 85), Width = 75 };
			nameTextBox.TextChanged += delegate { UpdateOkButton(); };
			colorButton.Click += ColorButtonClick;
			Controls.AddRange(new Control[] { nameLabel, nameTextBox, colorLabel, colorButton, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			UpdateOkButton();
		}

		/// <summary>
		/// Gets the name entered.
		/// </summary>
		public string MarkingName
		{
			get { return nameTextBox.Text.Trim(); }
		}

		/// <summary>
		/// Gets the color chosen.
		/// </summary>
		public Color MarkingColor
		{
			get { return colorButton.BackColor; }
		}

		private void ColorButtonClick(object sender, EventArgs e)
		{
			using (var colorDialog = new ColorDialog())
			{
				colorDialog.Color = colorButton.BackColor;
				colorDialog.FullOpen = true;
				// ColorDialog takes its custom colors as BGR integers.
				colorDialog.CustomColors = paletteColors.Select(color => color.B << 16 | color.G << 8 | color.R).ToArray();
				if (colorDialog.ShowDialog(this) == DialogResult.OK)
				{
					colorButton.BackColor = colorDialog.Color;
				}
			}
		}

		private void UpdateOkButton()
		{
			string name = MarkingName;
			okButton.Enabled = name.Length > 0 && (name == initialName || !takenNames.Contains(name));
		}
	}
}
