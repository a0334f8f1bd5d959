using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Contains the metadata that defines a Library item.
	/// </summary>
	[Serializable]
	[Immutable]
	[ApiVersion("3.0.0")]
	[PersistenceVersion(5, 0)]
	public sealed class LibraryItemSignature : ISerializable
	{
		/// <summary>
		/// Builds a signature from an entry that is already loaded. Which fields are filled depends
		/// on the retrieval options used to load that entry.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal LibraryItemSignature(LibraryEntry entry)
		{
			id = entry.Id;
			// Throws if the entry's type has no entry in the LibraryItemType table.
			itemType = LibraryItemType.FromLibraryEntryType(entry.ItemType);
			title = entry.Title;
			description = entry.Description;
			// A null path means the Path field was not loaded. It does not mean the item has no
			// path. Reading entry.Path without the field present is avoided here.
			path = entry.HasField(LibraryEntry.Fields.Path) == false ? null : entry.Path;
			parentId = entry.ParentId;
		}

		/// <summary>
		/// Gets the unique ID of the Library item.
		/// </summary>
		public Guid Id { [ApiVersion("3.0.0")] get { return id; } }

		/// <summary>
		/// Gets the title of the Library item.
		/// </summary>
		/// <remarks>
		/// The title is an optional property. If it is not loaded in the Library item (<see cref="LibraryItemRetrievalOption.IncludeTitle"/>) this value will be null regardless of if the item
		/// actually has a title defined or not.
		/// </remarks>
		public string Title { [ApiVersion("3.0.0")] get { return title; } }

		/// <summary>
		/// Gets the description of the Library item.
		/// </summary>
		/// <remarks>
		/// The description is an optional property. If it is not loaded in the Library item (<see cref="LibraryItemRetrievalOption.IncludeDescription"/>) this value will be null regardless of if the item
		/// actually has a description defined or not.
		/// </remarks>
		public string Description { [ApiVersion("3.0.0")] get { return description; } }

		/// <summary>
		/// Gets the type of the Library item.
		/// </summary>
		public LibraryItemType ItemType { [ApiVersion("3.0.0")] get { return itemType; } }

		/// <summary>
		/// Gets the path of the Library item.
		/// </summary>
		/// <remarks>
		/// The path is an optional property. If it is not loaded in the Library item (<see cref="LibraryItemRetrievalOption.IncludeProperties"/>) this value will be null regardless of if the item
		/// actually has a path defined or not.
		/// </remarks>
		public string Path { [ApiVersion("3.0.0")] get { return path; } }

		/// <summary>
		/// Gets the parent ID of the Library item. If the item has no parent, <see cref="Guid.Empty"/> is returned.
		/// </summary>
		public Guid ParentId { [ApiVersion("3.0.0")] get { return parentId; } }

		/// <summary>
		/// Deserialization constructor. Every key must match a key written in GetObjectData. The
		/// type is restored from its label, so it resolves to the shared LibraryItemType instance
		/// rather than a new object.
		/// </summary>
		LibraryItemSignature(SerializationInfo info, StreamingContext context)
		{
			id = (Guid)info.GetValue("Id", typeof(Guid));
			// Throws if a stored label matches no known type, except "root", which FromLabel maps
			// to Folder.
			var itemTypeLabel = info.GetString("ItemTypeLabel");
			itemType = LibraryItemType.FromLabel(itemTypeLabel);
			title = info.GetString("Title");
			description = info.GetString("Description");
			path = info.GetString("Path");
			parentId = (Guid)info.GetValue("ParentId", typeof(Guid));
		}

		/// <summary>
		/// Writes the type as its label string, not the object. Changing a label in LibraryItemType
		/// makes signatures serialized earlier unreadable.
		/// </summary>
		[ApiVersion("3.0.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Id", id, typeof(Guid));
			info.AddValue("ItemTypeLabel", itemType.Label);
			info.AddValue("Title", title);
			info.AddValue("Description", description);
			// Title, description and path may be null here when they were not loaded. GetString
			// returns them as null again on read.
			info.AddValue("Path", path);
			info.AddValue("ParentId", parentId, typeof(Guid));
		}

		private readonly Guid id;
		private readonly LibraryItemType itemType;
		private readonly string title;
		private readonly string description;
		private readonly string path;
		private readonly Guid parentId;
	}
}
