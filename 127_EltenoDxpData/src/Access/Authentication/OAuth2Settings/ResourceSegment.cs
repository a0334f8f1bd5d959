/*
 * Settings segment that turns identity provider info into two token settings, always in this
 * order: whether to use a resource, then the resource itself. Both are marked as coming from
 * preferences.
 */
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Login.OAuth2;

namespace Elteno.Dxp.Data.Access.Authentication.OAuth2Settings
{
    internal class ResourceSegment: IOAuth2SettingsSegment
    {
        private readonly OAuth2IdentityProviderInfo info;

        public ResourceSegment(OAuth2IdentityProviderInfo info) => this.info = info;

        public IEnumerable<ITokenSetting<object>> GetSettings(
            IDataAdapterExecutionContext executionContext,
            IntermediateOAuth2Settings currentSettings,
            CancellationToken cancellationToken)
        {
            // The flag is passed on as its ToString text.
            var useResource = info.UseResource;
            yield return TokenSetting.UseResource(useResource.ToString(),
                TokenSettingOrigin.Preferences);
            var resources = info.Resources;
            // A null resource list yields OAuth2Resource.Empty, so a resource setting is always
            // produced.
            yield return TokenSetting.Resource(
                resources != null
                    ? OAuth2Resource.Create(resources)
                    : OAuth2Resource.Empty,
                TokenSettingOrigin.Preferences);
        }

        public string GetLogDetails() => $"info: {info}";
    }
}
