/*
 * Describes a Netezza source by server, port and database and turns these into ODBC connection
 * strings. An instance is built either from explicit values or from a saved XML element.
 * WriteToXmlCore writes the same DataSource and Port elements that the XML constructor reads. With
 * credentials, a NetezzaSQL driver string is built; without them, the integrated-security path
 * uses an empty string. Both credential tests open a short-lived OdbcConnection through
 * NetezzaAdapterConnection.TryOpenConnection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Netezza
{
    [ImmutableObject(true)]
    internal sealed class NetezzaAdapter : DatabaseAdapter
    {
        private const string DataSourceXmlLocalName = "DataSource";
        private const string PortXmlLocalName = "Port";

        public NetezzaAdapter(string server, string port, string database) : base(database)
        {
            Server = server;
            Port = port;
            Capabilities = new NetezzaCapabilities();
        }

        internal NetezzaAdapter(XmlElement adapterElement) : base(adapterElement)
        {
            Server = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);
            Port = adapterElement.ReadElementString(PortXmlLocalName, string.Empty);
            Capabilities = new NetezzaCapabilities();
        }

        public static string UnavailableMessage => Properties.Resources.FailedToLoadNetezzaDriver;

        internal string Server { get; }

        internal string Port { get; }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore => NetezzaAdapterFactory.TypeIdSingleton;

        /// <summary>
        /// Gives "host:port" when a port is set, so Server "db1" and Port "5480" give "db1:5480";
        /// otherwise it gives the bare server. The display info below uses the same rule.
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore => new DataSourceInfo(new Dictionary<string, string>
        {
            {"Database", Database},
            {"Server", string.IsNullOrEmpty(Port) ? Server : Server + ":" + Port}
        });

        protected override AdapterDisplayInfo AdapterDisplayInfoCore => new AdapterDisplayInfo(new List<LocalizedKeyValuePair>
        {
            new LocalizedKeyValuePair(Properties.Resources.DataSource, string.IsNullOrEmpty(Port) ? Server : Server + ":" + Port),
            new LocalizedKeyValuePair(Properties.Resources.Database, Database)
        });

        internal string GetConnectionString(AdapterCredentialsValue credentials)
        {
            // Null credentials select the integrated-security string, which is empty.
            return credentials != null ? OdbcConnectionStringBuilder(credentials) : GetIntegratedSecurityConnectionString();
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return new NetezzaAdapterConnection(this, executionContext, credentials);
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            // Goes straight to the builder, which reads credentials.Username, so unlike
            // GetConnectionString this needs non-null credentials.
            return TestCredentials(OdbcConnectionStringBuilder(credentials));
        }

        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
        {
            return TestCredentials(GetIntegratedSecurityConnectionString());
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Base content is written first, then the two elements under the names the XML
            // constructor looks up.
            base.WriteToXmlCore(writer);
            writer.WriteElementString(DataSourceXmlLocalName, Server);
            writer.WriteElementString(PortXmlLocalName, Port);
        }

        private static string GetIntegratedSecurityConnectionString()
        {
            return string.Empty;
        }

        private static DataAdapterMethodError TestCredentials(string connectionString)
        {
            // The connection is disposed as soon as the open attempt returns, whatever its
            // outcome.
            using (var oleDbConnection = new OdbcConnection(connectionString))
            {
                return NetezzaAdapterConnection.TryOpenConnection(oleDbConnection);
            }
        }

        /// <summary>
        /// Resolves host and port, then emits the driver string; a port written inside Server
        /// overrides the Port property.
        /// </summary>
        private string OdbcConnectionStringBuilder(AdapterCredentialsValue credentials)
        {
            var server = Server;
            // A blank or whitespace-only Port falls back to the default port from resources.
            var port = string.IsNullOrWhiteSpace(Port) ? Properties.Resources.NetezzaDefaultPort : Port;
            var indexOfColon = Server.IndexOf(':');
            var lastIndexOfColon = Server.LastIndexOf(':');
            if (indexOfColon > -1)
            {
                // Two or more colons, as in "a:b:c", cannot be split into one host and one port,
                // so an empty string is returned.
                if (indexOfColon != lastIndexOfColon)
                {
                    return string.Empty;
                }
                // With exactly one colon, "db1:5480" yields server "db1" and port "5480", even
                // when Port was also set.
                server = Server.Split(':').First();
                port = Server.Split(':').ElementAt(1);
            }

            // The builder emits Driver={NetezzaSQL} and quotes any value holding a semicolon or
            // other special character, so values cannot change the string.
            var builder = new System.Data.Odbc.OdbcConnectionStringBuilder { Driver = "NetezzaSQL" };
            // Null values are stored as empty entries rather than left out.
            builder["servername"] = server ?? string.Empty;
            builder["port"] = port ?? string.Empty;
            builder["database"] = Database ?? string.Empty;
            builder["username"] = credentials.Username ?? string.Empty;
            builder["password"] = credentials.Password ?? string.Empty;
            return builder.ConnectionString + ";";
        }
    }
}
