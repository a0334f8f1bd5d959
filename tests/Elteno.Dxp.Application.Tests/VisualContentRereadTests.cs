using System;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Settings of a visual's content as they are read back: a text area copied as the document's
	/// duplicate copies it, and a top/bottom color rule's name in a legend that has no result yet.
	/// </summary>
	public class VisualContentRereadTests
	{
		/// <summary>
		/// A text area the user included in bookmarks stays included in its copy: the copy is read
		/// with the current version, which knows the setting.
		/// </summary>
		[Fact]
		public void TextArea_IncludedInBookmark_StaysIncludedWhenReread()
		{
#pragma warning disable CS0618 // The old text area is read from older documents.
			var textArea = (TextArea)Activator.CreateInstance(typeof(TextArea), nonPublic: true);
			textArea.IncludeInBookmark = true;

			TextArea copy = textArea.DuplicateSubtree<TextArea>(null);
#pragma warning restore CS0618

			Assert.True(copy.IncludeInBookmark);
		}

		/// <summary>
		/// A top 3 rule the user named shows that name in the legend also while it has no result.
		/// </summary>
		[Fact]
		public void TopBottomRule_ManualName_ShownWithoutResult()
		{
			var rule = new TopBottomColorRule(false, ConditionValue.CreateLiteral(3), Color.Red);
			rule.ManualDisplayName = "Best three";

			ColorLegendEntry entry = rule.GetLegendColors(null, false, 1, false).Single();

			Assert.Equal("Best three", entry.Text);
		}
	}
}
