/*
 * Supplies adapter tokens from the current user's OAuth2 sign-in. GetTokens is a lazy iterator
 * that yields at most one integrated token, and yields nothing when the user is not signed in with
 * OAuth2 or no issuer URI is available.
 */
using System;
using System.Collections.Generic;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Forms.Data
{
    internal sealed class FormsAdapterTokenProvider : ITokenProvider
    {
        private readonly TenantUrl integratedTokenIssuer;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(FormsAdapterTokenProvider));

        public FormsAdapterTokenProvider(TenantUrl integratedTokenIssuer)
        {
            this.integratedTokenIssuer = integratedTokenIssuer;
        }

        public IEnumerable<AdapterTokenWrapper> GetTokens()
        {
            // The pattern match also fails when there is no current principal, because the
            // null-conditional access then yields null.
            if (!(EltenoPrincipal.Current?.Identity is OAuth2Identity identity))
            {
                Logger.Debug("Not connected using OAuth2.");
                yield break;
            }

            // The issuer is resolved on every enumeration rather than at construction, so each
            // call sees what the delegate currently returns.
            Uri issuer = integratedTokenIssuer.Invoke();
            if (issuer == null)
            {
                Logger.Info("No integrated token issuer.");
                yield break;
            }

            // Empty or null scope text maps to OAuth2Scope.Empty instead of being parsed.
            var adapterToken = AdapterToken.CreateIntegrated(
                "oauth2",
                issuer,
                null,
                identity.AuthorizationToken,
                identity.RefreshToken,
                string.IsNullOrEmpty(identity.Scope) ? OAuth2Scope.Empty : OAuth2Scope.Create(identity.Scope),
                OAuth2Resource.Empty,
                null);
            yield return new AdapterTokenWrapper(adapterToken);
        }

        public void InvalidateToken(AdapterToken token)
        {
        }

        /// <summary>
        /// Always sets the out value to null.
        /// </summary>
        public void GetTokenFromEltenoServer(Uri issuer, OAuth2Scope scope, string resource, out AdapterTokenWrapper tokenWrapper)
        {
            tokenWrapper = null;
        }
    }
}
