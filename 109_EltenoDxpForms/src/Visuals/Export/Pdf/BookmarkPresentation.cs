using System;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Export;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// The Bookmark-class represents available bookmarks.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class BookmarkPresentation
	{
		/// <summary>
		/// Assigned only in the constructor, which keeps Equals and GetHashCode stable while the
		/// item sits in a list or set.
		/// </summary>
		private Guid id;
		private readonly string name;
		/// <summary>
		/// Initializes a new instance of the Bookmark class.
		/// </summary>
		public BookmarkPresentation(Guid id, string name)
		{
			this.id = id;
			this.name = name;
		}

		/// <summary>
		/// Gets the <see cref="Guid" /> of this bookmark.
		/// </summary>
		public Guid Id { get { return id; } }

		/// <summary>
		/// Gets the name of this bookmark.
		/// </summary>
		public string Name { get { return name; } }

		#region Overrides
		/// <summary>
		/// Returns the string name of the bookmark object.
		/// </summary>
		public override string ToString()
		{
			// List controls display the bookmark by this name.
			return name;
		}

		/// <summary>
		/// Two Bookmark objects are considered equal if their Id-values match.
		/// </summary>
		public override bool Equals(object obj)
		{
			var b = obj as BookmarkPresentation;
			// Equality uses Id alone: two bookmarks with the same Id but different names are
			// equal. Null and other types are never equal.
			return b != null && b.Id == Id;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		public override int GetHashCode()
		{
			// The result is 91 plus the Guid's hash, so it depends only on Id, matching Equals.
			var hash = unchecked(13 * 7) + id.GetHashCode();
			return hash;
		}
		#endregion
	}
}
