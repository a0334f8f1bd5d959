using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Elteno.Dxp.Framework.UserDirectory;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using Elteno.Dxp.Internal;
using ServerFields = Elteno.Dxp.Services.ZalviniaSoapServices.Fields;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Represents an entry in the library. An entry can be a server object or a folder.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "Property is cached.")]
	internal class LibraryEntry : IDataCacheValueType
	{
		[DoNotUseOutsideAssembly]
		internal const string RootElementPath = "/";                       // must end with "/"
		private const string PathSeparator = "/";
		private const char PathSeparatorChar = '/';

        /// <summary>
        /// Fields which are ignored when saving
        /// </summary>
        [Flags]
        public enum Fields
        {
            /// <summary>
            /// No fields
            /// </summary>
            Default = 0,

            /// <summary>
            /// Properties
            /// </summary>
            Properties = 1,

            /// <summary>
            /// Permissions
            /// </summary>
            Permissions = 2,

            /// <summary>
            /// Dependencies
            /// </summary>
            Dependencies = 4,

            /// <summary>
            /// Path
            /// </summary>
            Path = 8,

            /// <summary>
            /// Favorite field
            /// </summary>
            Favorite = 16,

            /// <summary>
            /// The item's content.
            /// </summary>
            Content = 32,

            /// <summary>
            /// The hash of the item's content.
            /// </summary>
            ContentHash = 64,

            /// <summary>
            /// The item's data.
            /// </summary>
            Data = 128,

            /// <summary>
            /// Whether the item's data has changed since it was stored.
            /// </summary>
            DataIsDirty = 256,

            /// <summary>
            /// The domain parts of the item.
            /// </summary>
            DomainParts = 512,

            /// <summary>
            /// A preview image of the item; no conversion requests it, so it only matters in masks.
            /// </summary>
            Preview = 1024,

            /// <summary>
            /// No fields: another name of <see cref="Default"/>.
            /// </summary>
            None = Default,

            /// <summary>
            /// The id, title, description, type and parent are always read: another name of <see cref="Default"/>.
            /// </summary>
            Id = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            IdType = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            Title = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            Description = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            Type = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            ItemType = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            ParentId = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            DisplayName = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            Name = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            Parent = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            IsRoot = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            ModifiedDate = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            ModifiedByName = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            ExtendedType = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            BaseFields = Default,

            /// <summary>Another name of <see cref="Default"/> (always read).</summary>
            ExportVersion = Default,

            /// <summary>
            /// The item's metadata: another name of <see cref="Properties"/>.
            /// </summary>
            Metadata = Properties,

            /// <summary>
            /// The item's location: another name of <see cref="Path"/>.
            /// </summary>
            Location = Path,

            /// <summary>
            /// The item's preview: another name of <see cref="Preview"/>.
            /// </summary>
            ContentPreview = Preview,

            /// <summary>
            /// The items the item is associated with: another name of <see cref="Dependencies"/>.
            /// </summary>
            Associations = Dependencies,

            /// <summary>
            /// The ids of the items related to the item: another name of <see cref="Dependencies"/>.
            /// </summary>
            RelatedItemIds = Dependencies,

            /// <summary>
            /// The item's versions; no field of their own is fetched, so it is another name of <see cref="Default"/>.
            /// </summary>
            Versions = Default,

            /// <summary>
            /// All fields except the favorite field
            /// </summary>
            All = Properties | Permissions | Dependencies | Path
        }

        internal static class Limitations
        {
            public static int MaxDescriptionLength { get { return 1000; } }
            public static int MaxTitleLength { get { return 256; } }
            public static int MaxFormatVersionLength { get { return 50; } }
            public static int MaxPropertyNameLength { get { return 150; } }
            public static string ForbiddenTitleCharacters { get { return "<>:\"/\\|?*";} }
        }

        private const string DisplayNameProperty = "elteno.DisplayName";

		/// <summary>
		/// Creates a new unsaved entry with the specified entry attributes
		/// </summary>
		/// <param name="itemType">Type of library entry</param>
		/// <param name="parentId">The id of the parent library entry which refers to a library folder</param>
		/// <param name="title">The name of the library entry</param>
		/// <param name="formatVersion">The format version of the library entry</param>
		/// <param name="description">description of the library entry</param>
		internal LibraryEntry(InternalLibraryItemType itemType, Guid parentId, string title, string formatVersion, string description)
			: this()
		{
			Robustness.ValidateArgumentNotNull("itemType", itemType);

			this.Id = Guid.Empty;
			this.itemType = itemType;
			this.ParentId = parentId;
			this.Title = title;
			this.FormatVersion = formatVersion;
			this.Description = description;
		}

        /// <summary>
        /// Clones an existing library entry
        /// </summary>
        /// <param name="entry">the entry to be cloned</param>
        private LibraryEntry(LibraryEntry entry)
			: this()
		{
			this.id = entry.Id;
			this.itemType = entry.ItemType;
			this.parentId = entry.ParentId;
			this.title = entry.Title;
			this.formatVersion = entry.FormatVersion;
			this.description = entry.Description;
			this.createdBy = entry.CreatedBy;
			this.modifiedBy = entry.ModifiedBy;
			this.modifiedDate = entry.ModifiedDate;
			this.createdDate = entry.CreatedDate;
			this.accessedDate = entry.AccessedDate;
			this.size = entry.Size;
			this.hidden = entry.Hidden;
			this.folderType = entry.FolderType;
			this.isFavorite = entry.IsFavoriteField;
			this.favoriteCount = entry.FavoriteCount;
			this.isFavoriteCountSpecified = entry.IsFavoriteCountSpecified;
			this.isfavoriteSpecified = entry.IsFavoriteSpecified;
		}

		/// <summary>
		/// Creates a library entry from an internal server object. 
		/// </summary>
		/// <param name="item"></param>
		[DoNotUseOutsideAssembly]
		internal LibraryEntry(Elteno.Dxp.Services.ZalviniaSoapServices.LibraryItem item)
			: this()
		{
			Robustness.ValidateArgumentNotNull("item", item);

			this.id = Elteno.Dxp.Services.GuidConverter.Convert(item.id);
			this.itemType = new InternalLibraryItemType(item.type);
			this.parentId = Elteno.Dxp.Services.GuidConverter.Convert(item.parentId);
			this.title = item.title;
			this.formatVersion = item.formatVersion ?? string.Empty;
			this.description = InternalLibraryManager.FixDescription(item.description);
			this.createdBy = UserDirectoryUtil.ConvertUser(item.createdBy);
			this.modifiedBy = UserDirectoryUtil.ConvertUser(item.modifiedBy);
			this.createdDate = item.created;
			this.modifiedDate = item.modified;
			this.accessedDate = item.accessed;
			this.size = item.size;
			this.hidden = item.hidden;
			this.folderType = item.folderType;
			this.isFavorite = item.isFavorite;
			this.favoriteCount = item.favoriteCount;
			this.isFavoriteCountSpecified = item.favoriteCountSpecified;
			this.isfavoriteSpecified = item.isFavoriteSpecified;

			Fields fieldsSet = LibraryEntry.Convert(item.fieldsSet);

			if ((fieldsSet & Fields.Path) == Fields.Path)
			{
				this.Path = item.path;
			}

			if ((fieldsSet & Fields.Permissions) == Fields.Permissions)
			{
				this.Permissions = LibraryAccessControlManager.Convert(item.permissions);
			}

			if ((fieldsSet & Fields.Properties) == Fields.Properties)
			{
				this.Properties = new LibraryPropertyCollection(item.properties);
			}

			if ((fieldsSet & Fields.Dependencies) == Fields.Dependencies)
			{
				this.Dependencies = item.dependencies;
			}			
		}
		
		internal LibraryEntry(LibraryItem item)
			: this()
		{
			Robustness.ValidateArgumentNotNull("item", item);

			this.id = item.Id;
			this.itemType = InternalLibraryItemType.Get(item.ItemType.LibraryEntryType);
			this.parentId = item.ParentId;
			this.title = item.Title;
			this.formatVersion = item.FormatVersion;
			this.description = InternalLibraryManager.FixDescription(item.Description);
			this.createdDate = item.Created;
			this.modifiedDate = item.LastModified;
			this.accessedDate = item.LastAccess;
			this.size = item.ContentSize;
			this.Path = item.Path;
			this.Properties = new LibraryPropertyCollection(item.Properties);
		}

        internal LibraryEntry Clone(Fields validFields)
		{
			var entry = new LibraryEntry(this);

			if (this.HasField(Fields.Path) && (validFields & Fields.Path) == Fields.Path)
			{
				entry.path = this.path;
				entry.validFields = entry.validFields | Fields.Path;
			}
			if (this.HasField(Fields.Properties) && (validFields & Fields.Properties) == Fields.Properties)
			{
				entry.properties = this.properties.Clone();
				entry.validFields = entry.validFields | Fields.Properties;
			}
			else if ((validFields & Fields.Properties) == Fields.Properties)
			{
				entry.properties = new LibraryPropertyCollection();
				entry.validFields = entry.validFields | Fields.Properties;
			}
			if (this.HasField(Fields.Permissions) && (validFields & Fields.Permissions) == Fields.Permissions)
			{
				entry.permissions = Permissions.None;
				if ((this.permissions & Permissions.None) != 0)
				{
					entry.permissions = entry.permissions | Permissions.None;
				}

				if ((this.permissions & Permissions.Execute) != 0)
				{
					entry.permissions = entry.permissions | Permissions.Execute;
				}
				if ((this.permissions & Permissions.Owner) != 0)
				{
					entry.permissions = entry.permissions | Permissions.Owner;
				}
				if ((this.permissions & Permissions.Read) != 0)
				{
					entry.permissions = entry.permissions | Permissions.Read;
				}
				if ((this.permissions & Permissions.Write) != 0)
				{
					entry.permissions = entry.permissions | Permissions.Write;
				}
				entry.validFields = entry.validFields | Fields.Permissions;
			}
			else if ((validFields & Fields.Permissions) == Fields.Permissions)
			{
				entry.permissions = Permissions.None;
				entry.validFields = entry.validFields | Fields.Permissions;
			}

			if (this.HasField(Fields.Dependencies) && (validFields & Fields.Dependencies) == Fields.Dependencies)
			{
				entry.dependencies = new RequiredItem[this.dependencies.Length];
				for (int i = 0; i < this.dependencies.Length; i++)
				{
					entry.dependencies[i] = new RequiredItem();
					entry.dependencies[i].item = this.dependencies[i].item;
					entry.dependencies[i].cascadingDelete = this.dependencies[i].cascadingDelete;
					entry.dependencies[i].description = this.dependencies[i].description;
				}
				entry.validFields = entry.validFields | Fields.Dependencies;
			}
			else if ((validFields & Fields.Dependencies) == Fields.Dependencies)
			{
				entry.dependencies = new RequiredItem[] { };
				entry.validFields = entry.validFields | Fields.Dependencies;
			}
			return entry;
		}

		/// <summary>
		/// Factory method to create an unsaved library entry.
		/// </summary>
		/// <param name="type">The type of the entry to be created.</param>
		/// <param name="parentId">The id of the parent library entry which refers to a library folder.</param>
		/// <param name="title">The name of the library entry.</param>
		/// <param name="description">The description of the library entry.</param>
		/// <returns>The created library entry.</returns>
		public static LibraryEntry CreateUnsavedEntry(InternalLibraryItemType type, Guid parentId, string title, string description)
		{
			return new LibraryEntry(type, parentId, title, null, description);
		}


		/// <summary>
		/// Gets the fields which are valid for this library entry instance. Only valid fields are sent when saving changes.
		/// </summary>
		public Fields ValidFields
		{
			get { return this.validFields; }
		}

		/// <summary>
		/// Returns the id
		/// </summary>
		public Guid Id
		{
			get { return this.id; }
			private set
			{
				Robustness.ValidateArgumentNotNull("id", value);

				this.id = value;
			}
		}

		/// <summary>
		/// Returns the id as a string, or <code>null</code> if the library entry is unsaved. 
		/// </summary>
		public string IdAsString
		{
			get
			{
				if (!this.IsSaved)
				{
					return null;
				}

				return Elteno.Dxp.Services.GuidConverter.Convert(this.id);
			}
		}

		/// <summary>
		/// Returns the parentId.
		/// </summary>
		public Guid ParentId
		{
			get { return this.parentId; }
			private set
			{
				Robustness.ValidateArgumentNotNull("parentId", value);

				this.parentId = value;
			}
		}

		/// <summary>
		/// Returns the title.
		/// </summary>
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				this.title = ValidateAndTrimEntryTitle(value);
			}
		}

        /// <summary>
        /// Returns the DisplayName or Title.
        /// </summary>
        public string DisplayName
        {
            get
            {
                List<string> name;
                if (this.Properties.TryGetProperty(DisplayNameProperty, out name) && name.Count > 0 && !string.IsNullOrWhiteSpace(name[0]))
                {
                    return name[0];
                }
                return this.title;
            }
        }

		/// <summary>
		/// Returns the description.
		/// </summary>
		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					string newValue = value.Trim();
					if (newValue.Length > LibraryEntry.Limitations.MaxDescriptionLength)
					{
						throw new LibraryException(LibraryExceptionFaultCode.Other,
							Localization.Format("Entry description is too long, maximum allowed is {0} characters.", LibraryEntry.Limitations.MaxDescriptionLength));
					}
					this.description = newValue;
				}
				else
				{
					this.description = null;
				}
			}
		}
		/// <summary>
		/// Returns the format version
		/// </summary>
		public string FormatVersion
		{
			get 
			{ 
				return this.formatVersion; 
			}
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					string newValue = value.Trim();
					if (newValue.Length > LibraryEntry.Limitations.MaxFormatVersionLength)
					{
						throw new LibraryException(LibraryExceptionFaultCode.Other, Localization.Format("Entry format version is too long, maximum allowed is {0} characters.", LibraryEntry.Limitations.MaxFormatVersionLength));
					}
					this.formatVersion = newValue;
				}
				else
				{
					this.formatVersion = null;
				}
			}
		}

		/// <summary>
		/// Returns the created date.
		/// </summary>
		public DateTime CreatedDate { get { return this.createdDate; } }

		/// <summary>
		/// Returns the user name of the user that created this library entry.
		/// </summary>
		public User CreatedBy { get { return this.createdBy; } }

		/// <summary>
		/// Returns the name which includes any domain name, e.g. domain\user.
		/// </summary>
		public string CreatedByName
		{
			get
			{
				if (this.createdBy != null)
				{
					return this.createdBy.CompositeName;					
				}
				else
				{
					return null;
				}
			}
		} 

		/// <summary>
		/// Returns the displayable name of the user that created this library entry.
		/// </summary>
		public string CreatedByDisplayName
		{
			get
			{
				if (this.createdBy != null)
				{
					return this.createdBy.DisplayName;
				}
				else
				{
					return null;
				}
			}
		}
		
		/// <summary>
		/// Returns the last modified date.
		/// </summary>
		public DateTime ModifiedDate { get { return this.modifiedDate; } }
		/// <summary>
		/// Returns the user name of the user that last modified this library entry.
		/// </summary>
		public User ModifiedBy { get { return this.modifiedBy; } }

		/// <summary>
		/// Returns the name which includes any domain name, e.g. domain\user.
		/// </summary>
		public string ModifiedByName
		{
			get
			{
				if (this.modifiedBy != null)
				{
					return this.modifiedBy.CompositeName;					
				}
				else
				{
					return null;
				}
			}
		} 

		/// <summary>
		/// Returns the displayable name of the user that last modified this library entry.
		/// </summary>
		public string ModifiedByDisplayName
		{
			get
			{
				if (this.modifiedBy != null)
				{
					return this.modifiedBy.DisplayName;
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the last accessed date.
		/// </summary>
		public DateTime AccessedDate { get { return this.accessedDate; } }
		/// <summary>
		/// Returns the file/folder size in bytes.
		/// </summary>
		public long Size { get { return this.size; } }
		/// <summary>
		/// Returns true if this entry should be hidden from normal users in user interfaces.
		/// </summary>
		public bool Hidden { get { return this.hidden; } }

		/// <summary>
		/// Returns true if this entry is the root folder.
		/// </summary>
		public bool IsRoot
		{
			get 
			{
				return this.parentId == Guid.Empty;
			}
		}

		/// <summary>
		/// Returns true if the entry is a folder.
		/// </summary>
		public bool IsFolder 
		{ 
			get 
			{
				return this.itemType.Type == InternalLibraryItemType.KnownType.Folder;
			} 
		}
		
		/// <summary>
		///  Gets or sets the entry required items. 
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">If <see cref="LibraryEntry.Fields.Dependencies"/> was not set when receiving the entry from the server.</exception>
		public RequiredItem[] Dependencies
		{
			get
			{
				this.ValidateField(Fields.Dependencies);
				return this.dependencies;
			}
			set
			{
				this.dependencies = value ?? new RequiredItem[0];
				this.validFields |= Fields.Dependencies;
			}
		}

		/// <summary>
		/// Returns the path of the parent folder.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">If <see cref="LibraryEntry.Fields.Path"/> was not set when receiving the entry from the server.</exception>
		public string ParentPath
		{
			get
			{
				this.ValidateField(Fields.Path);
				return GetParentPath(this.path);
			}
		}

		/// <summary>
		/// Returns the entry path.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">If <see cref="LibraryEntry.Fields.Path"/> was not set when receiving the entry from the server.</exception>
		public string Path
		{
			get
			{
				this.ValidateField(Fields.Path);
				return this.path;
			}
			private set
			{
				this.path = value ?? string.Empty;
				this.validFields |= Fields.Path;
			}
		}

		/// <summary>
		/// Returns the folder type
		/// </summary>
		public string FolderType { get { return this.folderType; } }


		/// <summary>
		/// Returns the permissions for the current user.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">If <see cref="LibraryEntry.Fields.Permissions"/> was not set when receiving the entry from the server.</exception>
		public Permissions Permissions
		{
			get
			{
				this.ValidateField(Fields.Permissions);
				return this.permissions;
			}
			private set
			{					
				this.permissions = value;
				this.validFields |= Fields.Permissions;
			}
		}

		/// <summary>
		/// Returns all the properties for this entry.
		/// </summary>
		public LibraryPropertyCollection Properties
		{
			get
			{
				if (this.properties == null)
				{
					this.properties = new LibraryPropertyCollection();
					this.validFields |= Fields.Properties;
				}
				return this.properties;
			}
			set
			{
				this.properties = value ?? new LibraryPropertyCollection();
				this.validFields |= Fields.Properties;
			}
		}

		/// <summary>
		/// Boolean value that is TRUE when the library item is marked as favorite for current user
		/// </summary>
		public bool IsFavoriteField
		{
			get { return this.isFavorite; }
		}

		/// <summary>
		/// The number of favorite pins that the library item has
		/// </summary>
		public long FavoriteCount
		{
			get { return this.favoriteCount; }
		}

		/// <summary>
		/// indicate whether FavoriteCount is specified in the web service call
		/// </summary>
		public bool IsFavoriteCountSpecified
		{
			get { return this.isFavoriteCountSpecified; }
		}

		/// <summary>
		/// indicates whether IsFavorite is specified in the web service call
		/// </summary>
		public bool IsFavoriteSpecified
		{
			get { return this.isfavoriteSpecified; }
		}

		/// <summary>
		/// Returns the item type of this entry.
		/// </summary>
		public InternalLibraryItemType ItemType
		{
			get 
			{
				return this.itemType;
			}
		}


		/// <summary>
		/// Returns true if this entry has an id, i.e. if it has been saved.
		/// </summary>
		internal bool IsSaved
		{
			get
			{
				return this.id != Guid.Empty;
			}
		}		

		/// <summary>
		/// Determines whether or not the specified field is set in <see cref="ValidFields"/>.
		/// </summary>
		public bool HasField(Fields field)
		{
			return (this.ValidFields & field) == field;
		}

		/// <summary>
		/// For debugging purposes
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendFormat("title={0}, ", this.title);
			sb.AppendFormat("itemType={0}, ", this.itemType);
			sb.AppendFormat("validFields={0}, ", this.validFields);			
			sb.AppendFormat("parentId={0}, ", this.parentId);
			sb.AppendFormat("id={0}, ", this.id);
			sb.AppendFormat("path={0}, ", this.path);
			sb.AppendFormat("description={0}, ", this.description);
			sb.AppendFormat("createdBy={0}, ", this.createdBy);
			sb.AppendFormat("modifiedBy={0}, ", this.modifiedBy);			
			sb.AppendFormat("createdDate={0}, ", this.createdDate);
			sb.AppendFormat("modifiedDate={0}, ", this.modifiedDate);			
			sb.AppendFormat("accessedDate={0}, ", this.accessedDate);
			sb.AppendFormat("size={0}, ", this.size);
			sb.AppendFormat("hidden={0}, ", this.hidden);			
			sb.AppendFormat("permissions={0}, ", this.permissions);			
			sb.AppendFormat("properties={0}, ", this.properties);
			sb.AppendFormat("dependencies={0}", this.dependencies != null ? this.dependencies.Length.ToString() : string.Empty);
			return sb.ToString();
		}
        /// <summary>
        /// Adds a dependency
        /// </summary>
        /// <param name="id">Id of the dependency</param>
        /// <param name="description">Description of the dependency</param>
        /// <param name="cascadingDelete">Cascading delete.</param>
        public void AddDependency(Guid id, string description, bool cascadingDelete)
        {
            var newDependency = new RequiredItem
            {
                item = Elteno.Dxp.Services.GuidConverter.Convert(id),
                description = description,
                cascadingDelete = cascadingDelete
            };

            lock (this)
            {
                if (this.dependencies == null)
                {
                    this.dependencies = new RequiredItem[1];
                    this.dependencies[0] = newDependency;
                    this.validFields |= Fields.Dependencies;
                    return;
                }

                var newDependencies = new RequiredItem[this.dependencies.Length + 1];
                this.dependencies.CopyTo(newDependencies, 0);
                newDependencies[newDependencies.Length - 1] = newDependency;
                this.dependencies = newDependencies;
            }
        }

		private LibraryEntry()
		{
			this.validFields = Fields.Default;
		}

		private string title = string.Empty;
		private string description = string.Empty;

		private Guid id;
		private Guid parentId;
		private string formatVersion;
        private readonly InternalLibraryItemType itemType;
        private readonly User createdBy;
        private readonly User modifiedBy;
        private readonly DateTime createdDate;
        private readonly DateTime modifiedDate;
        private readonly DateTime accessedDate;
        private readonly long size;
        private readonly bool hidden;
		private Fields validFields;
		private string folderType;
		
		private string path;
		private Permissions permissions;
		private LibraryPropertyCollection properties;
		private RequiredItem[] dependencies;
		private bool isFavorite;
		private long favoriteCount;
		private bool isFavoriteCountSpecified;
		private bool isfavoriteSpecified;

		private static Fields Convert(ServerFields[] fields)
		{
			Fields requestedFields = Fields.Default;
			if (fields != null)
			{
				foreach (ServerFields field in fields)
				{
					switch (field)
					{
						case ServerFields.Properties:
							{
								requestedFields |= Fields.Properties;
								break;
							}
						case ServerFields.Permissions:
							{
								requestedFields |= Fields.Permissions;
								break;
							}
						case ServerFields.Dependencies:
							{
								requestedFields |= Fields.Dependencies;
								break;
							}
						case ServerFields.Path:
							{
								requestedFields |= Fields.Path;
								break;
							}
						case ServerFields.Favorite:
							{
								requestedFields |= Fields.Favorite;
								break;
							}
						default:
							{
								continue;
							}
					}
				}
			}
			return requestedFields;
		}

		/// <summary>
		/// Converts a collection of fields types to a collection of server fields (to be sent when retrieving/saving entries).  
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static ServerFields[] ToServerType(Fields type)
		{
			var serverTypes = new List<ServerFields>();

			serverTypes.Add(ServerFields.Default);
			
			if ((type & Fields.Properties) != 0)
			{
				serverTypes.Add(ServerFields.Properties);
			}

			if ((type & Fields.Permissions) != 0)
			{
				serverTypes.Add(ServerFields.Permissions);
			}

			if ((type & Fields.Dependencies) != 0)
			{
				serverTypes.Add(ServerFields.Dependencies);
			}

			if ((type & Fields.Path) != 0)
			{
				serverTypes.Add(ServerFields.Path);
			}

			if ((type & Fields.Favorite) != 0)
			{
				serverTypes.Add(ServerFields.Favorite);
			}

			return serverTypes.ToArray();
		}

		#region Path

		/// <summary>
		/// Checks if the supplied entry path is the root entry path
		/// </summary>
		/// <param name="path">the path to check in normalized format or unformatted</param>
		/// <returns></returns>
		public static bool IsRootPath(string path)
		{
			return NormalizePath(path) == RootElementPath;
		}

		/// <summary>
		/// Returns the parent folder path of the given entry. Full path refers to entry path including the title
		/// e.g. /folder1/folder2/printscreen would return /folder1/folder2.
		/// </summary>
		/// <param name="fullPath">the full path not including the node children absolute path from root</param>
		/// <returns>parent full path; e.g. /folder1/folder2</returns>
		public static string GetParentPath(string fullPath)
		{
			string path = LibraryEntry.NormalizePath(fullPath);
			if (!IsRootPath(path))
			{
				return LibraryEntry.NormalizePath(path.Remove(path.LastIndexOf(PathSeparatorChar)));
			}
			return null;
		}

		/// <summary>
		/// Returns the title/name of the given entry path e.g. folder1/folder2/printscreen would return printscreen
		/// </summary>
		/// <param name="fullPath">the full path to the node included in the title</param>
		/// <returns>the title path e.g. /folder1/folder2/printscreen would return printscreen</returns>
		public static string GetTitleFromPath(string fullPath)
		{
			string path = LibraryEntry.NormalizePath(fullPath);
			if (!IsRootPath(path))
			{

				return path.Substring(path.LastIndexOf(PathSeparatorChar) + 1);
			}
			return null;
		}

		/// <summary>
		/// Concatenates the given folder path with an entry title or sub path, 
		/// e.g. /folder1 and subfolder1/file1 would result in /folder1/subfolder1/file1
		/// </summary>
		/// <param name="folder">the folder path</param>
		/// <param name="entryTitle">the title or node path to concatenate with the folder path e.g. /node/title or just title/</param>
		/// <returns>a normalized path including the two given paths concatenated with / before the entry title</returns>
		public static string CombinePath(string folder, string entryTitle)
		{
			Robustness.ValidateArgumentNotNull("entryTitle", entryTitle);
			string normalizedFolderPath = NormalizePath(folder);
			if (!normalizedFolderPath.EndsWith(PathSeparator, StringComparison.OrdinalIgnoreCase))
			{
				//if it's not root add a path separtor to allow combining to a path
				normalizedFolderPath += PathSeparator;
			}
			return NormalizePath(normalizedFolderPath + entryTitle.Trim());
		}

		/// <summary>
		/// Normalizes the path. The path will start with / and not end with / unless the path is the root,
		/// in which case the method returns /
		/// </summary>
		/// <param name="path">the path to normalize</param>
		/// <returns>normalized path</returns>
		public static string NormalizePath(string path)
		{
			if (string.IsNullOrEmpty(path) || path == RootElementPath)
			{
				return RootElementPath;
			}

			if (!path.StartsWith(PathSeparator, StringComparison.OrdinalIgnoreCase))
			{
				path = PathSeparator + path;
			}
			if (path.EndsWith(PathSeparator, StringComparison.OrdinalIgnoreCase))
			{
				path = path.TrimEnd(PathSeparatorChar);
			}
			return path;
		}

		/// <summary>
		/// Removes preceding "/" from a full path
		/// </summary>
		/// <param name="path">The path</param>
		/// <returns>The path without preceding "/"</returns>
		public static string MakeShortPath(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				return path.TrimStart(PathSeparatorChar);
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Goes down folder by folder and returns a list of the root, the parents and the path itself
		/// e.g. /folder1/folder2/folder3 would return ["/", "/folder1", "/folder1/folder2", "/folder1/folder2/folder3"]
		/// </summary>
		/// <param name="fullPath">the path to find parents in</param>
		/// <returns>a list of parent paths</returns>
		public static string[] GetParentPathList(string fullPath)
		{
			string path = LibraryEntry.NormalizePath(fullPath);
			if (string.IsNullOrEmpty(path) || path == RootElementPath)
			{
				return new string[] { RootElementPath };
			}
			string[] folders = path.Split(PathSeparatorChar);
			var paths = new List<string>();
			string currentPath = string.Empty;
			foreach (string folder in folders)
			{
				currentPath = LibraryEntry.CombinePath(currentPath, folder);
				paths.Add(currentPath);
			}
			return paths.ToArray();
		}

		/// <summary>
		/// Splits a path into folderPath and title
		/// </summary>
		public static void SplitPath(string path, out string folderPath, out string title)
		{
			path = LibraryEntry.NormalizePath(path);
			string[] folderArray = LibraryEntry.GetParentPathList(path);
			if (folderArray.Length == 0 || folderArray.Length == 1)
			{
				folderPath = RootElementPath;
				title = string.Empty;
			}
			else
			{
				folderPath = folderArray[folderArray.Length - 2];
				string[] titleArray = path.Split(PathSeparatorChar);
				title = titleArray[titleArray.Length - 1];
			}
		}
		#endregion

		internal T GetPropertyScalarValueOrDefault<T>(string propertyName, T defaultValue)
		{
			List<string> property;
			if (this.Properties.TryGetProperty(propertyName, out property) && property.Count != 0)
			{
				try
				{
					object value = System.Convert.ChangeType(property[0], typeof(T), CultureInfo.InvariantCulture);

					if (value != null)
					{
						return (T)value;
					}
				}
				catch (InvalidCastException)
				{
					//fall into return of error value
				}
				catch (FormatException)
				{
					//fall into return of error value
				}
				catch (OverflowException)
				{
					//fall into return of error value
				}
				catch (ArgumentNullException)
				{
					//fall into return of error value
				}
			}

			return defaultValue;
		}

		/// <summary>
		/// Validates that a title is valid and trims it (if needed). If it is not valid a <see cref="LibraryException"/> is thrown.
		/// </summary>
		/// <param name="title">The title to validate.</param>
		/// <returns>The trimmed title.</returns>
		/// <exception cref="ArgumentNullException">Thrown if <paramref name="title"/> was <c>null</c>.</exception>
		/// <exception cref="ArgumentException">Thrown if <paramref name="title"/> was an empty string.</exception>
		/// <exception cref="LibraryException">If title was NOT valid.</exception>
		internal static string ValidateAndTrimEntryTitle(string title)
		{
            Robustness.ValidateArgumentNotNullOrEmptyString("title", title);
			
			string retVal = title.Trim();
			if (retVal.Length > Limitations.MaxTitleLength)
			{
				throw new LibraryException(LibraryExceptionFaultCode.EntryTitleInvalid, Localization.Format("Entry title is too long, maximum allowed is {0} characters.", Limitations.MaxTitleLength));
			}
			if (retVal.LastIndexOfAny(Limitations.ForbiddenTitleCharacters.ToCharArray()) > -1)
			{
                throw new LibraryException(LibraryExceptionFaultCode.EntryTitleInvalid, Localization.Format("Entry title contains invalid characters."));
			}
			return retVal;
		}



		/// <summary>
		/// Creates a valid title from an input title by eliminating invalid characters from the title.
		/// </summary>
		/// <param name="title">The title to check.</param>
		/// <returns>A valid title.</returns>
		internal static string CreateValidTitle(string title)
		{			
			StringBuilder builder = new StringBuilder();
			foreach (char c in title)
			{
				if (IsValidChar(c))
				{
					builder.Append(c);
				}
			}
			if (builder.Length > Limitations.MaxTitleLength)
			{
				builder.Remove(Limitations.MaxTitleLength, builder.Length - Limitations.MaxTitleLength);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Determines whether or not the specified char is a valid char in a library entry name. Control characters
		/// and the forbidden title characters are regarded as invalid.
		/// </summary>
		internal static bool IsValidChar(char c)
		{
            if (c <= '\u001F' || c == '\u007F')
			{
				return false;
			}
			return (!LibraryEntry.Limitations.ForbiddenTitleCharacters.Contains(c.ToString()));
		}


		private void ValidateField(Fields field)
		{
			if (!this.HasField(field))
			{
				throw new ArgumentOutOfRangeException("field", this.ValidFields, "Field types are not set correctly for this operation.");
			}
		}

		#region IDataCacheValueType Members

		/// <summary>
		/// Returns the size of this entry in bytes.
		/// </summary>
		int IDataCacheValueType.ByteSize
		{
			get
			{
				int result = 32;			// object overhead
				
				result += 24;				// 3 * 8
				
				result += (this.title != null ? this.title.Length * 2 : 0);
				
				result += (this.description != null ? this.description.Length * 2 : 0);
				
				result += (this.formatVersion != null ? this.formatVersion.Length * 2 : 0);

				result += 8;				// createdby ref
				result += 8;				// modifiedby ref

				if (this.createdBy != null)
				{
					result += (this.createdBy.Id != null ? this.createdBy.Id.Length * 2 : 0);
					result += (this.createdBy.Name != null ? this.createdBy.Name.Length * 2: 0);
					result += (this.createdBy.DomainName != null ? this.createdBy.DomainName.Length * 2: 0);
					result += (this.createdBy.CompositeName != null ? this.createdBy.CompositeName.Length * 2: 0);
					result += (this.createdBy.DisplayName != null ? this.createdBy.DisplayName.Length * 2: 0);
					result += (this.createdBy.Email != null ? this.createdBy.Email.Length * 2: 0);
				}
				result += 8;

				if (this.modifiedBy != null)
				{
					result += (this.modifiedBy.Id != null ? this.modifiedBy.Id.Length * 2 : 0);
					result += (this.modifiedBy.Name != null ? this.modifiedBy.Name.Length * 2 : 0);
					result += (this.modifiedBy.DomainName != null ? this.modifiedBy.DomainName.Length * 2 : 0);
					result += (this.modifiedBy.CompositeName != null ? this.modifiedBy.CompositeName.Length * 2 : 0);
					result += (this.modifiedBy.DisplayName != null ? this.modifiedBy.DisplayName.Length * 2 : 0);
					result += (this.modifiedBy.Email != null ? this.modifiedBy.Email.Length * 2 : 0);
				}

				result += 24;				// 3 * 8
				result += 8;				// size
				result += 1;				// hidden

				result += 8;				// validFields
				result += 8;				// permissions
				
											// paths
				result += (this.path != null ? this.path.Length * 2 : 0);

				result += 8;				// properties ref
				result += 8;				// dependencies ref
				result += 8;

				// properties - measured outside

				result += (this.dependencies != null ? this.dependencies.Length * 8 : 0); // dependencies - collection ref, contents measured outside
				
				return result;				
			}
		}

		bool IDataCacheValueType.Immutable
		{
			get { return true; }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			get { return ((IDataCacheValueType) this).ByteSize; }
		}
		#endregion		
	}
}
