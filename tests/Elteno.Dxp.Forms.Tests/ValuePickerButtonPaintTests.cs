using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The value picker button of the coloring rules, repainted in part.
	/// </summary>
	public class ValuePickerButtonPaintTests
	{
		private sealed class PaintedButton : ValuePickerButton
		{
			public void Paint(PaintEventArgs e)
			{
				OnPaint(e);
			}
		}

		/// <summary>
		/// A window moved off the middle of the button repaints only that area: no white line is
		/// drawn at the edge of that area, inside the button.
		/// </summary>
		[Fact]
		public void PartialRepaint_DrawsNoFrameInsideTheButton()
		{
			using (var button = new PaintedButton { Size = new Size(60, 40), BackColor = Color.Gray, UseVisualStyleBackColor = false })
			using (var bitmap = new Bitmap(60, 40))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				var area = new Rectangle(20, 10, 20, 20);
				graphics.SetClip(area);
				button.Paint(new PaintEventArgs(graphics, area));

				Assert.Equal(bitmap.GetPixel(30, 20).ToArgb(), bitmap.GetPixel(20, 20).ToArgb());
				Assert.NotEqual(Color.White.ToArgb(), bitmap.GetPixel(20, 20).ToArgb());
			}
		}
	}
}
