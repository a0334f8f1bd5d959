using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The hierarchy slider above an axis selector's drop-down button, clicked with the mouse.
	/// </summary>
	public class DropDownButtonSliderTests
	{
		/// <summary>
		/// A hierarchy of one level: a click on the slider strip right of the thumb stays on that
		/// level, so the slider stays shown and no level change is reported.
		/// </summary>
		[Fact]
		public void ClickPastTheLastLevelKeepsTheLevel()
		{
			using (var owner = new Control())
			using (var bitmap = new Bitmap(200, 30))
			using (var graphics = Graphics.FromImage(bitmap))
			{
				var host = new DropDownButtonHost(owner);
				var button = new DropDownButton { Text = "Year", Bounds = new Rectangle(0, 0, 200, 30), DisplaySlider = true };
				host.AddItem(button);
				button.DisplayHierarchySlider(new[] { "Year" }, 0);
				int changes = 0;
				button.SliderPositionChanged += delegate { changes++; };
				// Painting lays out the slider strip (x 4 to 173, y 3 to 7) with the thumb at x 4.
				host.Paint(graphics);

				host.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 100, 5, 0));

				Assert.Equal(0, button.SliderPosition);
				Assert.Equal(0, changes);
			}
		}
	}
}
