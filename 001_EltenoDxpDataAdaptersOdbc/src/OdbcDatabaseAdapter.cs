/*
 * Base for ODBC data adapters. It holds a sanitized connection string, a credentials setting, the
 * DBMS name and version, and its capabilities, and uses them to show display information, write
 * XML, test credentials and open connections. Both the test and the connect paths build a
 * ConnectionProvider from the stored connection string plus any parameters a subclass adds in
 * AddRuntimeParameters. The test path then opens a connection and disposes it at once. The connect
 * path loads ODBC information for the models returned by Models into a connection builder and
 * returns the built adapter connection.
 */
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Adapters.Internals;
using ExceptionHelper = Elteno.Dxp.Data.Adapters.Internals.ExceptionHelper;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal abstract class OdbcDatabaseAdapter : DataAdapter
    {
        /// <summary>
        /// These names label the elements that WriteToXmlCore writes, so renaming one changes the
        /// XML it produces.
        /// </summary>
        internal const string ConnectionStringXmlElementName = "ConnectionString";
        internal const string CredentialSettingsXmlElementName = "ConnectorStringCredentialsSetting";
        internal const string DbmsNameXmlElementName = "DBMS.Name";
        internal const string DbmsVersionXmlElementName = "DBMS.Version";

        /// <summary>
        /// Kept as the concrete type so that ConnectCore can reach OdbcMethodRegistry, which the
        /// base-typed CapabilitiesCore does not expose.
        /// </summary>
        private readonly OdbcDataAdapterCapabilities capabilities;

        /// <summary>
        /// Stores every argument without validation; the connection string is already a
        /// SanitizedConnectionString when it arrives.
        /// </summary>
        protected OdbcDatabaseAdapter(SanitizedConnectionString connectionString,
                                      ConnectionStringCredentialsArguments connectionStringCredentials,
                                      DbmsInfo dbmsInfo,
                                      DataAdapterTypeIdentifier typeIdentifier, OdbcDataAdapterCapabilities capabilities)
        {
            this.ConnectionString = connectionString;
            this.ConnectionStringCredentials = connectionStringCredentials;
            this.Dbms = dbmsInfo;
            this.TypeIdentifierCore = typeIdentifier;
            this.capabilities = capabilities;
        }

        internal DbmsInfo Dbms { get; }
        internal SanitizedConnectionString ConnectionString { get; }
        internal ConnectionStringCredentialsArguments ConnectionStringCredentials { get; }

        protected override DataAdapterCapabilities CapabilitiesCore => capabilities;

        protected override DataAdapterTypeIdentifier TypeIdentifierCore { get; }

        /// <summary>
        /// Credentials count as used for every setting except
        /// ConnectionStringCredentialsArguments.None.
        /// </summary>
        protected override bool UsesCredentialsCore => this.ConnectionStringCredentials != ConnectionStringCredentialsArguments.None;

        /// <summary>
        /// Rebuilt on each read: the DBMS name and version come first, followed by either the DSN's
        /// stored properties or the connection string's own keys.
        /// </summary>
        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get
            {
                var displayInfo = new List<LocalizedKeyValuePair>
                {
                    new LocalizedKeyValuePair(Resources.OdbcDatabaseAdapter_AdapterDisplayInfoCore_DBMS_name,
                                              this.Dbms.Name),
                    new LocalizedKeyValuePair(Resources.OdbcDatabaseAdapter_AdapterDisplayInfoCore_DBMS_version,
                                              this.Dbms.Version)
                };

                // Parses the sanitized string with the standard ODBC builder, which exposes the
                // Dsn value and the collection of keys.
                var connectionString =
                    new System.Data.Odbc.OdbcConnectionStringBuilder((string) this.ConnectionString);
                // When a DSN is named, its registered properties replace the connection string
                // keys. For example, "DSN=Sales;Timeout=30" lists Sales's properties and not
                // Timeout.
                if (!string.IsNullOrEmpty(connectionString.Dsn))
                {
                    foreach (var pair in OdbcSetup.ReadDsnProperties(connectionString.Dsn))
                    {
                        displayInfo.Add(new LocalizedKeyValuePair(pair.Key, pair.Value));
                    }
                }
                else
                {
                    // With no DSN, or an empty one, every key except DSN (compared
                    // case-insensitively) is listed, with its value cast to string.
                    foreach (string key in connectionString.Keys)
                    {
                        if (!key.Equals("DSN", System.StringComparison.OrdinalIgnoreCase))
                        {
                            displayInfo.Add(new LocalizedKeyValuePair(key, (string) connectionString[key]));
                        }
                    }
                }

                return new AdapterDisplayInfo(displayInfo.ToArray());
            }
        }

        /// <summary>
        /// Writes four elements in a fixed order: the connection string in its sanitized form, the
        /// credentials setting as ToString text, then the DBMS name and version.
        /// </summary>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteElementString(ConnectionStringXmlElementName, (string) this.ConnectionString);
            writer.WriteElementString(CredentialSettingsXmlElementName, this.ConnectionStringCredentials.ToString());
            writer.WriteElementString(DbmsNameXmlElementName, this.Dbms.Name);
            writer.WriteElementString(DbmsVersionXmlElementName, this.Dbms.Version);
        }

        /// <summary>
        /// Returns null on success and the provider's error otherwise. The connection is opened
        /// only to check the credentials, then disposed.
        /// </summary>
        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials,
                                                                              IDataAdapterExecutionContext executionContext)
        {
            var connectionProvider = this.CreateConnectionProvider(credentials, executionContext);
            var error = connectionProvider.OpenConnection<ConnectionBase>(out var connection);

            if (error != null)
            {
                return error;
            }

            // Treated as non-null because OpenConnection returned no error; the ! operator only
            // silences nullability analysis.
            connection!.Dispose();
            return null;
        }

        /// <summary>
        /// Unlike the credentials test, this path turns an open error into an exception instead of
        /// returning it.
        /// </summary>
        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext,
                                                             AdapterCredentialsValue credentials)
        {
            var connectionProvider = this.CreateConnectionProvider(credentials, executionContext);
            var error = connectionProvider.OpenConnection<ConnectionBase>(out var connection);
            if (error != null)
            {
                throw ExceptionHelper.Exception(error);
            }

            // The connection is disposed after Build returns. The builder is given
            // connectionProvider, not this connection.
            using (connection)
            {
                var methodRegistry = this.capabilities.OdbcMethodRegistry;

                // credentials?.Username gives a null username when no credentials are passed; the
                // two null arguments go to the provider as they are.
                var databaseInfoProvider = new SimpleDataBaseInfoProvider(this.TypeIdentifierCore, null, null, credentials?.Username);
                // The same provider fills two constructor parameters and also backs the native SQL
                // query validator.
                var builder = new OdbcAdapterConnectionBuilder(executionContext, connectionProvider, connectionProvider,
                                                               databaseInfoProvider, methodRegistry)
                {
                    QueryValidator = new NativeSqlCustomQueryValidator(connectionProvider)
                };

                // Runs before Build and reads ODBC information over the open connection for the
                // models that Models returns.
                builder.LoadOdbcInformation(connection!, this.Models());

                return builder.Build();
            }
        }

        /// <summary>
        /// The default is the single OdbcAdapterModel.Default; subclasses can override this to
        /// supply other models.
        /// </summary>
        protected virtual IReadOnlyList<OdbcAdapterModel> Models()
        {
            return new[] {OdbcAdapterModel.Default};
        }

        /// <summary>
        /// An empty hook that is called on a freshly parsed copy of the stored connection string
        /// each time a provider is built, so any additions never change ConnectionString.
        /// </summary>
        protected virtual void AddRuntimeParameters(System.Data.Odbc.OdbcConnectionStringBuilder builder,
                                                    IDataAdapterExecutionContext executionContext)
        {
        }

        /// <summary>
        /// Takes the ODBC environment from the GlobalSystemContext service of the execution
        /// context, reparses the stored string, lets AddRuntimeParameters extend it, and pairs the
        /// result with the stored credentials setting and the given credentials.
        /// </summary>
        private ConnectionProvider CreateConnectionProvider(AdapterCredentialsValue credentials,
                                                            IDataAdapterExecutionContext executionContext)
        {
            var context = executionContext.RequireService<GlobalSystemContext>();

            var builder = new System.Data.Odbc.OdbcConnectionStringBuilder((string) this.ConnectionString);
            this.AddRuntimeParameters(builder, executionContext);
            // The extended string is wrapped as a new SanitizedConnectionString because
            // AddRuntimeParameters may have added values to it.
            var connectionString = new SanitizedConnectionString(builder.ConnectionString);

            return new ConnectionProvider(context.Context.OdbcEnvironment, connectionString, this.ConnectionStringCredentials,
                                          credentials);
        }
    }
}
