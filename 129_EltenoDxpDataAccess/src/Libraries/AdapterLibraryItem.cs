using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Metadata about a data library item.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryItem {

		internal AdapterLibraryItem(string id, string title, string description, string parentPath, DateTime? modified, AdapterLibraryItemType type, bool isEnabled, string warningDescription, ReadOnlyAttributes attributes) {
			// An Unspecified kind is rejected so that Modified can always be converted to UTC or
			// local time without guessing.
			if (modified.HasValue)
				Robustness.Validate(modified.Value.Kind != DateTimeKind.Unspecified, "The 'modified' date time must specify a DateTimeKind.");
			Id = id;
			Title = title;
			Description = description;
			ParentPath = parentPath;
			Modified = modified;
			ItemType = type;
			IsEnabled = isEnabled;
			WarningDescription = warningDescription;
			// The attributes are stored by reference without copying. The builder defaults them to
			// an empty set, not null.
			Attributes = attributes;
		}

		/// <summary>Gets an indicator value if the item is enabled or not. If it is disabled items cannot be selected and a <see cref="WarningDescription"/> can be given. Default value is 'true'.</summary>
		public bool IsEnabled { get; }

		/// <summary>Gets a warning description if the item is disabled. This should be a short expression explaining why this item can't be selected. Default value is 'null'.</summary>
		public string WarningDescription { get; }

		/// <summary>Gets the identifier of the item.</summary>
		public string Id { get; }

		/// <summary>Gets the title of the item.</summary>
		public string Title { get; }

		/// <summary>Gets the description of the item.</summary>
		public string Description { get; }

		/// <summary>Gets the path of the parent item.</summary>
		public string ParentPath { get; }

		/// <summary>Gets the date and time stamp of the item if applicable. The returned date time will have <see cref="System.DateTimeKind"/> specified.</summary>
		public DateTime? Modified { get; }

		/// <summary>Gets the type of the item.</summary>
		public AdapterLibraryItemType ItemType { get; }

		/// <summary>Gets the attributes including items such as TABLE, SCHEMA, URL, CATALOG, etc.</summary>
		public ReadOnlyAttributes Attributes { get; }

		/// <summary>Downgrades this instance to a less-rich, structurally identical instance of <see cref="AdapterLibraryItemInfo"/>.</summary>
		public AdapterLibraryItemInfo ToAdapterLibraryItemInfo() {
			// Only the item type's Name and IsFolder carry over. Description, path, dates, enabled
			// state and the type's icons are lost.
			return new AdapterLibraryItemInfo(Id, Title, ItemType.Name, ItemType.IsFolder, Attributes);
		}

		/// <summary>Downgrades this <see cref="AdapterLibraryItem"/> instance to a less-rich <see cref="AdapterLibraryItemInfo"/> instance.</summary>
		/// <param name="item">The rich item instance.</param>
		[DataAccessApi]
		public static implicit operator AdapterLibraryItemInfo(AdapterLibraryItem item) {
			// A null item throws a NullReferenceException here rather than converting to null.
			return item.ToAdapterLibraryItemInfo();
		}

		/// <summary>Initializes a new instance of the <see cref="Builder"/> class.</summary>
		/// <param name="id"><see cref="Id"/>.</param>
		/// <param name="title"><see cref="Title"/>.</param>
		public static Builder Create(string id, string title) {
			// The id and title must not be null; the Builder constructor checks them.
			return new Builder(id, title);
		}

		/// <summary>Builds a <see cref="AdapterLibraryItem"/> instance.</summary>
		[DataAccessApi]
		public sealed class Builder {
			private readonly string id;
			private readonly string title;
			private string description;
			private string parentPath;
			private string warningDescription;
			private DateTime? modified;
			/// <summary>
			/// Items are enabled unless Enabled(false) or Disabled is called.
			/// </summary>
			private bool enabled = true;
			/// <summary>
			/// Without a call to Type, the item gets the internal Undefined type, which is not a
			/// folder and uses the data connection icon.
			/// </summary>
			private AdapterLibraryItemType itemType = AdapterLibraryItemType.Undefined;
			/// <summary>
			/// The attributes start empty, so Attributes is non-null even when no attributes were
			/// set.
			/// </summary>
			private ReadOnlyAttributes attributes = new();

			internal Builder(string id, string title) {
				Robustness.ValidateArgumentNotNull(nameof(id), id);
				Robustness.ValidateArgumentNotNull(nameof(title), title);
				this.id = id;
				this.title = title;
			}

			/// <summary>Sets the <see cref="AdapterLibraryItem.Description"/>.</summary>
			/// <param name="value">The description value.</param>
			public Builder Description(string value) {
				this.description = value;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryItem.ParentPath"/>.</summary>
			/// <param name="value">The parent path value.</param>
			public Builder ParentPath(string value) {
				this.parentPath = value;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryItem.IsEnabled"/>. Default value is 'true'.</summary>
			/// <param name="value">The enabled value.</param>
			public Builder Enabled(bool value) {
				this.enabled = value;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryItem.IsEnabled"/> and <see cref="AdapterLibraryItem.WarningDescription"/>.</summary>
			/// <param name="reason">The error message to expand upon why this item is disabled.</param>
			public Builder Disabled(string reason) {
				// Disabling always records the reason. A null reason leaves the item disabled with
				// no warning text.
				return Enabled(false).WarningDescription(reason);
			}

			/// <summary>Sets the <see cref="AdapterLibraryItem.WarningDescription"/>. Default value is 'null'.</summary>
			/// <param name="value">The warning value.</param>
			public Builder WarningDescription(string value) {
				this.warningDescription = value;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryItem.Modified"/>.</summary>
			/// <param name="value">The modified value.</param>
			public Builder Modified(DateTime value) {
				// The DateTimeKind is not checked here; an Unspecified kind only fails when Build
				// runs.
				this.modified = value;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryItem.ItemType"/>. Default value is an undefined item type.</summary>
			/// <param name="value">The item type.</param>
			public Builder Type(AdapterLibraryItemType value) {
				this.itemType = value;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryItem.Attributes"/>.</summary>
			/// <param name="attributes">The attributes, possibly including SCHEMA, TABLE, URL, ETC.</param>
			public Builder Attributes(IDictionary<string, string> attributes) {
				// The dictionary is wrapped when this method is called, so what happens to later
				// changes to it depends on ReadOnlyAttributes.
				this.attributes = new ReadOnlyAttributes(attributes);
				return this;
			}

			/// <summary>Builds a <see cref="AdapterLibraryItem"/> instance using the current properties.</summary>
			public AdapterLibraryItem Build() {
				// The date time kind is checked here, so Build may throw for a modified value
				// whose kind is Unspecified.
				return new AdapterLibraryItem(id, title, description, parentPath, modified, itemType, enabled, warningDescription, attributes);
			}

			[DataAccessApi]
			public static implicit operator AdapterLibraryItem(Builder b) {
				return b.Build();
			}
		}
	}
}
