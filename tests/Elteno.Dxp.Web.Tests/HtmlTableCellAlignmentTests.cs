using Elteno.Dxp.Web.HtmlControls;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The alignment a table cell renders, as the placeholder of a visual without a view uses it.
	/// </summary>
	public class HtmlTableCellAlignmentTests
	{
		[Fact]
		public void ACellAlignedToTheCentreRendersTheTextAlignStyle()
		{
			var cell = new HtmlTableCell { Align = "center", VAlign = "middle" };

			var html = cell.GenerateHtml();

			Assert.Contains("style=\"text-align:center;vertical-align:middle;\"", html);
			Assert.Equal("center", cell.Align);
		}
	}
}
