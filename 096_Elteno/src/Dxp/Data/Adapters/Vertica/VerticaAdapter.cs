/*
 * Describes a Vertica connection target as a database name, a data source and a load-balancing
 * flag, and turns it into connections, credential tests, display info, connection info and XML.
 * Instances come either from the three-value constructor or from an adapter XML element.
 * WriteToXmlCore writes the same two element names that the XML constructor reads back, so the two
 * must stay in step. Connecting and credential testing both go through GetConnectionInfo, which
 * combines the stored data source and flag with the supplied credentials. LoadResource reads
 * embedded text resources from this assembly by file name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Data.Adapters.Vertica.Properties;


namespace Elteno.Dxp.Data.Adapters.Vertica
{
    /// <summary>
    /// VerticaAdapter class.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class VerticaAdapter : DatabaseAdapter
    {

        /// <summary>
        /// The XML constructor and WriteToXmlCore share these element names, so renaming one side
        /// stops saved adapters from being read back.
        /// </summary>
        private const string DataSourceXmlLocalName = "DataSource";
        private const string ConnectionLoadBalanceXmlLocalName = "ConnectionLoadBalance";
        private static readonly ILog Logger = LogManager.GetLogger(typeof(VerticaAdapter));

        /// <summary>
        /// Initializes a new instance of the <see cref="VerticaAdapter"/> class.
        /// </summary>
        /// <param name="database">Database.</param>
        /// <param name="dataSource">Data source.</param>
        /// <param name="connectionLoadBalance">Enable Load Balancing</param>
        public VerticaAdapter(string database, string dataSource, bool connectionLoadBalance)
            : base(database)
        {
            this.DataSource = dataSource;
            this.Capabilities = new VerticaCapabilities();
            this.ConnectionLoadBalance = connectionLoadBalance;
        }

        internal VerticaAdapter(XmlElement adapterElement)
            : base(adapterElement)
        {
            this.DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);
            this.Capabilities = new VerticaCapabilities();
            // A missing element falls back to "False". Text that bool.TryParse cannot read, such
            // as "yes", also gives false, because the && needs both a successful parse and a true
            // value; "True" or "true" gives true.
            this.ConnectionLoadBalance = bool.TryParse(adapterElement.ReadElementString(ConnectionLoadBalanceXmlLocalName, bool.FalseString), out var enableLoadBalancing) && enableLoadBalancing;
        }

        /// <summary>
        /// Gets a value indicating whether load balancing should be enabled.
        /// </summary>
        public bool ConnectionLoadBalance { get; set; }

        internal string DataSource { get; set; }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore => VerticaAdapterFactory.TypeIdSingleton;
        protected override DataAdapterAuthenticationMethod AuthenticationMethodCore => DataAdapterAuthenticationMethods.Basic("UsernameAndPassword", delegate { return Resources.VerticaClientAuthentication; });
        

        /// <summary>
        /// This is built anew on each access from the current Database and DataSource, and the
        /// load-balancing flag is not part of it.
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore => new DataSourceInfo(new Dictionary<string, string>
        {
            ["Database"] = this.Database,
            ["Server"] = this.DataSource
        });

        protected override AdapterDisplayInfo AdapterDisplayInfoCore => new AdapterDisplayInfo(new[]
        {
            new LocalizedKeyValuePair(Resources.DataSource, this.DataSource),
            new LocalizedKeyValuePair(Resources.ConnectionLoadBalancing, this.ConnectionLoadBalance.ToString(System.Globalization.CultureInfo.CurrentCulture))
        });

        public VerticaConnectionInformation GetConnectionInfo(AdapterCredentialsValue credentials)
        {
            return new VerticaConnectionInformation(this.DataSource, credentials, this.ConnectionLoadBalance);
        }

        internal static string LoadResource(string fileName)
        {
            try
            {
                // The resource name is the namespace prefix plus the file name, so "Schema.sql" is
                // looked up as "Elteno.Dxp.Data.Adapters.Vertica.Schema.sql". A null stream means
                // this assembly has no resource of that name.
                using (var sr = Assembly.GetExecutingAssembly()
                                        .GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Vertica." + fileName))
                {
                    if (sr == null)
                    {
                        throw new InvalidOperationException("Unable to find embedded resources");
                    }
                    using (var sr2 = new System.IO.StreamReader(sr))
                    {
                        Logger.Info("LoadResource file:" + fileName);
                        return sr2.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure, including the missing-resource exception thrown above, is logged
                // and then rethrown with a bare throw, so the original stack trace is kept.
                Logger.Error("Unable to load resources.", e);
                throw;
            }
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            // An empty attribute set is passed as the connection info, and the actual connection
            // details travel in the VerticaConnectionInformation built next.
            var connectionInfo = new ReadOnlyAttributes(new Dictionary<string, string>());
            var connInfo = GetConnectionInfo(credentials);
            return VerticaAdapterConnection.Create(executionContext, connectionInfo, connInfo);
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            return TestCredentials(this.GetConnectionInfo(credentials).ConnectionString);
        }

        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
        {
            // No credentials are supplied here, so GetConnectionInfo receives null.
            return TestCredentials(this.GetConnectionInfo(null).ConnectionString);
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            base.WriteToXmlCore(writer);
            writer.WriteElementString(DataSourceXmlLocalName, this.DataSource);
            // InvariantCulture yields "True" or "False", which the XML constructor's bool.TryParse
            // reads back.
            writer.WriteElementString(ConnectionLoadBalanceXmlLocalName, this.ConnectionLoadBalance.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private static DataAdapterMethodError TestCredentials(string connectionString)
        {
            // This opens a VerticaConnectionHandler on the given string and returns whatever its
            // Connect reports as the test result.
            var connectionHandler = new VerticaConnectionHandler(connectionString);
            return connectionHandler.Connect();
        }
    }
}
