using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Equality and hashing depend only on Id, so renaming an item leaves it the same entry.
	/// </summary>
	[Serializable]
	[PersistenceVersion(39, 0)]
	internal sealed class MRUListLibraryItem : MRUListItem
	{
		private const string IdPropertyName = "id";
		private const string NamePropertyName = "name";
		private const string ItemTypePropertyName = "itemType";
		private const string ServerPropertyName = "server";
				
		private string name;

		#pragma warning disable 1591
		public MRUListLibraryItem(Guid id, string name, InternalLibraryItemType.KnownType libraryEntryItemType)
		{
			this.Id = id;
			this.name = name;
			this.ItemType = libraryEntryItemType;			
		}

		public MRUListLibraryItem(Guid id, string name, InternalLibraryItemType.KnownType libraryEntryItemType, bool isFavorite, long favoriteCount)
		{
			this.Id = id;
			this.name = name;
			this.ItemType = libraryEntryItemType;
			this.IsFavorite = isFavorite;
			this.FavoriteCount = favoriteCount;
		}

		MRUListLibraryItem(SerializationInfo info, StreamingContext context)
		{
			// Id and name are required, and an older stream missing them fails to load. ItemType
			// and Server are optional for older saved data.
			this.Id = GuidConverter.Convert(info.GetString(IdPropertyName));
			this.name = info.GetString(NamePropertyName);
			if (info.ContainsEntry(ItemTypePropertyName)) // Older items were stored without itemType.
			{
				this.ItemType = (InternalLibraryItemType.KnownType)info.GetValue(ItemTypePropertyName, typeof(InternalLibraryItemType.KnownType));
			}
			else
			{
				this.ItemType = InternalLibraryItemType.KnownType.Unknown;
			}

			// MRUList stores library items with and without this added.
			// Library items without this field get an empty string for server.
			if (info.ContainsEntry(ServerPropertyName))
			{
				this.Server = info.GetString(ServerPropertyName);
			}
			else 
			{
				// Server is empty rather than null for entries saved without it.
				this.Server = string.Empty;
			}
		}

		public override string DisplayName
		{
			get { return this.name; }
		}

		public InternalLibraryItemType.KnownType ItemType
		{
			get;
			set;
		}

		/// <summary>
		/// Hostname of the server.
		/// </summary>
		public string Server
		{
			get;
			set;
		}

		public Guid Id
		{
			get;
		}
		public bool IsFavorite
		{
			get;
			set;
		}
		public long FavoriteCount
		{
			get;
			set;
		}

		/// <summary>
		/// Determines whether the specified MRUListItem is equal to this instance
		/// </summary>
		/// <param name="obj">The object to compare with this instance</param>
		/// <returns>true if obj is equal to this instance; false otherwise</returns>
		public override sealed bool Equals(object obj)
		{
			MRUListLibraryItem item = obj as MRUListLibraryItem;
			if (item == null)
			{
				return false;
			}
			//DisplayName is not enough to distinguish the item.
			return Id.Equals(item.Id); 
		}

		/// <summary>
		/// Gets the hash code for this MRUListLibraryItem
		/// </summary>
		/// <returns>The hash code.</returns>
		public override sealed int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		/// <summary>
		/// Returns object data to serialize for this instance.
		/// </summary>
		/// <param name="info">Data container for serialization.</param>
		/// <param name="context">Describes the source and destination of the serialized stream.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Every field is written, so items saved now load through the ContainsEntry branches
			// without falling back to defaults.
			info.AddValue(IdPropertyName, GuidConverter.Convert(Id));
			info.AddValue(NamePropertyName, this.name);
			info.AddValue(ItemTypePropertyName, this.ItemType);
			// IsFavorite and FavoriteCount are never serialized, so they are lost after a reload.
			info.AddValue(ServerPropertyName, this.Server);
		}
#pragma warning restore 1591

		/// <summary>
		/// Update the library entries displayName in the MRU-Item
		/// Item entry name is only stored as displayName in the MRU-Item. 
		/// </summary>
		/// <param name="libraryEntryDisplayName"></param>
		public void UpdateDisplayName(string libraryEntryDisplayName)
		{
			this.name = libraryEntryDisplayName;
		}

	}
}
