/*
 * Round-trips JsonBundle values through ToJson and Deserialize and checks the typed getters on
 * nested bundles, lists of bundles, string arrays and mixed lists. It also checks the fallbacks
 * the getters give when a key is missing or holds another type. Getters taking a default return it
 * instead of throwing, while GetLong without one throws KeyNotFoundException.
 */
using System;
using System.Linq;
using Elteno.Dxp.Json;
using Xunit;

namespace Elteno.Dxp.Json.Tests
{
	public class JsonBundleTests
	{
		[Fact]
		public void NestedBundlesAndListsSurviveTheRoundTrip()
		{
			var id = Guid.NewGuid();
			var bundle = new JsonBundle
			{
				{ "name", "Sales" },
				{ "count", 3 },
				{ "id", id.ToString() },
				{ "child", new JsonBundle { { "enabled", true } } },
				{ "rules", new[] { new JsonBundle { { "x", 1.5 } }, new JsonBundle { { "x", 2.5 } } } },
				{ "names", new[] { "a", "b" } },
				{ "mixed", new object[] { new JsonBundle { { "k", 1 } }, 2 } },
			};

			var read = JsonBundle.Deserialize(bundle.ToJson());

			Assert.Equal("Sales", read.GetString("name"));
			Assert.Equal(3, read.GetInt("count"));
			// The Guid is stored as its string and read back through TryGetGuid.
			Assert.True(read.TryGetGuid("id", out var readId) && readId == id);
			Assert.True(read.GetBundle("child").GetBool("enabled", false));
			Assert.Equal(new[] { 1.5, 2.5 }, read.GetBundles("rules").Select(b => b.GetDouble("x", 0)));
			Assert.Equal(new[] { "a", "b" }, read.GetStringArray("names"));
			// A list with an item that is no object is kept as it was read, not as bundles.
			Assert.Null(read.GetBundles("mixed"));
			Assert.Equal(2, read.GetArray("mixed", o => o).Length);
			// An empty list of objects becomes an empty bundle array.
			Assert.Empty(JsonBundle.Deserialize("{\"rules\":[]}").GetBundles("rules"));

			// Chained adds written to a writer, as the license logger and the document writer do.
			var writer = new System.IO.StringWriter();
			new JsonBundle().Add("start", "s").Add("end", "e").ToJson(writer);
			var chained = JsonBundle.Deserialize(writer.ToString());
			Assert.Equal("e", chained.GetString("end"));
			Assert.False(chained.IsEmpty);
		}

		[Fact]
		public void MissingOrMistypedValuesGiveTheDefaults()
		{
			var bundle = JsonBundle.Deserialize("{\"n\":\"x\",\"mode\":\"Second\",\"level\":2,\"uri\":\"http://127.0.0.1/a\"}");

			Assert.Equal(7, bundle.GetInt("missing", 7));
			// A string where an int is asked for gives the default, just as a missing key does.
			Assert.Equal(7, bundle.GetInt("n", 7));
			Assert.False(bundle.TryGet("n", out int _));
			Assert.Null(bundle.GetString("missing"));
			Assert.Equal("d", bundle.GetString("missing", "d"));
			Assert.Equal("x", bundle.GetString("n", "d"));
			Assert.Null(bundle.GetStringArray("missing"));
			// The number 2 maps to the enum member with that value; a name that is no member of
			// the enum gives the default.
			Assert.Equal(DayOfWeek.Tuesday, bundle.GetEnumValue("level", DayOfWeek.Sunday));
			Assert.Equal(DayOfWeek.Sunday, bundle.GetEnumValue("mode", DayOfWeek.Sunday));
			Assert.Equal(new Uri("http://127.0.0.1/a"), bundle.GetUri("uri"));
			Assert.Null(bundle.GetUri("n", null));
			Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => bundle.GetLong("missing"));
			// Truncated JSON makes TryDeserialize return false with a null bundle rather than
			// throw.
			Assert.False(JsonBundle.TryDeserialize("[1,2", out var none));
			Assert.Null(none);
		}
	}
}
