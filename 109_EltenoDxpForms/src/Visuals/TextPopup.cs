/*
 * Borderless, non-selectable popup owned by a form, showing one line of text just above the
 * owner's top edge. ShowText hides it for empty text. Otherwise it resizes the popup to the
 * measured text when the text changed, centers it on the given x coordinate, and shows it. OnPaint
 * draws the text stored in the form's Text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	internal class TextPopup : Form
	{
		private const int TextMargin = 4;

		public TextPopup(Form parent)
			: this()
		{
			parent.AddOwnedForm(this);

			// Show uses Owner, which AddOwnedForm has just set.
			Show(Owner);
			Hide();
		}

		private TextPopup()
		{
			SetStyle(ControlStyles.Selectable, false);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.None;
			ControlBox = false;
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			SizeGripStyle = SizeGripStyle.Hide;
		}

		public void ShowText(string text, int horizontalCenter)
		{
			if (string.IsNullOrEmpty(text))
			{
				Hide();
				return;
			}

			#region Resize the ToolTip to match its contents

			if (Text != text)
			{
				Text = text;

				using (Bitmap B = new Bitmap(1, 1))
				using (Graphics G = Graphics.FromImage(B))
				{
					SizeF size = G.MeasureString(text, Font);
					// Example: a measured size of 50.2 by 13.1 gives 51 + 8 = 59 by 14 + 8 = 22
					// pixels.
					Size = new Size((int)Math.Ceiling(size.Width) + (TextMargin * 2), (int)Math.Ceiling(size.Height) + (TextMargin * 2));
				}
			}

			#endregion

			#region Position the tooltip right above the screen tip

			var x = horizontalCenter - (Width / 2);
			// Subtracting Height - 1 makes the popup's bottom row overlap the owner's top row by
			// one pixel.
			var y = Owner.Bounds.Top - (Height - 1);
			Location = new Point(x, y);
			Bounds = DropTargetsPopup.GetCenterBounds(new Rectangle(Location, Size), Size);

			Invalidate();

			if (!Visible)
			{
				Show(Owner);
			}

			#endregion
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (! this.CanPaintDocumentModel())
			{
				return;
			}

			e.Graphics.Clear(Color.White);

			e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
			e.Graphics.DrawString(Text, Font, Brushes.Black, TextMargin, TextMargin);
		}
	}
}
