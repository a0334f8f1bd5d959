/*
 * Wraps the item types in a read-only dictionary keyed by Name, and each member forwards to that
 * dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>A mapping of <see cref="AdapterLibraryItemType"/> instances based on <see cref="AdapterLibraryItemType.Name"/>.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryItemTypes : IReadOnlyDictionary<string, AdapterLibraryItemType> {
		private readonly IReadOnlyDictionary<string, AdapterLibraryItemType> types;

		internal AdapterLibraryItemTypes(IEnumerable<AdapterLibraryItemType> types) {
			// ToDictionary uses the default string comparer, so keys are case-sensitive. A
			// duplicate Name throws ArgumentException, and a null Name throws
			// ArgumentNullException.
			this.types = types.ToDictionary(t => t.Name);
		}

		public IEnumerator<KeyValuePair<string, AdapterLibraryItemType>> GetEnumerator() {
			return types.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public int Count { get { return types.Count; } }

		public bool ContainsKey(string key) {
			return types.ContainsKey(key);
		}

		public bool TryGetValue(string key, out AdapterLibraryItemType value) {
			return types.TryGetValue(key, out value);
		}

		/// <summary>
		/// An unknown name throws KeyNotFoundException; use TryGetValue when the name may be
		/// missing.
		/// </summary>
		public AdapterLibraryItemType this[string key] { get { return types[key]; } }

		public IEnumerable<string> Keys { get { return types.Keys; } }

		public IEnumerable<AdapterLibraryItemType> Values { get { return types.Values; } }
	}
}
