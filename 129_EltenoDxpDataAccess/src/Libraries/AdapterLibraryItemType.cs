using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Meta data about data library item types.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryItemType {
		/// <summary>
		/// The display name is resolved on each read, so it follows the current localization
		/// instead of the one in effect when the type was created.
		/// </summary>
		private readonly Func<string> displayNameGetter;

		internal AdapterLibraryItemType(string name, Func<string> displayNameGetter, AdapterLibraryItemIcon icon, AdapterLibraryItemIcon disabledIcon, bool isFolder) {
			Name = name;
			this.displayNameGetter = displayNameGetter;
			Icon = icon;
			IconDisabled = disabledIcon;
			IsFolder = isFolder;
		}

		/// <summary>Gets the name of the type. This is a unique short name for the type.</summary>
		public string Name { get; }

		/// <summary>Gets the display name of the type.</summary>
		public string DisplayName { get { return displayNameGetter(); } }

		/// <summary>Gets the icon of the item type.</summary>
		public AdapterLibraryItemIcon Icon { get; }

		/// <summary>Gets the icon of the item type when disabled. The value 'null' will indicate that this item has no disabled icon (item will have the same icon when enabled and disabled).</summary>
		public AdapterLibraryItemIcon IconDisabled { get; }

		/// <summary>
		/// This is internal because only the built-in folder type and CreateFolder set it; item
		/// infos copy it.
		/// </summary>
		internal bool IsFolder { get; }

		/// <summary>Initializes a new instance of the <see cref="Builder"/> class.</summary>
		/// <param name="name"><see cref="Name"/>.</param>
		/// <param name="displayNameGetter">Resolves <see cref="DisplayName"/>.</param>
		public static Builder Create(string name, Func<string> displayNameGetter) {
			return new Builder(name, displayNameGetter, false);
		}

		/// <summary>Initializes a new instance of the <see cref="Builder"/> class.</summary>
		/// <param name="name"><see cref="Name"/>.</param>
		/// <param name="displayNameGetter">Resolves <see cref="DisplayName"/>.</param>
		public static Builder CreateFolder(string name, Func<string> displayNameGetter) {
			return new Builder(name, displayNameGetter, true);
		}

		/// <summary>Gets all built-in <see cref="AdapterLibraryItemType"/> instances.</summary>
		internal static IEnumerable<AdapterLibraryItemType> EnumerateDefaultItemTypes() {
			// The names of these built-in types must not collide with custom types, because
			// AdapterLibraryItemTypes keys by name and throws on duplicates.
			yield return Folder;
			yield return Undefined;
		}

		/// <summary>Represents the folder item type.</summary>
		public static readonly AdapterLibraryItemType Folder = new("Elteno.BuiltIn.Folder", () => string.Empty, AdapterLibraryItemIcon.Folder, null, true);

		/// <summary>Represents an undefined/generic item type.</summary>
		internal static readonly AdapterLibraryItemType Undefined = new("Elteno.BuiltIn.Undefined", () => string.Empty, AdapterLibraryItemIcon.DataConnection, null, false);

		/// <summary>A builder class to help create <see cref="AdapterLibraryItemType"/> instances.</summary>
		public sealed class Builder {
			private readonly string name;
			private readonly Func<string> displayNameGetter;
			private readonly bool isFolder;
			/// <summary>
			/// A null disabled icon means the item looks the same whether it is enabled or
			/// disabled.
			/// </summary>
			private AdapterLibraryItemIcon iconDisabled = null;
			/// <summary>
			/// Non-folder types use the data connection icon unless Icon is called.
			/// </summary>
			private AdapterLibraryItemIcon icon = AdapterLibraryItemIcon.DataConnection;

			internal Builder(string name, Func<string> displayNameGetter, bool isFolder) {
				this.name = name;
				this.displayNameGetter = displayNameGetter;
				this.isFolder = isFolder;
			}

			/// <summary>Sets a custom icon for this item type.</summary>
			/// <param name="icon">The icon.</param>
			public Builder Icon(AdapterLibraryItemIcon icon) {
				// Null is rejected, so the disabled icon can only be reset to null by leaving it
				// unset.
				Robustness.ValidateArgumentNotNull(nameof(icon), icon);
				this.icon = icon;
				return this;
			}

			/// <summary>Sets a custom disabled icon for this item type.</summary>
			/// <param name="icon">The icon.</param>
			public Builder IconDisabled(AdapterLibraryItemIcon icon) {
				Robustness.ValidateArgumentNotNull(nameof(icon), icon);
				this.iconDisabled = icon;
				return this;
			}

			/// <summary>Builds a <see cref="AdapterLibraryItemType"/> instance using the current properties.</summary>
			public AdapterLibraryItemType Build() {
				// Name and getter are not validated, so a null getter only fails when DisplayName
				// is read.
				return new AdapterLibraryItemType(name, displayNameGetter, icon, iconDisabled, isFolder);
			}

			[DataAccessApi]
			public static implicit operator AdapterLibraryItemType(Builder b) {
				return b.Build();
			}
		}
	}
}
