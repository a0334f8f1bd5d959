using System.Drawing;
using Elteno.Dxp.Forms.Portfolio.Controls;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The range a shift-click selects in the portfolio's multi-select tree.
	/// </summary>
	public class PortfolioTreeRangeSelectionTests
	{
		/// <summary>
		/// The shift anchor was a child of a list that has since been collapsed, so the scan of
		/// visible rows never meets it: only the clicked node is taken, not every row below it.
		/// </summary>
		[Fact]
		public void RangeToAnAnchorHiddenInACollapsedListHoldsOnlyTheClickedNode()
		{
			using (var tree = new MultiSelectTreeView { Size = new Size(300, 300) })
			{
				var first = tree.Nodes.Add("First");
				var second = tree.Nodes.Add("Second");
				var hiddenChild = second.Nodes.Add("Hidden child");
				tree.Nodes.Add("Third");
				tree.Nodes.Add("Fourth");
				second.Collapse();

				Assert.Equal(new[] { first }, tree.GetVisibleNodesBetween(hiddenChild, first));
			}
		}
	}
}
