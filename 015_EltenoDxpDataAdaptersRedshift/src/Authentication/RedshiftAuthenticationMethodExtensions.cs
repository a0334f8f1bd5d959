using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Properties;

namespace Elteno.Dxp.Data.Adapters.Redshift.Authentication
{
    internal static class RedshiftAuthenticationMethodExtensions
    {
        /// <summary>
        /// Returns the `authenticationMethod` as a human readable string
        /// </summary>
        /// <param name="authenticationMethod">The authentication method to convert into a human readable string</param>
        /// <returns>Returns the human readable string value of the authentication method</returns>
        internal static string ToPrettyString(this RedshiftAuthenticationMethod authenticationMethod)
        {
            switch (authenticationMethod)
            {
                case RedshiftAuthenticationMethod.Standard:
                    return Resources.AuthenticationMethodStandard;
                case RedshiftAuthenticationMethod.AwsProfile:
                    return Resources.AuthenticationMethodAwsProfile;
                case RedshiftAuthenticationMethod.AwsIamCredentials:
                    return Resources.AuthenticationMethodAwsIamCredentials;
                case RedshiftAuthenticationMethod.Adfs:
                    return Resources.AuthenticationMethodAdFs;
                case RedshiftAuthenticationMethod.AzureAd:
                    return Resources.AuthenticationMethodAzureAd;
                case RedshiftAuthenticationMethod.Okta:
                    return Resources.AuthenticationMethodOkta;
                case RedshiftAuthenticationMethod.PingFederate:
                    return Resources.AuthenticationMethodPingFederate;
                default:
                    throw new EnumNotImplementedException<RedshiftAuthenticationMethod>(authenticationMethod);
            }
        }
        
        /// <summary>
        /// Relies on the declaration order of the enum: every value from Standard through
        /// PingFederate needs a username. A value added after PingFederate is excluded unless this
        /// bound is moved.
        /// </summary>
        internal static bool NeedsUsername(this RedshiftAuthenticationMethod m) => m >= RedshiftAuthenticationMethod.Standard && m <= RedshiftAuthenticationMethod.PingFederate;
        
        internal static bool NeedsPassword(this RedshiftAuthenticationMethod m)
        {
            switch (m)
            {
                case RedshiftAuthenticationMethod.Standard:
                case RedshiftAuthenticationMethod.Adfs:
                case RedshiftAuthenticationMethod.AzureAd:
                case RedshiftAuthenticationMethod.Okta:
                case RedshiftAuthenticationMethod.PingFederate:
                    return true;
                case RedshiftAuthenticationMethod.AwsProfile:
                case RedshiftAuthenticationMethod.AwsIamCredentials:
                default:
                    return false;
            }
        }

        /// <summary>
        /// AwsProfile accepts an optional password without requiring one, so it is added here on
        /// top of the methods that need a password.
        /// </summary>
        internal static bool SupportsPassword(this RedshiftAuthenticationMethod m) => m == RedshiftAuthenticationMethod.AwsProfile || m.NeedsPassword();

