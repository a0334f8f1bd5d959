/*
 * Internal access to the library. It looks up entries by id, gives the root and an entry's parent
 * branch, lists subitems by type and favorites, and runs searches. It also loads content, saves,
 * deletes and reads access control entries, and reports connectivity and online status. Most
 * lookups take a LibraryEntry.Fields mask choosing which fields to fetch.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Library
{
	interface IInternalLibraryManager
	{
		ConnectivityService ConnectivityService { get; }

		LibraryEntry GetEntry(Guid entryId, LibraryEntry.Fields fieldsToGet);

		IList<LibraryEntry> GetParentBranchForEntry(Guid childId, LibraryEntry.Fields fieldsToGet);

		LibraryEntry GetRoot();

		bool IsOnline();

		List<LibraryEntry> ListSubItems(
			Guid folderToList, IEnumerable<InternalLibraryItemType> types, LibraryEntry.Fields fields);

		List<LibraryEntry> ListFavoritedItems(LibraryEntry.Fields fields);

		LibraryEntry SetFavoritedItem(string itemId, bool isFavorite);

		string LoadContent(LibraryEntry entry);

		List<LibraryEntry> Search(SearchParameters searchParameters, LibraryEntry.Fields fieldsToGet);

		LibraryEntry TryGetEntry(Guid entryId, LibraryEntry.Fields fieldsToGet, bool byPassCache);

		/// <summary>
		/// TryDelete reports its outcome as a bool, while Delete returns nothing.
		/// </summary>
		bool TryDelete(IEnumerable<Guid> items);
		void Delete(IEnumerable<Guid> items);
    LibraryEntry Save(LibraryEntry entry, LibraryEntry.Fields fields);

		List<AccessControlEntry> GetAccessControlEntries(LibraryEntry entry);
	}
}
