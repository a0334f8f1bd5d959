/*
 * Checks that the web DTOs read and write the JSON field names the browser client uses. Anchor
 * parses coordinates from JSON and writes them back. InfoBarSettings writes its navigation mode as
 * a name, its pages as an array of objects, and null when it has no pages.
 */
using System;
using Elteno.Dxp.Web.Forms.Data.DataTableSettingsPopout;
using Elteno.Dxp.Web.Forms.Framework;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The DTOs under Elteno.Dxp.Web.Forms carry settings to and from the browser client as JSON.
	/// </summary>
	public class WebDtoTests
	{
		[Fact]
		public void Anchor_RoundTripsTheBrowsersCoordinates()
		{
			// height is missing from this JSON, so Height keeps its default of zero.
			var anchor = Anchor.FromJson("{\"x\":12.5,\"y\":-3,\"width\":40}");
			Assert.Equal(12.5, anchor.X);
			Assert.Equal(-3, anchor.Y);
			Assert.Equal(40, anchor.Width);
			Assert.Equal(0, anchor.Height);   // absent from the JSON

			var json = JObject.Parse(anchor.ToJson());
			Assert.Equal(12.5, (double)json["x"]);
			Assert.Equal(40, (double)json["width"]);
		}

		[Fact]
		public void InfoBarSettings_SendsTheNavigationModeByName()
		{
			var id = Guid.NewGuid();
			// A single page titled Overview with the generated id; the boolean arguments are not
			// checked here.
			var settings = new InfoBarSettings(PageNavigationMode.Links, 1, new[] { new InfoBarPage("Overview", true, id, null) }, false, false, true, true, false);

			var json = JObject.Parse(settings.ToJson());
			// The enum is sent as its name, Links, not as its number.
			Assert.Equal("Links", (string)json["mode"]);
			Assert.Equal(1.0, (double)json["currentIndex"]);
			Assert.Equal("Overview", (string)json["pages"][0]["title"]);
			Assert.Equal(id, (Guid)json["pages"][0]["id"]);

			var withoutPages = JObject.Parse(new InfoBarSettings(PageNavigationMode.Tabs, 0, null, false, false, true, true, false).ToJson());
			// A null page list is written as an explicit JSON null rather than left out, so
			// indexing pages still finds a token.
			Assert.Equal(JTokenType.Null, withoutPages["pages"].Type);
		}
	}
}
