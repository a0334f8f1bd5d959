using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The gradient panel's background painted as a layout leaves it, collapsed to no height.
	/// </summary>
	public class GradientPanelPaintTests
	{
		[Fact]
		public void CollapsedPanelPaintsItsBackground()
		{
			using (var panel = new GradientPanel { Size = new Size(120, 0) })
			using (var bitmap = new Bitmap(120, 10))
			using (var graphics = Graphics.FromImage(bitmap))
			{
				MethodInfo paintBackground = typeof(GradientPanel).GetMethod("OnPaintBackground", BindingFlags.Instance | BindingFlags.NonPublic);
				var exception = Record.Exception(() => paintBackground.Invoke(panel, new object[] { new PaintEventArgs(graphics, new Rectangle(0, 0, 120, 10)) }));
				Assert.Null(exception);
			}
		}
	}
}
