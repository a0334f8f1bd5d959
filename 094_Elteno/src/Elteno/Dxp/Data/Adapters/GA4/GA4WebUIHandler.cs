/*
 * Fits GA4 into the Google web UI base. Account validation is delegated to
 * GA4AdapterConnection.ValidateAccount, and building returns a new GA4Adapter.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;
using System.Collections.Generic;
using System.Threading;

namespace Elteno.Dxp.Data.Adapters.GA4
{
    internal class GA4WebUIHandler : GoogleWebUIHandlerBase
    {
        internal GA4WebUIHandler(GoogleOAuthSettings googleClientSettings) : base(googleClientSettings)
        {
        }

        protected override string ValidateAccount(GoogleUserCredential userCredential, CancellationToken cancellationToken)
        {
            return GA4AdapterConnection.ValidateAccount(userCredential, cancellationToken);
        }

        /// <summary>
        /// The parameters and the token are unused; each call returns a fresh GA4Adapter.
        /// </summary>
        protected override DataAdapter BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            return new GA4Adapter();
        }
    }
}
