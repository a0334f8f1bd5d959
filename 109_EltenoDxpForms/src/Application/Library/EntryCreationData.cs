using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Represents the minimum set of data necessary to create a library entry.
	/// <para>
	/// This class may change its name, contents, and behavior at any time.
	/// It requires assembly trust. Do not use in production code.
	/// </para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EntryCreationData
	{
		/// <summary>
		/// Setters and most constructor paths turn null into an empty string, so Equals and
		/// GetHashCode can use these fields directly without null checks.
		/// </summary>
		private string title;
		private string description;
		private string keywords;

		/// <summary>
        /// Initializes a new instance of the <see cref="EntryCreationData" /> class as empty.
        /// </summary>
        public EntryCreationData()
		{
			this.title = string.Empty;
			this.description = string.Empty;
			this.keywords = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntryCreationData"/> class to match a library entry.
		/// </summary>
		/// <param name="source">The source library entry.</param>
		public EntryCreationData(LibraryEntry source)
		{
			Robustness.ValidateArgumentNotNull("source", source);

			this.title = source.Title;
			this.description = source.Description ?? string.Empty;
			// Keywords are kept as one editable string here. SetValuesToLibraryEntry turns the
			// string back into a list with MakeKeywordList.
			this.keywords = LibraryPropertyCollection.MakeKeywordString(source.Properties.Keywords);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntryCreationData"/> class to match a data connection entry.
		/// </summary>
		/// <param name="source">The data connection entry.</param>
		public EntryCreationData(CachedModelElement source)
		{
			Robustness.ValidateArgumentNotNull("source", source);
		
			this.title = source.Name ?? string.Empty;
			this.description = source.Description ?? string.Empty;
			string secondTag = null;
			// If there is no "keywords" property, secondTag stays null and becomes an empty string
			// below.
			source.Properties.TryGetValue("keywords", out secondTag);
			this.keywords = secondTag ?? string.Empty;

		}
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		public string Title
		{
			get { return this.title; }
			set { this.title = value ?? string.Empty; }
		}

		/// <summary>
		/// Gets or sets the description.
		/// </summary>
		public string Description
		{
			get { return this.description; }
			set { this.description = value ?? string.Empty; }
		}

		/// <summary>
		/// Gets or sets the keywords.
		/// </summary>
		public string Keywords
		{
			get { return this.keywords; }
			set { this.keywords = value ?? string.Empty; }
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// Hashes the same three fields that Equals compares, so equal instances give equal
			// hash codes. The result comes from the seed 23 and the multiplier 37.
			return ((((((unchecked((23 * 37) + this.title.GetHashCode())) * 37)
				+ this.keywords.GetHashCode())) * 37)
				+ this.description.GetHashCode());
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return this.title;
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			EntryCreationData that = obj as EntryCreationData;

			if (that == null)
			{
				return false;
			}

			// This is an ordinal, case-sensitive comparison, while sibling uniqueness in
			// EntryPropertiesControl ignores case.
			return (this.title == that.title
				&& this.keywords == that.keywords
				&& this.description == that.description);
		}

		/// <summary>
		/// Copies the edited values back onto an existing entry and overwrites its title,
		/// description and keyword list.
		/// </summary>
		internal void SetValuesToLibraryEntry(LibraryEntry libraryEntry)
		{
			Robustness.ValidateArgumentNotNull("libraryEntry", libraryEntry);

			libraryEntry.Title = this.title;
			libraryEntry.Description = this.description;
			libraryEntry.Properties.Keywords = LibraryPropertyCollection.MakeKeywordList(this.keywords);
		}
	}
}
