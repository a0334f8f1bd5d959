/*
 * Describes a DB2 database reached over ODBC by a database name and a data source written as host
 * or host:port, which it reads from and writes to XML and turns into an ODBC connection string.
 * GetConnectionString and both credential tests build that string through BuildConnectionString,
 * so connections and tests use the same settings. A credential test opens a short-lived
 * OdbcConnection through DB2AdapterConnection.TryOpenConnection and returns its result.
 * LoadResource reads embedded text resources from this assembly, and on failure it logs and
 * rethrows.
 */
namespace Elteno.Dxp.Data.Adapters.DB2
{
	using System;
	using System.ComponentModel;
	using System.Data.Odbc;
	using System.IO;
	using System.Reflection;
	using System.Xml;
	using log4net;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Xml;

	/// <summary>
	/// Implementation for DB2 data adapter.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class DB2Adapter : DatabaseAdapter
	{
		private readonly static ILog Logger = LogManager.GetLogger(typeof(DB2Adapter));

		/// <summary>
		/// The XML constructor and WriteToXmlCore both use this element name, so an adapter written
		/// to XML can be read back.
		/// </summary>
		private const string DataSourceXmlLocalName = "DataSource";

		public static string UnavailableMessage
		{
			get
			{
				return Properties.Resources.DB2DriverFailedToLoad;
			}
		}

		#region Implementation details

		/// <summary>
		/// Initializes an instance of DB2Adapter.
		/// </summary>
		public DB2Adapter(string database, string dataSource)
			: base(database)
		{
			this.DataSource = dataSource;
			this.Capabilities = new DB2Capabilities();
		}

		/// <summary>
		/// Initializes a DB2Adapter using from XML.
		/// </summary>
		public DB2Adapter(XmlElement adapterElement)
			: base(adapterElement)
		{
			DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, String.Empty);
			this.Capabilities = new DB2Capabilities();
		}

		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			get { return DB2AdapterFactory.TypeIdSingleton; }
		}

		protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				// The data source is reported under the "Server" key.
				return new DataSourceInfo(new System.Collections.Generic.Dictionary<string, string>
				{
					{ "Database", Database },
					{ "Server", DataSource }
				});
			}
		}

		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
				return new AdapterDisplayInfo(new System.Collections.Generic.List<LocalizedKeyValuePair>
				{
					new LocalizedKeyValuePair(Properties.Resources.DataSource, DataSource),
					new LocalizedKeyValuePair(Properties.Resources.Database, Database)
				});
			}
		}

		public static string BuildConnectionString(AdapterCredentialsValue credentials, string dataSource, string database)
		{
			// The split is at the last colon. "db2host:50000" gives host "db2host" and port
			// "50000", and "db2host" gives itself with an empty port. ":50000" has its colon at
			// index 0, so it is kept whole as the host with an empty port.
			int index = dataSource.LastIndexOf(':');
			var hostname = index > 0 ? dataSource.Substring(0, index) : dataSource;
			var port = index > 0 ? dataSource.Substring(index + 1) : String.Empty;

			var builder = new OdbcConnectionStringBuilder();
			builder.Driver = DB2AdapterFactory.InstalledDriver;
			builder["HostName"] = hostname;
			builder["Port"] = port;
			builder["Protocol"] = "TCPIP";
			// Null credentials, as passed by the integrated-security test, give an empty user id
			// and password.
			builder["Uid"] = credentials != null ? credentials.Username : String.Empty;
			builder["Pwd"] = credentials != null ? credentials.Password : String.Empty;
			builder["Database"] = database;
			builder["Patch2"] = 15;
			return builder.ConnectionString;
		}

		/// <summary>
		/// Loads embedded resources
		/// </summary>
		/// <param name="fileName">File path relative to the DB2 adapter assembly root</param>
		/// <returns>Resource as UTF-8 encoded string</returns>
		public static string LoadResource(string fileName)
		{
			try
			{
				// The resource name is the assembly namespace followed by fileName, for example
				// "Elteno.Dxp.Data.Adapters.DB2.Queries.sql".
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.DB2." + fileName))
				{
					if (stream == null)
					{
						// A null stream means no resource matched. The exception is then logged in
						// the catch block like any other failure.
						throw new InvalidOperationException("Unable to find embedded resources: " + fileName);
					}

					using (var reader = new StreamReader(stream))
					{
						return reader.ReadToEnd();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Unable to load resources: " + fileName, ex);
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
		}

#pragma warning disable 1591
		public string DataSource { get; set; }
#pragma warning restore 1591

		internal string GetConnectionString(AdapterCredentialsValue credentials)
		{
			return BuildConnectionString(credentials, this.DataSource, this.Database);
		}

		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			return new DB2AdapterConnection(this, executionContext, credentials);
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// The base elements are written first and DataSource comes after them.
			base.WriteToXmlCore(writer);

			writer.WriteElementString(DataSourceXmlLocalName, this.DataSource);
		}

		protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
		{
			return TestCredentials(GetConnectionString(credentials));
		}

		protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
		{
			return TestCredentials(GetConnectionString(null));
		}

		private static DataAdapterMethodError TestCredentials(string connectionString)
		{
			// The connection is disposed once the test returns, whether it passed or failed.
			using (var connection = new OdbcConnection(connectionString))
			{
				return DB2AdapterConnection.TryOpenConnection(connection);
			}
		}

		#endregion
	}
}
