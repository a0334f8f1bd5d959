/*
 * Tests two pieces of the web visuals. CategoryKeyDictionaryBuilder gives numeric ids to legend
 * category keys and is seeded with the dictionary from the previous render. JsonBundle.Compare
 * reports, key by key, how two settings bundles differ.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.LegendView;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The web views of the visuals (Forms/Visuals): the ids the legend gives its category keys
	/// between renders, and the difference of two settings that the properties panel logs.
	/// </summary>
	public class VisualsTests
	{
		[Fact]
		public void LegendKeepsTheIdsOfKeysFromTheLastRender()
		{
			var first = new CategoryKeyDictionaryBuilder(new Dictionary<long, CategoryKey>());
			long east = first.StoreCategoryKey(new CategoryKey("East"));
			long west = first.StoreCategoryKey(new CategoryKey("West"));
			// This built dictionary seeds the second builder, just as one render's keys seed the
			// next.
			Dictionary<long, CategoryKey> lastRender = first.Build();

			var second = new CategoryKeyDictionaryBuilder(lastRender);
			long westAgain = second.StoreCategoryKey(new CategoryKey("West"));
			long north = second.StoreCategoryKey(new CategoryKey("North"));

			Assert.NotEqual(east, west);
			Assert.Equal(west, westAgain);
			// North gets an id unused in the last render, and East, never stored again, is missing
			// from the second build.
			Assert.DoesNotContain(north, lastRender.Keys);
			Assert.Equal(new[] { north, west }.OrderBy(i => i), second.Build().Keys.OrderBy(i => i));
		}

		[Fact]
		public void LegendGivesNullKeysOneSharedIdAndRepeatedKeysTheirFirstId()
		{
			// The seed maps id 7 to null, yet a null key gets a different id, so a null entry from
			// the last render is not reused.
			var builder = new CategoryKeyDictionaryBuilder(new Dictionary<long, CategoryKey> { [7] = null });
			long firstNull = builder.StoreCategoryKey(null);
			long secondNull = builder.StoreCategoryKey(null);
			long south = builder.StoreCategoryKey(new CategoryKey("South"));

			Assert.Equal(firstNull, secondNull);
			Assert.NotEqual(7, firstNull);
			Assert.Equal(south, builder.StoreCategoryKey(new CategoryKey("South")));
			Dictionary<long, CategoryKey> built = builder.Build();
			// Only two entries remain, one for the shared null id and one for South, because
			// storing a key again adds nothing.
			Assert.Equal(2, built.Count);
			Assert.Null(built[firstNull]);
		}
	
		[Fact]
		public void PropertyPanelLogsOnlyTheChangedSettingsWithOldAndNewValues()
		{
			var before = JsonBundle.Deserialize("{\"width\":10,\"title\":\"Sales\",\"font\":{\"size\":9,\"bold\":false}}");
			var after = JsonBundle.Deserialize("{\"width\":12,\"title\":\"Sales\",\"font\":{\"size\":9,\"bold\":true},\"color\":\"red\"}");

			JsonBundle diff = JsonBundle.Compare(before, after);

			// Width changed, the nested font changed and color was added; title is equal in both,
			// so it is left out.
			Assert.Equal(new[] { "color", "font", "width" }, diff.GetKeys().OrderBy(k => k));
			Assert.Equal(10, ((JsonBundle)diff["width"]).GetInt("old"));
			Assert.Equal(12, ((JsonBundle)diff["width"]).GetInt("new"));
			Assert.Equal(new[] { "bold" }, ((JsonBundle)diff["font"]).GetKeys());
			// A key that exists only in the newer bundle has a null old value.
			Assert.Null(((JsonBundle)diff["color"])["old"]);
			Assert.True(JsonBundle.Compare(after, after).IsEmpty);
		}
	}
}
