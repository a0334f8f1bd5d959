using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Web.Forms.Application;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// Searching the lists of the list panel: the row the client scrolls to for a hit.
	/// </summary>
	public class ListPanelSearchTests
	{
		/// <summary>
		/// Two lists of 3 and 2 items show as a header row followed by its items: the second list's
		/// header is row 4 and its first item row 5. A search that hits that first item points at
		/// row 5, not at the list's header.
		/// </summary>
		[Fact]
		public void AHitOnTheFirstItemOfAListPointsAtThatItemsRow()
		{
			var fruit = new PortfolioList { Name = "Fruit" };
			fruit.Elements.AddRange(new[] { new PortfolioElement("Apple"), new PortfolioElement("Pear"), new PortfolioElement("Plum") });
			var nuts = new PortfolioList { Name = "Nuts" };
			var almond = new PortfolioElement("Almond");
			nuts.Elements.AddRange(new[] { almond, new PortfolioElement("Walnut") });

			// The panel as it stands after a search for "Almond" (SearchElements).
			var view = (ListPanelWebView)FormatterServices.GetUninitializedObject(typeof(ListPanelWebView));
			typeof(ListPanelWebView).GetField("searchResult", BindingFlags.Instance | BindingFlags.NonPublic)
				.SetValue(view, new SearchResult(new[] { new SearchHit(nuts, almond) }));

			// GetCurrentIndex for both lists, as the client asks once the search is done.
			var strategy = typeof(ListPanelWebView).GetNestedType("IndexStrategy", BindingFlags.NonPublic);
			var args = new object[] { new List<PortfolioList> { fruit, nuts }, System.Enum.Parse(strategy, "Current"), 0 };
			var found = (bool)typeof(ListPanelWebView).GetMethod("GetSearchIndex", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, args);

			Assert.True(found);
			Assert.Equal(5, args[2]);
		}
	}
}
