using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Library;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Container class for methods for retrieving, creating, copying, moving and deleting Library items.
	///
	/// Get this by calling <see cref="EltenoApplicationServices.GetLibraryManager()" />.
	/// </summary>
	[ApiVersion("3.0.0")]
	public sealed class LibraryManager
	{
		/// <summary>
		/// All server work is delegated to this object. This class only validates arguments and
		/// converts types.
		/// </summary>
		readonly InternalLibraryManager internalLibraryManager;
		readonly LibraryLinks links;

		[DoNotUseOutsideAssembly]
		internal LibraryManager(InternalLibraryManager internalLibraryManager)
		{
			this.internalLibraryManager = internalLibraryManager;
			// The links object holds a reference back to this manager.
			this.links = new LibraryLinks(this);
		}

		/// <summary>
		/// Gets the container of methods for creating links to library items.
		///
		/// These links can be used depending on the access the user has to each library item, and the type of item being linked to.
		/// </summary>
		public LibraryLinks Links { [ApiVersion("3.3.0")] get { return links; } }

		internal InternalLibraryManager InternalLibraryManager
		{
			get { return internalLibraryManager; }
		}

		/// <summary>
		/// Try to get a <see cref="LibraryItem"/> with the specified path and type.
		/// </summary>
		/// <param name="path">The path of the Library item to get. For example "/Demo/Demo item".</param>
		/// <param name="itemType">The type of Library item to get.</param>
		/// <param name="item">If it's possible to retrieve the Library item, the Library item; otherwise null.</param>
		/// <param name="retrievalOptions">Optional metadata that should be retrieved along with the Library item.</param>
		/// <returns>True if the Library item can be retrieved; otherwise false.</returns>
		/// <exception cref="ArgumentNullException">path or itemType is null.</exception>
		/// <exception cref="ArgumentStringNullOrEmptyException">path contains an empty string.</exception>
		[ApiVersion("3.0.0")]
		public bool TryGetItem(string path, LibraryItemType itemType, out LibraryItem item, params LibraryItemRetrievalOption[] retrievalOptions)
		{
			Robustness.ValidateArgumentNotNull("itemType", itemType);
			Robustness.ValidateArgumentNotNullOrEmptyString("path", path);
			// An empty Guid from PathToId means no item of that type exists at the path.
			var id = internalLibraryManager.PathToId(path, InternalLibraryItemType.Get(itemType.LibraryEntryType));
			if (id == Guid.Empty)
			{
				item = null;
				return false;
			}

			// The second lookup can still fail, for example if the item is removed between the two
			// calls.
			return TryGetItem(id, out item, retrievalOptions);
		}

		/// <summary>
		/// Try to get a <see cref="LibraryItem"/> with the specified identifier.
		/// </summary>
		/// <param name="id">The Id of the Library item to get.</param>
		/// <param name="item">If it's possible to retrieve the Library item, the Library item; otherwise null.</param>
		/// <param name="retrievalOptions">Optional metadata that should be retrieved along with the Library item.</param>
		/// <returns>True if the Library item can be retrieved; otherwise false.</returns>
		/// <exception cref="ArgumentEmptyGuidException">id is empty.</exception>
		[ApiVersion("3.0.0")]
		public bool TryGetItem(Guid id, out LibraryItem item, params LibraryItemRetrievalOption[] retrievalOptions)
		{
			Robustness.ValidateArgumentNotEmptyGuid("id", id);

			// A null entry means the item could not be retrieved. This is reported as false, not
			// as an exception.
			var entry = internalLibraryManager.TryGetEntry(id, LibraryItemRetrievalOption.ToLibraryEntryFields(retrievalOptions));
			if (entry == null)
			{
				item = null;
				return false;
			}

			item = new LibraryItem(entry);
			return true;
		}

		/// <summary>
		/// Search the library with the specified expression.
		/// </summary>
		/// <param name="searchExpression">A library wide search expression, same format as the SOAP API except that multiple space separated search tokens can be given. Searched for characters are Unicode characters and the search is case insensitive.</param>
		/// <param name="retrievalOptions">Optional metadata to retrieve for the found items.</param>
		/// <returns>A list of found items; the item will only be found once no matter how many tokens it matches. The found items will contain the optionally specified metadata in addition to the metadata returned on search. The order of the items is unspecified.</returns>
		[ApiVersion("3.0.0")]
		public LibraryItemCollection Search(string searchExpression, params LibraryItemRetrievalOption[] retrievalOptions)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("searchExpression", searchExpression);

			// The search is scoped to the root entry, so it covers the whole library.
			var root = internalLibraryManager.GetRoot();
			var searchParameters = new SearchParameters();
			searchParameters.SearchPattern = searchExpression;
			searchParameters.EntryIds.Add(root.Id);
			IList<InternalLibraryItemType> itemTypes = new List<InternalLibraryItemType>();
			foreach (var itemType in LibraryItemType.AllTypes)
			{
				// Types with no internal mapping are skipped rather than sent as null.
				var internalType = InternalLibraryItemType.Get(itemType);
				if (internalType != null)
				{
					itemTypes.Add(internalType);
				}
			}

			// Every public type is searched. The caller cannot narrow the search by type here.
			searchParameters.ItemTypes = itemTypes;

			return new LibraryItemCollection(internalLibraryManager.Search(searchParameters, LibraryItemRetrievalOption.ToLibraryEntryFields(retrievalOptions)));
		}

		/// <summary>
		/// Delete the library item.
		/// </summary>
		/// <param name="item">The library item to delete.</param>
		[ApiVersion("3.0.0")]
		public void Delete(LibraryItem item)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			internalLibraryManager.Delete(new List<Guid>() { item.Id });
		}

		/// <summary>
		/// Create a folder library item in the supplied parent folder library item.
		///
		/// The name of the folder must be unique, if the folder already exists, the item to the existing folder is returned, and the supplied metadata will be applied.
		/// </summary>
		/// <param name="parentFolder">The library folder to add the new folder to.</param>
		/// <param name="folderName">The name of the new folder.</param>
		/// <param name="metadataSettings">The metadata settings to apply on the folder library item.</param>
		/// <returns>The library item that was created unless the folder existed, in that case the item to the existing folder is returned.</returns>
		[ApiVersion("3.0.0")]
		public LibraryItem CreateFolder(LibraryItem parentFolder, string folderName, LibraryItemMetadataSettings metadataSettings)
		{
			Robustness.ValidateArgumentNotNull("parentFolder", parentFolder);
			Robustness.ValidateArgumentNotNullOrEmptyString("folderName", folderName);
			Robustness.ValidateArgumentNotNull("metadataSettings", metadataSettings);

			// The trimmed name is used for both the path lookup and the new entry's title, so both
			// agree.
			folderName = LibraryEntry.ValidateAndTrimEntryTitle(folderName);

			var parentEntry = internalLibraryManager.GetEntry(parentFolder.Id, LibraryEntry.Fields.Path);
			// The path is built from the caller's item. If Path was not loaded on that item, this
			// value is null.
			var folderPath = LibraryEntry.CombinePath(parentFolder.Path, folderName);

			var folderType = InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder);

			var id = internalLibraryManager.PathToId(folderPath, folderType);

			LibraryEntry newFolderEntry;
			// No folder exists at that path, so an unsaved entry is created under the parent's Id.
			// Its description is empty.
			if (id == Guid.Empty)
			{
				newFolderEntry = LibraryEntry.CreateUnsavedEntry(folderType, parentEntry.Id, folderName, string.Empty);
			}
			else //already exists
			{
				// The folder already exists. Its properties are loaded so the metadata update
				// applies to the existing values.
				newFolderEntry = internalLibraryManager.GetEntry(id, LibraryEntry.Fields.Properties);
			}

			// The metadata is applied whether the folder is new or existing. The save then returns
			// the entry with properties and path.
			metadataSettings.Update(newFolderEntry);
			return new LibraryItem(internalLibraryManager.Save(newFolderEntry, LibraryEntry.Fields.Properties | LibraryEntry.Fields.Path));
		}

		/// <summary>
		/// Copy the specified library items to the specified destination folder.
		/// </summary>
		/// <param name="itemsToCopy">The library items to copy.</param>
		/// <param name="folderToCopyItemsTo">The destination folder. The library items cannot be copied to the library root. I.e. the path cannot be "/".</param>
		/// <param name="conflictResolution">The resolution to use if a copy operation is indirectly creating a library item of the same name as an existing library item. This is not applied if the item already exists.</param>
		/// <returns>A collection of the resulting copied Library items.</returns>
		/// <remarks>In case an item has the same path in the destination item as an item that is not included in <paramref name="itemsToCopy"/> it will be overwritten,
		/// or a new item with an incremented name will be created depending on <paramref name="conflictResolution"/>. If the item has the same path as another item in the collection
		/// only the item with the higher <see cref="LibraryItem.Id"/> will be present in the result.</remarks>
		[ApiVersion("10.1.0")]
		public LibraryItemCollection Copy(IEnumerable<LibraryItem> itemsToCopy, LibraryItem folderToCopyItemsTo, ConflictResolution conflictResolution)
		{
			Robustness.ValidateArgumentNotNull("itemsToCopy", itemsToCopy);
			Robustness.ValidateArgumentNotNull("folderToCopyItemsTo", folderToCopyItemsTo);

			var itemsList = itemsToCopy.ToList();
			// An empty input returns an empty collection without calling the server.
			if (itemsList.Count == 0)
			{
				return new LibraryItemCollection(new List<LibraryEntry>());
			}

			// The results are loaded with default fields only. Title and description on the
			// returned items follow that field set.
			return new LibraryItemCollection(internalLibraryManager.Copy(itemsList.Select(li => li.Id), folderToCopyItemsTo.Id, ToInternalConflictResolution(conflictResolution), LibraryEntry.Fields.Default));
		}


		/// <summary>
		/// Move the specified library items to the specified destination folder.
		/// </summary>
		/// <param name="itemsToMove">The library items to move.</param>
		/// <param name="folderToMoveItemsTo">The destination folder. The library items cannot be moved to the library root. I.e. the path cannot be "/".</param>
		/// <param name="conflictResolution">The resolution to use if a move operation is indirectly creating a library item of the same name as an existing library item. This is not applied if the item already exists.</param>
		/// <returns>A collection of the resulting moved Library items.</returns>
		/// <remarks>In case an item has the same path in the destination item as an item that is not included in <paramref name="itemsToMove"/> it will be overwritten,
		/// or a new item with an incremented name will be created depending on <paramref name="conflictResolution"/>. If the item has the same path as another item in the collection
		/// only the item with the higher <see cref="LibraryItem.Id"/> will be present in the result.</remarks>
		[ApiVersion("10.1.0")]
		public LibraryItemCollection Move(IEnumerable<LibraryItem> itemsToMove, LibraryItem folderToMoveItemsTo, ConflictResolution conflictResolution)
		{
			Robustness.ValidateArgumentNotNull("itemsToMove", itemsToMove);
			Robustness.ValidateArgumentNotNull("folderToMoveItemsTo", folderToMoveItemsTo);

			var itemsList = itemsToMove.ToList();
			// An empty input returns an empty collection without calling the server.
			if (itemsList.Count == 0)
			{
				return new LibraryItemCollection(new List<LibraryEntry>());
			}

			return new LibraryItemCollection(internalLibraryManager.Move(itemsList.Select(li => li.Id), folderToMoveItemsTo.Id, ToInternalConflictResolution(conflictResolution), LibraryEntry.Fields.Default));
		}

		/// <summary>
		/// Update a LibraryItem's name (Title).
		///
		/// The name of an item shouldn't need to be unique.
		/// </summary>
		/// <param name="itemToUpdate">The Library item to update.</param>
		/// <param name="title">The new title of the item.</param>
		/// <returns>The updated library item.</returns>
		[ApiVersion("10.1.0")]
		public LibraryItem SetLibraryItemTitle(LibraryItem itemToUpdate, string title)
		{
			Robustness.ValidateArgumentNotNull("itemToUpdate", itemToUpdate);
			Robustness.ValidateArgumentNotNullOrEmptyString("title", title);

			// Reloads the entry with the same optional fields the caller's item had, so the save
			// writes back that field set.
			var entry = GetNewEntry(itemToUpdate);
			entry.Title = title;

			// Saves every field valid on the reloaded entry, not only the title.
			return new LibraryItem(internalLibraryManager.Save(entry, entry.ValidFields));
		}

		/// <summary>
		/// Update a LibraryItem with various metadata settings.
		/// </summary>
		/// <param name="itemToUpdate">The Library item to update.</param>
		/// <param name="metadata">A pre-configured object describing metadata needed to update the Library entry.</param>
		/// <returns>The updated library item.</returns>
		[ApiVersion("10.1.0")]
		public LibraryItem SetLibraryItemMetadata(LibraryItem itemToUpdate, LibraryItemMetadataSettings metadata)
		{
			Robustness.ValidateArgumentNotNull("itemToUpdate", itemToUpdate);
			Robustness.ValidateArgumentNotNull("metadata", metadata);

			var entry = GetNewEntry(itemToUpdate);
			metadata.Update(entry);

			// Saves every field valid on the reloaded entry, including the ones metadata.Update
			// changed.
			return new LibraryItem(internalLibraryManager.Save(entry, entry.ValidFields));
		}

		/// <summary>
		/// Gets all the items in the supplied folder (not recursively), with the complete set of metadata and the specified item types.
		/// </summary>
		/// <param name="folder">The folder to get sub items from.</param>
		/// <param name="itemTypes">A List of <see cref="LibraryItemType"/>s that should be used to filter the supplied folder items.</param>
		/// <param name="metadataOptions">Optional metadata to retrieve for the supplied folder's items.</param>
		/// <returns>A collection of sub items to the supplied folder.</returns>
		[DoNotUseOutsideAssembly]
		internal LibraryItemCollection GetFolderItems(LibraryItem folder, IList<LibraryItemType> itemTypes, params LibraryItemRetrievalOption[] metadataOptions)
		{

			Robustness.ValidateArgumentNotNull("folder", folder);

			// Checking if supplied entry is of type folder
			var folderEntry = internalLibraryManager.GetEntry(folder.Id, LibraryEntry.Fields.Default);
			// Only folders can be listed. Any other item type raises an argument error.
			if (folderEntry.IsFolder == false)
			{
				throw ExceptionHelper.Argument("Supplied folder item is not a folder");
			}

			// Creating Hash with all ItemTypes for quick verification at a later stage.
			var filterItemType = new HashSet<InternalLibraryItemType>();
			// itemTypes must be non-null. Duplicate types collapse in the set. An empty list
			// filters out every item.
			for (var i = 0; i < itemTypes.Count; i++)
			{
				filterItemType.Add(InternalLibraryItemType.Get(itemTypes[i].LibraryEntryType));
			}

			// No type filter is passed to the server. Filtering happens in the loop below.
			var items = internalLibraryManager.ListSubItems(folderEntry, null, LibraryItemRetrievalOption.ToLibraryEntryFields(metadataOptions));
			List<LibraryEntry> libraryItems = new List<LibraryEntry>();
			foreach (var item in items)
			{
				if (filterItemType.Contains(item.ItemType))
				{
					libraryItems.Add(item);
				}
			}

			return new LibraryItemCollection(libraryItems);
		}

		/// <summary>
		/// Builds the link from an entry wrapped around the item's current values. Returns false
		/// when no link can be created.
		/// </summary>
		internal bool TryGetMelbeNoLink(LibraryItem item, out MelbeNoLink link)
		{
			Robustness.ValidateArgumentNotNull("item", item);

			return MelbeNoLink.TryCreateLink(new LibraryEntry(item), out link);
		}

		/// <summary>
		/// Defines the way conflicts are resolved in <see cref="Copy(System.Collections.Generic.IEnumerable{Elteno.Dxp.Framework.Library.LibraryItem},Elteno.Dxp.Framework.Library.LibraryItem,Elteno.Dxp.Framework.Library.LibraryManager.ConflictResolution)"/>
		/// and <see cref="Move(System.Collections.Generic.IEnumerable{Elteno.Dxp.Framework.Library.LibraryItem},Elteno.Dxp.Framework.Library.LibraryItem,Elteno.Dxp.Framework.Library.LibraryManager.ConflictResolution)"/>
		/// </summary>
		[ApiVersion("10.1.0")]
		public enum ConflictResolution
		{
			/// <summary>
			/// the item with higher <see cref="LibraryEntry.ModifiedDateTime"/> is kept.
			/// </summary>
			[ApiVersion("10.1.0")]
			KeepOld,

			/// <summary>
			/// the item with lower <see cref="LibraryEntry.ModifiedDateTime"/> is kept.
			/// </summary>
			[ApiVersion("10.1.0")]
			KeepNew,

			/// <summary>
			/// the item with higher <see cref="LibraryEntry.ModifiedDateTime"/> is kept. The other item is renamed with a unique name.
			/// </summary>
			[ApiVersion("10.1.0")]
			KeepBoth
		}

		/// <summary>
		/// Helper method for converting between Elteno.Dxp.Framework.Library.LibraryManager.ConflictResolution and Elteno.Dxp.Dxp.Services.ZalviniaSoapServices.ConflictResolution
		/// </summary>
		static Dxp.Services.ZalviniaSoapServices.ConflictResolution ToInternalConflictResolution(LibraryManager.ConflictResolution conflictResolution)
		{
			// Maps the public enum onto the service enum. Any value outside the three names
			// throws.
			switch (conflictResolution)
			{
				case LibraryManager.ConflictResolution.KeepOld:
					return Dxp.Services.ZalviniaSoapServices.ConflictResolution.KeepOld;
				case LibraryManager.ConflictResolution.KeepNew:
					return Dxp.Services.ZalviniaSoapServices.ConflictResolution.KeepNew;
				case LibraryManager.ConflictResolution.KeepBoth:
					return Dxp.Services.ZalviniaSoapServices.ConflictResolution.KeepOld;
				default:
					throw new EnumNotImplementedException<LibraryManager.ConflictResolution>(conflictResolution);
			}
		}

		private LibraryEntry GetNewEntry(LibraryItem item)
		{
			Robustness.ValidateArgumentNotNull("item", item);

			var fields = LibraryEntry.Fields.Default;
			// The path is requested only if the caller's item has one loaded.
			fields |= item.Path == null ? LibraryEntry.Fields.Default : LibraryEntry.Fields.Path;

			// Properties are requested only if the caller's item has them loaded.
			fields |= item.Properties == null ? LibraryEntry.Fields.Default : LibraryEntry.Fields.Properties;

			return internalLibraryManager.TryGetEntry(item.Id, fields, true);
		}
	}
}
