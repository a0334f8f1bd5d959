using Elteno.Dxp.Data.Expressions;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Search expressions of the data layer, as a search box matches items with them.
	/// </summary>
	public class SearchExpressionTests
	{
		/// <summary>
		/// Made without a property callback, a search matches the item itself as its name.
		/// </summary>
		[Fact]
		public void WithoutACallbackASearchMatchesTheItemsAsNames()
		{
			var search = new SearchExpression<string>("Sales");

			Assert.True(search.IsValid);
			Assert.True(search.Match("Sales"));
			Assert.False(search.Match("Cost"));
		}
	}
}
