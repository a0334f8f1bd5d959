/*
 * Pairs an AdapterToken with a read-only set of resource names the user consented to beyond the
 * token's own resource. It also passes through the token's key, scope, issuer, expiry and id.
 * Instances are not changed after construction, so AdapterTokenHandle builds a new wrapper to
 * change either part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using LocalizedStrings = Elteno.Dxp.Data.Access.Properties.Resources;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Wraps an AdapterToken to extend it.
    /// </summary>
    /// <remarks>
    /// Clients must not care about the wrapping of the token exception those using in the internals of this class
    /// </remarks>
    internal class AdapterTokenWrapper
    {
        private readonly AdapterToken token;
        private readonly ImmutableSet<string> consentedResources;

        internal AdapterTokenWrapper(AdapterToken token) : this(token, null)
        {
        }

        internal AdapterTokenWrapper(AdapterToken token, HashSet<string> consentedResources)
        {
            Robustness.ValidateArgumentNotNull("token", token);
            this.token = token;
            // A null set gives an empty consented set.
            this.consentedResources = consentedResources != null
                ? new ImmutableSet<string>(consentedResources)
                : new ImmutableSet<string>();
        }

        internal ImmutableSet<string> ConsentedResources => this.consentedResources;

        /// <summary>
        /// A null or empty name counts as consented. Otherwise a resource passes if the token's own
        /// non-empty resource includes it, or if the exact name is in the consented set.
        /// </summary>
        internal bool IsResourceConsented(string resource)
        {
            if (string.IsNullOrEmpty(resource))
            {
                return true;
            }

            if (!this.Token.Resource.IsEmpty())
            {
                if (this.Token.Resource.Includes(OAuth2Resource.Create(resource)))
                {
                    return true;
                }
            }

            return this.consentedResources.Contains(resource);
        }

        internal AdapterToken Token => this.token;

        internal OAuth2Scope Scope => this.token.Scope;

        internal Uri Issuer => this.token.Issuer;

        internal bool HasAccessToken => this.token.HasAccessToken;

        internal bool IsExpired => this.token.IsExpired;

        internal AdapterTokenKey Key => this.token.Key;

        internal string Id => this.token.Id;
    }
}
