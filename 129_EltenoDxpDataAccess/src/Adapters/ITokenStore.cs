/*
 * Stores, reads and removes adapter token handles by key; reading returns an enumerable, so one
 * key may yield several handles or none.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Adapters {
	/// <summary>
	/// Base class for token stores.
	/// </summary>
	internal interface ITokenStore {
		IEnumerable<AdapterTokenHandle> GetTokens(AdapterTokenKey key);
		void StoreToken(AdapterTokenHandle handle);
		void RemoveToken(AdapterTokenKey key);
	}
}