        /// <summary>
        /// Returns the list of dictionary settings for the `authenticationMethod` where the value is known, or an empty dictionary if none are needed.
        /// </summary>
        /// <param name="authenticationMethod">The authentication method to retrieve the known settings from.</param>
        /// <returns>A dictionary with setting keys and their value.</returns>
        internal static IReadOnlyDictionary<string, string> GetKnownAuthMethodSettings(this RedshiftAuthenticationMethod authenticationMethod)
        {
            var result = new Dictionary<string, string>();
            // Every method except Standard signs in through IAM, so each of them gets IAM=1
            // whether or not it also sets a plugin.
            if (authenticationMethod != RedshiftAuthenticationMethod.Standard)
            {
                result["IAM"] = "1";
            }

            // Only the single-sign-on methods name a plugin. AwsProfile and AwsIamCredentials fall
            // through with IAM as their only fixed setting.
            switch (authenticationMethod)
            {
                case RedshiftAuthenticationMethod.Adfs:
                    result["plugin_name"] = "adfs";
                    break;
                case RedshiftAuthenticationMethod.AzureAd:
                    result["plugin_name"] = "AzureAD";
                    break;
                case RedshiftAuthenticationMethod.Okta:
                    result["plugin_name"] = "okta";
                    break;
                case RedshiftAuthenticationMethod.PingFederate:
                    result["plugin_name"] = "ping";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns a list of setting keys that are required for the `authenticationMethod`, or an empty list if there are none.
        /// </summary>
        /// <param name="authenticationMethod">The authentication method to retrieve the required setting keys for.</param>
        /// <returns>A list of setting keys.</returns>
        internal static IEnumerable<string> GetRequiredAuthMethodSettings(this RedshiftAuthenticationMethod authenticationMethod)
        {
            // Keys listed here must be supplied by the user. AwsIamCredentials lists IAM even
            // though GetKnownAuthMethodSettings already fixes it to "1".
            switch (authenticationMethod)
            {
                case RedshiftAuthenticationMethod.Standard:
                    return Array.Empty<string>();
                case RedshiftAuthenticationMethod.AwsProfile:
                    return new[] { "DbUser" };
                case RedshiftAuthenticationMethod.AwsIamCredentials:
                    return new[] { "IAM", "DbUser", "AccessKeyID", "SecretAccessKey" };
                case RedshiftAuthenticationMethod.Adfs:
                    return new[] { "IdP_Host" };
                case RedshiftAuthenticationMethod.AzureAd:
                    return new[] { "IdP_Tenant", "Client_ID", "Client_Secret" };
                case RedshiftAuthenticationMethod.Okta:
                    return new[] { "DbUser", "IdP_Host", "App_ID" };
                case RedshiftAuthenticationMethod.PingFederate:
                    return new[] { "DbUser", "IdP_Host", "IdP_Port" };
                default:
                    // An unknown method gets an empty set rather than an exception, unlike
                    // ToPrettyString.
                    return new HashSet<string>();
            }
        }

        /// <summary>
        /// Returns the SSL mode that is needed for the authentication method
        /// </summary>
        /// <param name="authenticationMethod">The authentication method to determine SSL mode based upon.</param>
        /// <returns>The SSL mode for the authentication method</returns>
        internal static SslMode GetAuthMethodSslMode(this RedshiftAuthenticationMethod authenticationMethod)
        {
            // Standard logins connect without encryption. Every IAM or single-sign-on method must
            // use an encrypted connection, or the connection fails.
            switch (authenticationMethod)
            {
                case RedshiftAuthenticationMethod.Standard:
                    return SslMode.Disable;
                case RedshiftAuthenticationMethod.AwsProfile:
                case RedshiftAuthenticationMethod.AwsIamCredentials:
                case RedshiftAuthenticationMethod.Adfs:
                case RedshiftAuthenticationMethod.AzureAd:
                case RedshiftAuthenticationMethod.PingFederate:
                case RedshiftAuthenticationMethod.Okta:
                    return SslMode.RequireOrThrow;
                default:
                    return SslMode.Disable;
            }
        }

        /// <summary>
        /// Get the username equivalent naming for the setting key
        /// </summary>
        /// <param name="authenticationMethod">The authentication method</param>
        /// <returns>The username equivalent key</returns>
        internal static string? GetUsernameSettingEquivalentName(this RedshiftAuthenticationMethod authenticationMethod)
        {
            // Only the AWS methods use DbUser as their username. Okta and PingFederate also
            // require DbUser, but as a separate setting, so they return null here.
            switch (authenticationMethod)
            {
                case RedshiftAuthenticationMethod.AwsProfile:
                case RedshiftAuthenticationMethod.AwsIamCredentials:
                    return "DbUser";
                default:
                    // Others don't have a username 
                    return null;
            }
        }
    }
}
