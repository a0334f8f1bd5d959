using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    /// <summary>
    /// A data adapter that reads the databases of a Data Virtualization (Composite) server.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class CompositeAdapter : DataAdapter
    {
        /// <summary>
        /// The OAuth 2.0 scope asked for when the connection names none.
        /// </summary>
        public static readonly OAuth2Scope DefaultScope = OAuth2Scopes.OpenId + OAuth2Scopes.Profile + OAuth2Scopes.OfflineAccess;

        private const string DataSourceXmlLocalName = "DataSource";
        private const string DatabaseXmlLocalName = "Database";
        private const string AuthenticationXmlLocalName = "Authentication";
        private const string EncryptXmlLocalName = "Encrypt";
        private const string SpnXmlLocalName = "Spn";
        private const string IssuerXmlLocalName = "Issuer";
        private const string ScopeXmlLocalName = "Scope";
        private const string DomainXmlLocalName = "Domain";

        private static readonly CompositeAuthenticationMethods Methods = new CompositeAuthenticationMethods();

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeAdapter"/> class.
        /// </summary>
        public CompositeAdapter(string dataSource, string database, DataAdapterAuthenticationMethod authenticationMethod, bool encrypt, string spn, Uri issuer, OAuth2Scope scope, string domain)
        {
            this.DataSource = dataSource ?? string.Empty;
            this.Database = string.IsNullOrEmpty(database) ? "system" : database;
            this.CompositeAuthenticationMethod = authenticationMethod ?? CompositeAuthenticationMethods.UsernameAndPassword;
            this.Encrypt = encrypt;
            this.Spn = spn;
            this.Issuer = issuer;
            this.Scope = scope;
            this.Domain = domain;
            this.Capabilities = new CompositeCapabilities();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeAdapter"/> class from the XML that
        /// <see cref="WriteToXmlCore"/> writes.
        /// </summary>
        public CompositeAdapter(XmlElement element)
            : this(
                element.ReadElementString(DataSourceXmlLocalName, string.Empty),
                element.ReadElementString(DatabaseXmlLocalName, string.Empty),
                Methods.Get(element.ReadElementString(AuthenticationXmlLocalName, string.Empty)) ?? CompositeAuthenticationMethods.UsernameAndPassword,
                !bool.TryParse(element.ReadElementString(EncryptXmlLocalName, null), out bool encrypt) || encrypt,
                NullIfEmpty(element.ReadElementString(SpnXmlLocalName, null)),
                Uri.TryCreate(element.ReadElementString(IssuerXmlLocalName, null) ?? string.Empty, UriKind.Absolute, out Uri issuer) ? issuer : null,
                string.IsNullOrEmpty(element.ReadElementString(ScopeXmlLocalName, null)) ? null : OAuth2Scope.Create(element.ReadElementString(ScopeXmlLocalName, null)),
                NullIfEmpty(element.ReadElementString(DomainXmlLocalName, null)))
        {
        }

        public string DataSource { get; }

        public string Database { get; }

        /// <summary>Gets how the user signs in.</summary>
        public DataAdapterAuthenticationMethod CompositeAuthenticationMethod { get; }

        public bool Encrypt { get; }

        public string Spn { get; }

        public Uri Issuer { get; }

        public OAuth2Scope Scope { get; }

        public string Domain { get; }

        /// <summary>
        /// Gets the connection information of this adapter, without credentials.
        /// </summary>
        public CompositeConnectionInformation ConnectionInformation =>
            CompositeConnectionInformation.Create(this.DataSource, this.CompositeAuthenticationMethod, this.Encrypt, this.Spn, this.Issuer, this.Scope, this.Domain, null, this.Database);

        /// <inheritdoc />
        protected override DataAdapterAuthenticationMethod AuthenticationMethodCore => this.CompositeAuthenticationMethod;

        /// <inheritdoc />
        protected override DataAdapterTypeIdentifier TypeIdentifierCore => CompositeAdapterFactory.TypeIdSingleton;

        /// <inheritdoc />
        protected override DataSourceInfo ConnectionInfoCore => new DataSourceInfo(new Dictionary<string, string>
        {
            [DataSourceInfoKeys.Server] = this.DataSource,
            [DataSourceInfoKeys.Database] = this.Database,
        });

        /// <inheritdoc />
        protected override AdapterDisplayInfo AdapterDisplayInfoCore => new AdapterDisplayInfo(new List<LocalizedKeyValuePair>(this.ConnectionInformation.DisplayInfo));

        /// <inheritdoc />
        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            var handler = new CompositeConnectionHandler(this.ConnectionInformation.WithCredentials(credentials).ConnectionString);
            try
            {
                // Opening the connection is the whole test.
                using (handler.OpenConnection())
                {
                    return null;
                }
            }
            catch (DataAdapterMethodException e)
            {
                return e.Error as DataAdapterMethodError;
            }
        }

        /// <inheritdoc />
        protected override TokenSettingsProvider GetTokenSettingsProviderCore(IDataAdapterExecutionContext executionContext)
        {
            return executionContext.GetService<IOAuth2IdentityProviders>().CreateSettingsProvider(
                TokenSetting.Issuer(this.Issuer, TokenSettingOrigin.Preferences),
                TokenSetting.Scope(this.Scope ?? DefaultScope, TokenSettingOrigin.Preferences),
                TokenSetting.DataSource(this.DataSource, TokenSettingOrigin.UserInput));
        }

        /// <inheritdoc />
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteElementString(DataSourceXmlLocalName, this.DataSource);
            writer.WriteElementString(DatabaseXmlLocalName, this.Database);
            writer.WriteElementString(AuthenticationXmlLocalName, this.CompositeAuthenticationMethod.Name);
            writer.WriteElementString(EncryptXmlLocalName, this.Encrypt.ToString());
            writer.WriteElementString(SpnXmlLocalName, this.Spn ?? string.Empty);
            writer.WriteElementString(IssuerXmlLocalName, this.Issuer?.OriginalString ?? string.Empty);
            writer.WriteElementString(ScopeXmlLocalName, this.Scope?.ToString() ?? string.Empty);
            writer.WriteElementString(DomainXmlLocalName, this.Domain ?? string.Empty);
        }

        /// <inheritdoc />
        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return CompositeAdapterConnection.Create(executionContext, new ReadOnlyAttributes(new Dictionary<string, string>
            {
                [DataSourceInfoKeys.Server] = this.DataSource,
                [DataSourceInfoKeys.Database] = this.Database,
            }), this.ConnectionInformation.WithCredentials(credentials));
        }

        private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;
    }
}
