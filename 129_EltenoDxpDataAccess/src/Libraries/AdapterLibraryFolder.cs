using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Metadata about a data library folder.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryFolder {

		internal AdapterLibraryFolder(IEnumerable<AdapterLibraryItem> ancestors, IEnumerable<AdapterLibraryItem> items) {
			// Both sequences are copied into lists, so later changes to the source do not affect
			// the folder. Null arguments throw.
			Ancestors = ancestors.ToList();
			Items = items.ToList();
		}

		/// <summary>Gets the sequence of ancestors to the folder being examined. The first element of which is directly under the root folder, and the last element is the parent folder of the folder being examined.</summary>
		public IReadOnlyList<AdapterLibraryItem> Ancestors {
			get;
		}

		/// <summary>Gets the sequence of library items directly inside the folder being examined.</summary>
		public IReadOnlyList<AdapterLibraryItem> Items {
			get;
		}
	}
}
