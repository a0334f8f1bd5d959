/*
 * Search entry that opens a library item through an ILibraryEntryOpener. Create returns an entry
 * only for item types that have a category in the Categories table and that the opener lists as
 * supported, and returns null otherwise. That check keeps the Category lookup, which indexes the
 * table directly and would throw for an unmapped type, valid. Invoking the entry hands it to the
 * opener.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Search
{
	[DoNotUseOutsideAssembly]
	internal sealed class OpenLibraryEntryCommand : SearchableCommand
	{
		/// <summary>
		/// Maps known library item types to search categories; it also serves as the set of types
		/// Create accepts.
		/// </summary>
		private static readonly Dictionary<InternalLibraryItemType.KnownType, string> Categories = new Dictionary<InternalLibraryItemType.KnownType, string>
		{
			{InternalLibraryItemType.KnownType.Analysis, SearchableCommandCategory.LibraryFile},
			{InternalLibraryItemType.KnownType.InformationLink, SearchableCommandCategory.InformationLink},
			{InternalLibraryItemType.KnownType.SbdfDataFile, SearchableCommandCategory.EltenoBinaryDataFormat},
			{InternalLibraryItemType.KnownType.DataConnection, SearchableCommandCategory.DataConnection},
			{InternalLibraryItemType.KnownType.DataFunction, SearchableCommandCategory.DataFunction},
			{InternalLibraryItemType.KnownType.ConnectionDataSource, SearchableCommandCategory.ConnectionDataSource},
			{InternalLibraryItemType.KnownType.ModVisualization, SearchableCommandCategory.AddVisualization},
		};

		private readonly LibraryEntry libraryEntry;
		private readonly ILibraryEntryOpener webview;

		public OpenLibraryEntryCommand(LibraryEntry libraryEntry, ILibraryEntryOpener webview) : base(libraryEntry.Title)
		{
			this.webview = webview;
			this.libraryEntry = libraryEntry;
		}
		public override string DisplayName => libraryEntry.Title;

		/// <summary>
		/// The entry's library path is shown as its description.
		/// </summary>
		public override string DisplayDescription => LibraryEntry.Path;

		public LibraryEntry LibraryEntry => libraryEntry;

		public override string Category => Categories[libraryEntry.ItemType.Type];

		/// <summary>
		/// Callers must handle a null result for unmapped or unsupported item types.
		/// </summary>
		public static SearchableCommand Create(LibraryEntry libraryEntry, AnalysisApplication analysisApplication, ILibraryEntryOpener webView)
		{
			if (Categories.ContainsKey(libraryEntry.ItemType.Type) &&
				webView.SupportedLibraryItemTypes.Contains(libraryEntry.ItemType))
			{
				return new OpenLibraryEntryCommand(libraryEntry, webView);
			}

			return null;
		}

		public override void Invoke(System.IServiceProvider serviceProvider)
		{
			webview.OpenLibraryEntry(libraryEntry);
		}
	}
}
