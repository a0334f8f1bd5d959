namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	using System;
	using System.Collections.Generic;
	using System.Data.Odbc;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.IO;
	using System.Reflection;

	using log4net;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.TeradataAster.Properties;
	using Elteno.Dxp.Xml;

	using System.ComponentModel;
	using System.Xml;
	using System.Globalization;

	/// <summary>
	/// The TeradataAsterAdapter class.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class TeradataAsterAdapter : DatabaseAdapter
	{
		/// <summary>
		/// Constant for the element name of the server
		/// </summary>
		private const string ServerXmlLocalName = "Server";

		/// <summary>
		/// Constant fhe element name of the port
		/// </summary>
        private const string PortXmlLocalName = "Port";

		/// <summary>
		/// The default port
		/// </summary>
        private const string DefaultPort = "2406";

		/// <summary>
		/// The default database
		/// </summary>
        private const string DefaultDatabase = "beehive";

		/// <summary>
		/// One logger is shared by all instances.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(TeradataAsterAdapter));

		/// <summary>
		/// Initializes a new instance of the <see cref="TeradataAsterAdapter"/> class.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="database">The database.</param>
		public TeradataAsterAdapter(string server, string database)
			: base(database)
		{
			// Port is not set here, so it stays null until loaded from XML.
			this.Server = server;

			this.Capabilities = new TeradataAsterCapabilities();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TeradataAsterAdapter"/> class.
		/// </summary>
		/// <param name="adapterElement">Xml element containing initilaization parameters.</param>
		internal TeradataAsterAdapter(XmlElement adapterElement)
			: base(adapterElement)
		{
			// Load connection details from the XML
            this.Server = adapterElement.ReadElementString(TeradataAsterAdapter.ServerXmlLocalName, string.Empty);
            // The stored port is read back with the default port as fallback, so an older XML
            // without a Port element still loads.
            this.Port = adapterElement.ReadElementString(TeradataAsterAdapter.PortXmlLocalName, TeradataAsterAdapter.DefaultPort.ToString(System.Globalization.CultureInfo.InvariantCulture));

			this.Capabilities = new TeradataAsterCapabilities();
		}

		/// <summary>
		/// Gets a string describing the availability of the Teradata Aster client.
		/// </summary>
		/// <remarks>If the connector is unavailable this string should
		/// indicate what is needed to make it available.</remarks>
		public static string UnavailableMessage
		{
			// Keeps the debugger from stepping into this getter.
			[DebuggerNonUserCode]
			get
			{
				return Resources.FailedToLoadTeradataAsterClient;
			}
		}

		/// <summary>
		/// Gets or sets the server.
		/// </summary>
		/// <value>
		/// The server.
		/// </value>
		public string Server { get; set; }

		/// <summary>
		/// Gets or sets the port.
		/// </summary>
		/// <value>
		/// The port.
		/// </value>
		public string Port { get; set; }

		/// <summary>
		/// Gets the type identifier core.
		/// </summary>
		/// <value>
		/// The type identifier core.
		/// </value>
		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			// Every instance shares the factory's single type identifier.
			get { return TeradataAsterAdapterFactory.TypeIdSingleton; }
		}

		/// <summary>
		/// Gets the connection info core.
		/// </summary>
		/// <value>
		/// The connection info core.
		/// </value>
		protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				// Port is not included, so it plays no part in this data source info.
				Dictionary<string, string> info = new Dictionary<string, string> { { "Database", this.Database }, { ServerXmlLocalName, Server } };
				return new DataSourceInfo(info);
			}
		}

		/// <summary>
		/// Gets the adapter display info core.
		/// </summary>
		/// <value>
		/// The adapter display info core.
		/// </value>
		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{	
			get
			{
				// Only server and database are shown; the port is left out.
				return new AdapterDisplayInfo(new List<LocalizedKeyValuePair>
                                                  {
                                                      new LocalizedKeyValuePair(Resources.DataSource, this.Server),
                                                      new LocalizedKeyValuePair(Resources.Database, this.Database)
                                                  });
			}
		}

        /// <summary>
        /// Load embedded resource file.
        /// </summary>
        /// <param name="fileName">
        /// Resource file name.
        /// </param>
        /// <returns>
        /// Resource as string.
        /// </returns>
        public static string LoadResource(string fileName)
        {
            // Any failure is logged and then rethrown with the original stack.
            try
            {
                // The resource name is the namespace prefix plus fileName, so the file must be
                // embedded under this namespace.
                using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.TeradataAster." + fileName))
                {
                    // GetManifestResourceStream returns null for a missing name rather than
                    // throwing.
                    if (resource == null)
                    {
                        throw new InvalidOperationException("Unable to find embedded resources: " + fileName);
                    }

                    using (StreamReader sr = new StreamReader(resource))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Unable to load resources: " + fileName, e);
                throw;
            }
        }

		/// <summary>
		/// Builds the connection string.
        /// Refer to Teradata Tools and Utilities Installation Guide <see cref="http://www.info.teradata.com/HTMLPubs/DB_TTU_15_00/index.html#page/General/B035-2407-109A.pdf"/>
        /// or Knowledge Article KA326317: https://tdatastudio.teradata.com/index.php?/default_import/Knowledgebase/Article/View/188/2/error-on-install-of-odbc-driver-for-aster-188
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <param name="dataSource">The data source.</param>
		/// <param name="database">The database.</param>
		/// <returns>Connection string.</returns>
		public static string BuildConnectionString(AdapterCredentialsValue credentials, string dataSource, string database)
		{
            // Splits "host:port" at the last colon. Example: "db01:2407" gives server "db01" and
            // port "2407"; "db01" gives port empty, so the default applies. A colon at index 0 is
            // not treated as a separator.
            int lastIndexedPort = dataSource.LastIndexOf(':');
            string server = lastIndexedPort > 0 ? dataSource.Substring(0, lastIndexedPort) : dataSource;
            // "db01:" leaves an empty port, which also falls back to the default.
            string port = lastIndexedPort > 0 ? dataSource.Substring(lastIndexedPort + 1) : string.Empty;

            // Quoted identifiers and backslash escapes are switched on for every connection built
            // here.
            var builder = new OdbcConnectionStringBuilder
                {
                    Driver = TeradataAsterAdapterFactory.InstalledDriver,
                    ["server"] = server,
                    ["port"] = string.IsNullOrEmpty(port) ? DefaultPort : port,
                    ["uid"] = credentials != null ? credentials.Username : string.Empty,
                    ["pwd"] = credentials != null ? credentials.Password : string.Empty,
                    ["Database"] = string.IsNullOrEmpty(database) ? DefaultDatabase : database,
                    ["enable_quoted_identifiers"] = "on",
                    ["enable_backslash_escapes"] = "on"
				};

            // The builder escapes values, so a password containing ';' or '=' does not break the
            // string.
            return builder.ConnectionString;
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <param name="credentials">
        /// The credentials. (can by null)
        /// </param>
        /// <returns>
        /// Connection string.
        /// </returns>
        /// <exception cref="NotImplementedException">
        /// Integrated login not implemented.
        /// </exception>
        internal string GetConnectionString(AdapterCredentialsValue credentials)
        {
            // Only a non-null credentials value gets a connection string; null means integrated
            // login, which throws.
            if (credentials != null)
            {
                // A ":port" suffix on Server takes precedence; otherwise the stored Port property
                // is used, and failing that the default.
                string dataSource = this.Server;
                if (dataSource != null && dataSource.LastIndexOf(':') <= 0 && !string.IsNullOrEmpty(this.Port))
                {
                    dataSource = dataSource + ":" + this.Port;
                }

                return TeradataAsterAdapter.BuildConnectionString(credentials, dataSource, this.Database);
            }

            // Callers testing or connecting with null credentials get this exception, not a login
            // error.
            throw new NotImplementedException("Integrated login not implemented");
        }

		/// <summary>
		/// Connect data source.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="credentials">The credentials.</param>
		/// <returns>Database adapter connection.</returns>
		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
            // The connection keeps a reference to this adapter and the credentials.
            return new TeradataAsterAdapterConnection(this, executionContext, credentials);
        }

		/// <summary>
		/// Writes to XML core.
		/// </summary>
		/// <param name="writer">The writer.</param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// Save connection details to the XML
			base.WriteToXmlCore(writer);

			// Server is always written, so the XML constructor reads it back; a null Server is
			// written as an empty element.
			writer.WriteElementString(ServerXmlLocalName, this.Server);
            // Port is written even when null; reading it back then gives an empty string, not the
            // default.
            writer.WriteElementString(TeradataAsterAdapter.PortXmlLocalName, this.Port);
		}

		/// <summary>
		/// Test database credentials core.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <returns>Database adapter connection result.</returns>
		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
		{
			// Null credentials throw NotImplementedException here instead of returning an error
			// result.
			return TestCredentials(this.GetConnectionString(credentials));
		}

		/// <summary>
		/// Tests the credentials.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <returns>Database adapter connection result.</returns>
		private static DataAdapterMethodError TestCredentials(string connectionString)
        {
            try
            {
                // The connection is opened only to prove the login works and is disposed at once.
                using (OdbcConnection conn = new OdbcConnection(connectionString))
                {
                    conn.Open();
                }
			}
            catch (OdbcException e)
            {
				// Only ODBC errors become a login error; any other exception propagates to the
				// caller.
				return DataAdapterMethodError.CreateConnectionLoginError(e.Message);
            }

            // Null means the credentials were accepted.
            return null;
        }
	}
}
