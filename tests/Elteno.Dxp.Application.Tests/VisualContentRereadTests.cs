using System;
using Elteno.Dxp.Application.Visuals;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Settings of a visual's content as they are read back: a text area copied as the document's
	/// duplicate copies it.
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
	}
}
