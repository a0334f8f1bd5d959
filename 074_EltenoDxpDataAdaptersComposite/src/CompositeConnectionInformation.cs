/*
 * Holds the settings for one Composite connection as an immutable object and turns them into a
 * client connection string on demand. Instances come from Create, which defaults to database
 * "system", a connect timeout of 120 and a request timeout of 600. They also come from
 * WithCredentials, which copies every value but the credentials. Both go through the private
 * constructor, which drops the setting that does not belong to the chosen authentication method.
 * ConnectionString and DisplayInfo are recomputed on every access, so new credentials need a new
 * instance from WithCredentials.
 */
using System;
using System.Collections.Generic;
using Composite.Data.CompositeClient;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Composite.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using A = Elteno.Dxp.Data.Adapters.Composite.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    /// <summary>
    /// Wraps the parameters of a Composite connection string.
    /// </summary>
    internal sealed class CompositeConnectionInformation
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CompositeConnectionInformation));

        private CompositeConnectionInformation(
            string dataSource,
            DataAdapterAuthenticationMethod authenticationMethod,
            bool encrypt,
            string? spn,
            Uri? issuer,
            OAuth2Scope? scope,
            string? domain,
            AdapterCredentialsValue? credentials,
            string database,
            int connectTimeout,
            int requestTimeout,
            bool forceCaseInsensitive)
        {
            Robustness.ValidateArgumentNotNull("dataSource", dataSource);
            Robustness.ValidateArgumentNotNull("authenticationMethod", authenticationMethod);

            // Kerberos keeps only the SPN and every other method keeps only the domain, so an SPN
            // passed with UsernameAndPassword ends up null and a domain passed with Kerberos is
            // never shown or sent.
            if (authenticationMethod == CompositeAuthenticationMethods.Kerberos)
            {
                domain = null;
            }
            else
            {
                spn = null;
            }

            // Only OAuth2 requires an issuer; other methods keep whatever issuer, possibly null,
            // they were given.
            if (authenticationMethod == CompositeAuthenticationMethods.OAuth2)
            {
                Robustness.ValidateArgumentNotNull("issuer", issuer);
            }

            this.Database = database;
            this.DataSource = dataSource;
            this.AuthenticationMethod = authenticationMethod;
            this.Encrypt = encrypt;
            this.Spn = spn;
            this.Issuer = issuer;
            this.Scope = scope;
            this.Domain = domain;
            this.Credentials = credentials;
            this.ConnectTimeout = connectTimeout;
            this.RequestTimeout = requestTimeout;
            this.ForceCaseInsensitive = forceCaseInsensitive;
        }

        public string DataSource { get; }

        public string Database { get; }

        public DataAdapterAuthenticationMethod AuthenticationMethod { get; }

        public string? Spn { get; }

        public Uri? Issuer { get; }

        public OAuth2Scope? Scope { get; }

        public string? Domain { get; }

        public AdapterCredentialsValue? Credentials { get; }

        public bool Encrypt { get; }

        public int ConnectTimeout { get; }

        public int RequestTimeout { get; }

        public bool ForceCaseInsensitive { get; }

        /// <summary>
        /// Gets the connection string. 
        /// </summary>
        public string ConnectionString => this.MakeConnectionString();

        /// <summary>
        /// Translates this class to a short summary that is suitable to present to the user.
        /// </summary>
        internal IEnumerable<LocalizedKeyValuePair> DisplayInfo
        {
            get
            {
                // Domain shows as not available when null or empty, which is always so for
                // Kerberos because the constructor cleared it.
                var info = new List<LocalizedKeyValuePair>
                {
                    new LocalizedKeyValuePair(Resources.DataSource, this.DataSource),
                    new LocalizedKeyValuePair(Resources.EncryptType, this.Encrypt.ToString()),
                    new LocalizedKeyValuePair(Resources.AuthenticationMode, this.AuthenticationMethod.ToString()),
                    new LocalizedKeyValuePair(Resources.Domain, string.IsNullOrEmpty(this.Domain) ? Resources.NotAvailable : this.Domain)
                };

                // The SPN is listed only for Kerberos; for OAuth2 the issuer is listed, and the
                // scope only when one was given.
                if (this.AuthenticationMethod == CompositeAuthenticationMethods.Kerberos)
                {
                    info.Add(new LocalizedKeyValuePair(Resources.Spn, string.IsNullOrEmpty(this.Spn) ? Resources.NotAvailable : this.Spn));
                }

                if (this.AuthenticationMethod == CompositeAuthenticationMethods.OAuth2)
                {
                    info.Add(new LocalizedKeyValuePair(Resources.Issuer, this.Issuer?.ToString()));
                    if (this.Scope is not null)
                    {
                        info.Add(new LocalizedKeyValuePair(Resources.Scopes, this.Scope.ToString()));
                    }
                }

                // The database is added last, so it follows the authentication-specific entries.
                info.Add(new LocalizedKeyValuePair(Resources.Database, this.Database));
                return info;
            }
        }

        /// <summary>
        /// Builds through the private constructor, so the same normalization and OAuth2 issuer
        /// check apply to every instance.
        /// </summary>
        public static CompositeConnectionInformation Create(
            string dataSource,
            DataAdapterAuthenticationMethod authenticationMethod,
            bool encrypt,
            string? spn,
            Uri? issuer,
            OAuth2Scope? scope,
            string? domain,
            AdapterCredentialsValue? credentials,
            string database = "system",
            int connectTimeout = 120,
            int requestTimeout = 600,
            bool forceCaseInsensitive = false)
        {
            Logger.DebugFormat("Created connection information for '{0}'.", authenticationMethod.Name);

            return new(
                dataSource,
                authenticationMethod,
                encrypt,
                spn,
                issuer,
                scope,
                domain,
                credentials,
                database,
                connectTimeout,
                requestTimeout,
                forceCaseInsensitive);
        }

        /// <summary>
        /// Returns a new instance instead of changing this one; the constructor's normalization
        /// leaves the already normalized values as they are.
        /// </summary>
        public CompositeConnectionInformation WithCredentials(AdapterCredentialsValue credentials) => new(
            this.DataSource,
            this.AuthenticationMethod,
            this.Encrypt,
            this.Spn,
            this.Issuer,
            this.Scope,
            this.Domain,
            credentials,
            this.Database,
            this.ConnectTimeout,
            this.RequestTimeout,
            this.ForceCaseInsensitive);

        /// <summary>
        /// Builds a fresh connection string on each call. Host, database, encryption, timeouts and
        /// authentication method are always set; the credential fields depend on the method.
        /// </summary>
        private string MakeConnectionString()
        {
            var connectionStringBuilder = new CompositeConnectionStringBuilder();

            // Splits at the first colon only and ignores empty parts. "dbhost:9401" gives Host
            // "dbhost" and Port 9401. For "dbhost", or for "dbhost:abc" where the port does not
            // parse, the whole DataSource goes into Host and the port is left unset.
            var hostPort = this.DataSource.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);

            if (hostPort.Length == 2 && int.TryParse(hostPort[1], out var port))
            {
                connectionStringBuilder.Host = hostPort[0];
                connectionStringBuilder.Port = port;
            }
            else
            {
                connectionStringBuilder.Host = this.DataSource;
            }

            // The client's DataSource field takes the database name, while this class's DataSource
            // went into Host and Port above.
            connectionStringBuilder.DataSource = this.Database;
            connectionStringBuilder.SessionToken = "<session-token>";
            connectionStringBuilder.Encrypt = this.Encrypt;

            connectionStringBuilder.Integrated_Authentication = this.AuthenticationMethod.ToString();
            connectionStringBuilder.ConnectTimeout = this.ConnectTimeout;
            connectionStringBuilder.RequestTimeout = this.RequestTimeout;

            connectionStringBuilder.EnableFlood = false;

            // Username and password come from Credentials, which must be set for this method; the
            // null-forgiving operator means a null value throws here.
            if (this.AuthenticationMethod == CompositeAuthenticationMethods.UsernameAndPassword)
            {
                connectionStringBuilder.User = this.Credentials!.Username;
                connectionStringBuilder.Password = this.Credentials.Password;
                connectionStringBuilder.Domain = this.Domain;
            }
            else if (this.AuthenticationMethod == CompositeAuthenticationMethods.Kerberos)
            {
                connectionStringBuilder.Spn = this.Spn;
            }
            else if (this.AuthenticationMethod == CompositeAuthenticationMethods.OAuth2)
            {
                // OAuth2 needs Credentials with a Token; the access token is passed instead of a
                // user name.
                connectionStringBuilder.AccessToken = this.Credentials!.Token!.AccessToken;
                connectionStringBuilder.Domain = this.Domain;

                // A dummy password needs to be set so the next security module later in
                // the list is chosen. The next module is shared key which is needed to
                // support the internal communication in a Composite cluster.
                connectionStringBuilder.Password = " ";
            }
            else if (this.AuthenticationMethod == CompositeAuthenticationMethods.Ntlm)
            {
                // NTLM sends no user name, only the same single-space password used for OAuth2.
                connectionStringBuilder.Password = " ";
            }

            // CaseSensitive is set only when forced; otherwise the builder's own default applies.
            if (this.ForceCaseInsensitive)
            {
                connectionStringBuilder.CaseSensitive = "false";
            }

            return connectionStringBuilder.ConnectionString;
        }
    }
}
