using System.Collections.Generic;
using System.Linq;


namespace Elteno.Dxp.Data.Access.Adapters {
	/// <summary>
	/// A token store that keeps the tokens of this process in memory only; several handles may
	/// share one key.
	/// </summary>
	internal sealed class InMemoryTokenStore : ITokenStore {
		private readonly object storeLock = new object();
		private readonly Dictionary<AdapterTokenKey, List<AdapterTokenHandle>> tokens = new Dictionary<AdapterTokenKey, List<AdapterTokenHandle>>();

		/// <summary>
		/// The handles stored under the key, none when there are none.
		/// </summary>
		public IEnumerable<AdapterTokenHandle> GetTokens(AdapterTokenKey key) {
			lock (storeLock) {
				List<AdapterTokenHandle> handles;
				return tokens.TryGetValue(key, out handles) ? handles.ToList() : new List<AdapterTokenHandle>();
			}
		}

		/// <summary>
		/// Stores the handle under its key.
		/// </summary>
		public void StoreToken(AdapterTokenHandle handle) {
			lock (storeLock) {
				List<AdapterTokenHandle> handles;
				if (!tokens.TryGetValue(handle.Key, out handles)) {
					handles = new List<AdapterTokenHandle>();
					tokens.Add(handle.Key, handles);
				}
				if (!handles.Contains(handle)) {
					handles.Add(handle);
				}
			}
		}

		/// <summary>
		/// Removes every handle stored under the key.
		/// </summary>
		public void RemoveToken(AdapterTokenKey key) {
			lock (storeLock) {
				tokens.Remove(key);
			}
		}
	}
}
