/*
 * Builds a Composite library from preference attributes, returning false when the Composite
 * adapter is unavailable or a required attribute is missing. It picks the authentication method in
 * a fixed order: a named method first, then username and password when either is given, then
 * Kerberos. Only after that does it check for the server, plus an SPN for Kerberos or an issuer
 * for OAuth2. Encryption, search mode, domain, database and timeouts get defaults before the
 * connection information is created.
 */
using System;
using System.Linq;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Libraries;

namespace Elteno.Dxp.Data.Adapters.Composite.Library
{
    internal sealed class CompositeAdapterLibraryFactory : AdapterLibraryFactory
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(CompositeAdapterLibraryFactory));
        protected override bool TryCreateCore(IAdapterLibraryFactoryContext context, ReadOnlyAttributes attributes, out AdapterLibrary library)
        {
            if (!context.IsAdapterAvailable(CompositeAdapterFactory.TypeIdSingleton))
            {
                library = null;
                return false;
            }

            attributes.TryGetValue("displayName", out string displayName);
            // "server" wins, and "serverName" is read only when "server" is absent.
            if (!attributes.TryGetValue("server", out string serverName))
            {
                attributes.TryGetValue("serverName", out serverName);
            }
            attributes.TryGetValue("domain", out string domain);
            attributes.TryGetValue("encrypt", out string encryptString);
            attributes.TryGetValue("spn", out string spn);
            attributes.TryGetValue("searchMode", out string searchModeString);
            attributes.TryGetValue("authenticationMethod", out string authenticationMethodName);
            // A missing or non-absolute issuer leaves it null, which makes creation fail only for
            // OAuth2.
            if (!attributes.TryGetValue("issuer", out string issuerString) || !Uri.TryCreate(issuerString, UriKind.Absolute, out Uri issuer))
            {
                issuer = null;
            }

            OAuth2Scope scope = null;
            if (attributes.TryGetValue("scopes", out string scopes))
            {
                scope = OAuth2Scope.Create(scopes);
            }

            attributes.TryGetValue("username", out string username);
            attributes.TryGetValue("password", out string password);
            AdapterCredentialsValue credentials = null;

            DataAdapterAuthenticationMethod authenticationMethod = null;
            // A named method that resolves to null leaves authenticationMethod null and falls
            // through to the checks below.
            if (!string.IsNullOrWhiteSpace(authenticationMethodName))
            {
                authenticationMethod = new CompositeAuthenticationMethods().Get(authenticationMethodName);
                Logger.DebugFormat("Using authentication method: '{0}'", authenticationMethod?.Name ?? "N/A");
            }

            // Credentials come from preferences only when no method resolved. A resolved method
            // keeps credentials null, so the library's authentication asks the user to
            // authenticate.
            if (authenticationMethod == null)
            {
                if (!string.IsNullOrWhiteSpace(username) || !string.IsNullOrWhiteSpace(password))
                {
                    Logger.Debug("Using credentials from preference.");
                    authenticationMethod = CompositeAuthenticationMethods.UsernameAndPassword;
                    credentials = new AdapterCredentialsValue(username, password);
                }
            }

            // With no method, username or password, Kerberos is used, which then makes the spn
            // attribute required.
            if (authenticationMethod == null)
            {
                Logger.Debug("No credentials specified. Defaulting to Kerberos.");
                authenticationMethod = CompositeAuthenticationMethods.Kerberos;
            }

            // Composite attributes
            if (string.IsNullOrWhiteSpace(serverName))
            {
                Logger.Warn($"The following attribute is missing: server");
                library = null;
                return false;
            }

            if (string.IsNullOrWhiteSpace(spn) && authenticationMethod == CompositeAuthenticationMethods.Kerberos)
            {
                Logger.Warn($"The following attribute is missing: spn");
                library = null;
                return false;
            }

            if (issuer == null && authenticationMethod == CompositeAuthenticationMethods.OAuth2)
            {
                Logger.Warn($"The following attribute is missing: issuer");
                library = null;
                return false;
            }

            // A missing or unparsable value turns encryption on; bool.TryParse accepts "true" and
            // "false" in any letter case.
            if (!bool.TryParse(encryptString, out bool encrypt))
            {
                encrypt = true;
            }
            // Matching ignores case, so "tablesonly" gives TablesOnly; a missing or unmatched
            // value gives Full.
            if (!Enum.TryParse(searchModeString, ignoreCase: true, out SearchMode searchMode))
            {
                searchMode = SearchMode.Full;
            }
            // The library always connects to the "system" database here, and opening an item swaps
            // in the chosen database. A missing domain becomes "composite".
            CompositeConnectionInformation connectionInformation = CompositeConnectionInformation.Create(
                serverName,
                authenticationMethod,
                encrypt,
                spn,
                issuer ?? null,
                scope,
                domain ?? "composite",
                credentials,
                database: "system",
                connectTimeout: 120,
                requestTimeout: 600);

            library = new CompositeAdapterLibrary(connectionInformation, searchMode, displayName);
            return true;
        }


        public override AdapterLibraryTypeIdentifier TypeId { get; } = new AdapterLibraryTypeIdentifier("Elteno.TdvLibrary");
    }
}
