/*
 * Settings segment that contributes exactly one access-scope token setting. It prefers the scope
 * already in the current settings and falls back to the scope given at construction. In both cases
 * OpenId is removed and the origin is kept.
 */
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Login.OAuth2;

namespace Elteno.Dxp.Data.Access.Authentication.OAuth2Settings
{
    internal class AccessScopeSegment: IOAuth2SettingsSegment
    {
        private readonly ITokenSetting<OAuth2Scope> scope;

        public AccessScopeSegment(ITokenSetting<OAuth2Scope> scope) => this.scope = scope;

        public IEnumerable<ITokenSetting<object>> GetSettings(
            IDataAdapterExecutionContext executionContext,
            IntermediateOAuth2Settings currentSettings,
            CancellationToken cancellationToken)
        {
            // This local shadows the field; this.scope is the constructor value, which is also the
            // only scope GetLogDetails reports.
            var scope = currentSettings.GetAccessScope();
            if (scope == null)
            {
                yield return TokenSetting.AccessScope(this.scope.Value.Remove(OAuth2Scopes.OpenId), this.scope.Origin);
            }
			else
            {
				yield return TokenSetting.AccessScope(scope.Value.Remove(OAuth2Scopes.OpenId), scope.Origin);
            }
        }

        public string GetLogDetails() => $"scope: {scope}";
    }
}
