/*
 * Gets an adapter token by reusing the service's current token, or else by falling back to browser
 * sign-in.
 */
using System;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Forms.Data.Access
{
    internal sealed class TibcoCloudTokenAuthenticationController
    {
        readonly ITokenAuthenticationService tokenAuthenticationService;

        public TibcoCloudTokenAuthenticationController(ITokenAuthenticationService tokenAuthenticationService)
        {
            this.tokenAuthenticationService = tokenAuthenticationService;
        }

        public AdapterToken GetTokenCredentials(TokenAuthenticationSettingsComputer settingsComputer, CancellationToken cancellationToken)
        {
	        var authenticationSettings = settingsComputer(cancellationToken);
	        var tokenResult = tokenAuthenticationService.GetCurrentToken(authenticationSettings);
	        // Unwrap chooses by outcome: an existing token is returned as is, a missing one
	        // triggers browser authentication with the same settings and cancellation token, and
	        // an error is thrown as its exception.
	        return tokenResult.Unwrap(
		        token => token,
		        () => tokenAuthenticationService.AuthenticateUsingBrowser(authenticationSettings, cancellationToken),
		        error => throw error.Exception());
        }
    }
}
