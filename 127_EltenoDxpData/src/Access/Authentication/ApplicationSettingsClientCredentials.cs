/*
 * Looks up client credentials for the current issuer among the application's configured OAuth2
 * client registrations. Each registration's issuer string is parsed and compared with the issuer
 * gathered so far. The first match has its JSON client information deserialized into a client id
 * and secret, which is returned as one setting with the Settings origin. Registrations whose
 * issuer or information cannot be used are logged and skipped, and no match gives an empty array.
 * Unlike the iterator segments, this method runs as soon as it is called.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Json;
using System;
using log4net;
using SettingsDefault = Elteno.Dxp.Data.Access.Adapters.Settings;

namespace Elteno.Dxp.Data.Access.Authentication
{
    using System.Threading;

    internal sealed class ApplicationSettingsClientCredentials : IOAuth2SettingsSegment
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApplicationSettingsClientCredentials));

        public IEnumerable<ITokenSetting<object>> GetSettings(IDataAdapterExecutionContext executionContext, IntermediateOAuth2Settings currentSettings, CancellationToken cancellationToken)
        {
            var issuer = currentSettings.GetIssuer();
            // A missing registrations section counts as zero registrations instead of failing.
            var registrations = SettingsDefault.Default.OAuth2ClientRegistrations?.Registrations ?? Array.Empty<OAuth2ClientRegistrationElement>();
            Logger.DebugFormat("Reading client credentials from application settings. Number of registered clients: {0}.", registrations.Length);
            foreach (var registration in registrations)
            {
                // Cancellation is checked once per registration, before that registration is
                // parsed.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // This uses Uri equality rather than string equality, so for example a host
                    // that differs only in letter case still matches.
                    if (new Uri(registration.Issuer) == issuer)
                    {
                        var clientInformation = JsonSerializer.Deserialize<OAuth2ClientInformation>(registration.ClientInformation);
                        var credentials = new OAuth2ClientCredentials(clientInformation.ClientId, clientInformation.ClientSecret);
                        return new[] { TokenSetting.ClientCredentials(credentials, TokenSettingOrigin.Settings) };
                    }
                }
                catch (UriFormatException exception)
                {
                    Logger.Warn($"Could not use client information. The issuer '{registration.Issuer}' is not a valid URL.", exception);
                }
                catch (ArgumentException exception)
                {
                    Logger.Warn($"Could not deserialize client information for issuer '{registration.Issuer}'.", exception);
                }
            }

            // The result is empty when nothing matched, including when every registration failed
            // to parse.
            return Array.Empty<ITokenSetting<object>>();
        }

        public string GetLogDetails() => string.Empty;
    }
}
