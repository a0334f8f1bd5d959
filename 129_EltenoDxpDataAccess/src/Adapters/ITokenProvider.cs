using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;


namespace Elteno.Dxp.Data.Access.Adapters {
	/// <summary>
	/// Capable of providing access to tokens. An ITokenProvider is the access to a given store which may or may not
	/// be current for the executing thread.
	/// </summary>
	internal interface ITokenProvider {
		/// <summary>
		/// Tokens come from a store that may not be the current thread's store.
		/// </summary>
		IEnumerable<AdapterTokenWrapper> GetTokens();
		void InvalidateToken(AdapterToken token);
		/// <summary>
		/// The token is returned through the out parameter rather than as a return value.
		/// </summary>
		void GetTokenFromEltenoServer(Uri issuer, OAuth2Scope scope, string resource, out AdapterTokenWrapper token);
	}
}
