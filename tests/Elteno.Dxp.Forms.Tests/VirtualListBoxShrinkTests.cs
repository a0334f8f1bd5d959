using Elteno.Dxp.Forms.Visuals;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The virtual list box scrolled down, when its list gets shorter.
	/// </summary>
	public class VirtualListBoxShrinkTests
	{
		/// <summary>
		/// A list of 100 scrolled to its end and then cut to 50 shows its last rows, not rows past
		/// its end.
		/// </summary>
		[Fact]
		public void ScrolledDown_ListShrinks_TopIndexStaysInTheList()
		{
			using (var core = new VirtualListBoxCore())
			{
				core.Height = 2 + 10 * core.ItemHeight;
				Assert.Equal(10, core.VisibleRows);
				core.VirtualListSize = 100;
				core.TopIndex = 90;
				Assert.Equal(90, core.TopIndex);

				core.VirtualListSize = 50;
				Assert.Equal(40, core.TopIndex);
			}
		}
	}
}
