/*
 * Exercises DropDownMenuItem and the HtmlControls. Menu items become JsonBundles for the client,
 * and a click comes back as an identifier that TryClick routes to the matching item. Construction
 * rules limit menus to two levels and require a tag and a text. The HTML tests render a div and
 * check attribute encoding, style order and the CSS name of every typed style key.
 */
using System;
using System.Linq;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Web.HtmlControls;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The drop down menus the web controls send to the client, and the HTML the html controls
	/// render for it.
	/// </summary>
	public class FormsAndHtmlControlsTests
	{
		/// <summary>
		/// A menu item that counts calls to OnClicked, so the test can see which item a click
		/// reached.
		/// </summary>
		private sealed class CountingItem : DropDownMenuItem
		{
			internal int Clicks;

			internal CountingItem(string tag, string text) : base(tag, text)
			{
			}

			public override bool OnClicked()
			{
				Clicks++;
				return true;
			}
		}

		[Fact]
		public void MenusAreSentToTheClientAndAClickReachesTheItemByItsIdentifier()
		{
			var child = new CountingItem("Copy", "&Copy");
			var menu = new DropDownMenuItem("Edit", "Edit", new[] { child });
			var items = new[] { menu, DropDownMenuItem.CreateSeparator(), new CountingItem("Delete", "Delete") { Tooltip = "Remove it" } };

			var bundles = DropDownMenuItem.ToBundles(items).ToArray();

			// The first item's children are sent as a list of bundles and are read back as bundles
			// here.
			var sentChild = bundles[0].GetArray("children", o => (JsonBundle)o).Single();
			Assert.Equal("Copy", sentChild.GetString("text"));
			// An empty tooltip falls back to the text; the page gets the identifier as tag.
			Assert.Equal("Copy", sentChild.GetString("tooltip"));
			Assert.Equal(child.Identifier, sentChild.GetString("tag"));
			Assert.True(bundles[1].GetBool("separator"));
			Assert.Equal("Remove it", bundles[2].GetString("tooltip"));

			// A known identifier reaches the child once; an unknown one returns false and clicks
			// nothing.
			Assert.True(menu.TryClick(child.Identifier));
			Assert.Equal(1, child.Clicks);
			Assert.False(menu.TryClick("unknown"));
			Assert.Equal(1, child.Clicks);
		}

		[Fact]
		public void MenusHaveTwoLevelsAndItemsNeedATagAndAText()
		{
			var grandChild = new DropDownMenuItem("Inner", "Inner");
			var child = new DropDownMenuItem("Middle", "Middle", new[] { grandChild });

			// A child that has children of its own is refused, since adding it would make a third
			// level.
			Assert.Throws<ArgumentException>(() => new DropDownMenuItem("Outer", "Outer", new[] { child }));
			Assert.ThrowsAny<ArgumentException>(() => new DropDownMenuItem("", "Text"));
			Assert.ThrowsAny<ArgumentException>(() => new DropDownMenuItem("Tag", null));
			Assert.Null(new DropDownMenuItem("Leaf", "Leaf").Children);
		}

		[Fact]
		public void HtmlControlsRenderEncodedAttributesTypedStylesAndChildrenInOrder()
		{
			var div = new HtmlDiv("panel");
			div.Attributes["title"] = "a \"quoted\" <title>";
			div.Style[HtmlTextWriterStyle.BackgroundColor] = "red";
			div.Style[HtmlTextWriterStyle.ZIndex] = "3";
			div.Controls.Add(new TextControl { Text = "1 < 2" });
			div.Controls.Add(new HtmlDiv());

			var html = div.GenerateHtml();

			Assert.StartsWith("<div ", html);
			Assert.Contains("id=\"panel\"", html);
			// Quotes and the opening angle bracket are encoded in the attribute, while the closing
			// bracket is kept; the text content has its < encoded as well.
			Assert.Contains("title=\"a &quot;quoted&quot; &lt;title>\"", html);
			Assert.Contains("style=\"background-color:red;z-index:3;\"", html);
			Assert.EndsWith(">1 &lt; 2<div></div></div>", html);
			// A typed key and its CSS name address the same entry.
			Assert.Equal("red", div.Style["background-color"]);
		}

		[Fact]
		public void EveryTypedStyleKeyHasACssNameAndDockStylesMatchTheLayoutBoxes()
		{
			var style = new HtmlDiv().Style;
			foreach (HtmlTextWriterStyle key in Enum.GetValues(typeof(HtmlTextWriterStyle)))
			{
				style[key] = "x";
			}
			Assert.Equal(Enum.GetValues(typeof(HtmlTextWriterStyle)).Length, style.Count);
			// Every key stored in the style is a lowercase CSS name, with one entry for each enum
			// member.
			Assert.All(style, pair => Assert.Equal(pair.Key.ToLowerInvariant(), pair.Key));

			// WebControlBase hands its Dock to the layout box by a plain cast.
			foreach (DockStyle dock in Enum.GetValues(typeof(DockStyle)))
			{
				// Equal names show that the two enums share members at the same values, which the
				// cast relies on.
				var docking = (Dxp.Application.Visuals.Styles.DockingStyle)dock;
				Assert.Equal(dock.ToString(), docking.ToString());
			}
		}
	}
}
