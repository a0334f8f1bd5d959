using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Metadata about a data library item.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryItemInfo {

		internal AdapterLibraryItemInfo(string id, string title, string typeName, bool isFolder, IDictionary<string, string> attributes) {
			Id = id;
			Title = title;
			TypeName = typeName;
			IsFolder = isFolder;
			// The attributes are wrapped in a new ReadOnlyAttributes, even when the argument
			// already is one.
			Attributes = new ReadOnlyAttributes(attributes);
		}

		/// <summary>Gets the identifier of the item.</summary>
		public string Id { get; }

		/// <summary>Gets the title of the item.</summary>
		public string Title { get; }

		/// <summary>Gets the type name.</summary>
		public string TypeName { get; }

		/// <summary>Gets an indicator value if the item is a folder or not.</summary>
		public bool IsFolder { get; }

		/// <summary>Gets the attributes including items such as TABLE, SCHEMA, URL, CATALOG, etc.</summary>
		public ReadOnlyAttributes Attributes { get; }
	}
}
