/*
 * Web UI handler for the Google Analytics adapter, built on GoogleWebUIHandlerBase with the given
 * OAuth settings. Checking a signed-in account is delegated to
 * GoogleAnalyticsAdapterConnection.ValidateAccount, and a successful build yields a new
 * GoogleAnalyticsAdapter.
 */
using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.GoogleCommon;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    /// <summary>
    /// Web user handler for the Google Analytics Adapter.
    /// </summary>
    internal class GoogleAnalyticsWebUIHandler : GoogleWebUIHandlerBase
    {
        internal GoogleAnalyticsWebUIHandler(GoogleOAuthSettings googleClientSettings)
            : base(googleClientSettings)
        {
        }

        protected override string ValidateAccount(GoogleUserCredential userCredential, CancellationToken cancellationToken)
        {
            // Returns whatever string the connection's static check returns for this credential.
            return GoogleAnalyticsAdapterConnection.ValidateAccount(userCredential, cancellationToken);
        }

        /// <inheritdoc />
        protected override DataAdapter BuildCore(IReadOnlyDictionary<string, string> parameters, CancellationToken cancellationToken)
        {
            // The parameters are not read; every build returns a new adapter instance.
            return new GoogleAnalyticsAdapter();
        }
    }
}
