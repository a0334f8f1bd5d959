using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A legend item shows at most the legend's number of values per item, then "...".
	/// </summary>
	public class LegendSubItemTests
	{
		private static IList<Box> CreateSubItems(Box group, int count)
		{
			return Enumerable.Range(0, count).Select(i => (Box)new TextValueBox(ContainmentModel.SubItem, group, "Value " + i)).ToList();
		}

		[Fact]
		public void TruncateSubItems_KeepsTheMaximumAndAddsAnEllipsis()
		{
			var group = new Box(ContainmentModel.SubItemGroup, (Box)null);

			// Far more items than the limit, as a legend of sizes or fitted curves gives.
			IList<Box> truncated = LegendItem.TruncateSubItems(group, CreateSubItems(group, 300), 50);
			Assert.Equal(51, truncated.Count);
			Assert.Equal("Value 49", ((TextValueBox)truncated[49]).Value);
			Assert.Equal("...", ((TextValueBox)truncated[50]).Value);

			// One item beyond the limit, as the callers that take limit + 1 give.
			truncated = LegendItem.TruncateSubItems(group, CreateSubItems(group, 51), 50);
			Assert.Equal(51, truncated.Count);
			Assert.Equal("Value 49", ((TextValueBox)truncated[49]).Value);
			Assert.Equal("...", ((TextValueBox)truncated[50]).Value);
		}
	}
}
