/*
 * Defines an immutable Teiid data adapter that builds on the PostgreSQL base adapter and adds a
 * connection timeout and a command timeout to the base settings. An adapter is made either from
 * explicit values or from a saved XML element. WriteToXmlCore writes the SSL mode and both
 * timeouts under the element names that the XML constructor reads back, so the two must stay in
 * step. The Initialize overrides fill in localized resource strings, a reserved-word list read
 * from an embedded text file, the type map and the capabilities object. ConnectCore hands this
 * adapter to a new TeiidAdapterConnection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Teiid
{
	[ImmutableObject(true)]
	internal sealed class TeiidAdapter : PostgreSqlBaseAdapter
	{
		/// <summary>
		/// These element names are shared by the XML constructor and WriteToXmlCore, so renaming
		/// one stops saved settings from being read back.
		/// </summary>
		private const string SettingsConnectionTimeoutXmlLocalName = "ConnectionTimeout";
		private const string SettingsCommandTimeoutXmlLocalName = "CommandTimeout";
		private const string TeiidSslModeXmlLocalName = "TeiidSslMode";

		/// <summary>
		/// Both are set once in either constructor and never change afterwards, which keeps the
		/// class immutable.
		/// </summary>
		private readonly int connectionTimeout;
		private readonly int commandTimeout;

		/// <summary>
		/// Authentication is always fixed to database authentication, and the timeouts are stored
		/// exactly as given, without any range check.
		/// </summary>
		public TeiidAdapter(string database, string dataSource,
			SslMode sslMode, EmbeddedCertificateFile sslRootCert, int connectionTimeout, int commandTimeout)
			: base(database, dataSource, sslMode, sslRootCert, PostgreSqlAuthenticationMethods.DatabaseAuthentication)
		{
			this.connectionTimeout = connectionTimeout;
			this.commandTimeout = commandTimeout;
		}

		public TeiidAdapter(XmlElement adapterElement)
			: base(adapterElement)
		{
			// Enum.TryParse accepts both the enum name, which WriteToXmlCore writes, and numeric
			// text, so "0" yields the enum's zero value; text that fails to parse leaves SslMode
			// as the base constructor set it.
			if (System.Enum.TryParse(adapterElement.ReadElementString(TeiidSslModeXmlLocalName, "0"), out SslMode sslMode))
			{
				this.SslMode = sslMode;
			}

			// Unlike the SSL mode, the timeouts use int.Parse, so non-integer text throws
			// FormatException; the fallback texts 120 and 1800 are formatted with the invariant
			// culture, so they always parse.
			connectionTimeout = int.Parse(adapterElement.ReadElementString(SettingsConnectionTimeoutXmlLocalName,
				120.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

			commandTimeout = int.Parse(adapterElement.ReadElementString(SettingsCommandTimeoutXmlLocalName,
				1800.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
		}

		public override int ConnectionTimeout { get { return connectionTimeout; } }

		public override int CommandTimeout { get { return commandTimeout; } }

		protected override DataAdapterTypeIdentifier TypeIdentifierCore { get { return TeiidAdapterFactory.TypeIdSingleton; } }

		/// <summary>
		/// A new dictionary is built on every read, keyed "Database" and "Server", from the base
		/// properties.
		/// </summary>
		protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				return new DataSourceInfo(
					new Dictionary<string, string>
					{
						{ "Database", Database },
						{ "Server", DataSource }
					});
			}
		}

		/// <summary>
		/// The pairs appear in this order: data source, SSL mode, database.
		/// </summary>
		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
				return new AdapterDisplayInfo(
					new List<LocalizedKeyValuePair>
					{
						new LocalizedKeyValuePair(ResourceDataSource, DataSource),
						new LocalizedKeyValuePair(ResourceSslMode, GetSslModeName(SslMode)),
						new LocalizedKeyValuePair(ResourceDatabase, Database)
					});
			}
		}

		/// <summary>
		/// This lets callers without an adapter instance get the same connection string as an
		/// instance, because it pins the same authentication method as the constructors.
		/// </summary>
		public static OdbcConnectionStringBuilder BuildConnectionString(string driverName,
			AdapterCredentialsValue credentials, string dataSource, string database, SslMode sslMode,
			EmbeddedCertificateFile sslRootCert, ICertificateFileManager certificateFileManager)
		{
			return BuildConnectionString(driverName, credentials, dataSource, database,
				sslMode, sslRootCert, PostgreSqlAuthenticationMethods.DatabaseAuthentication, certificateFileManager);
		}

		/// <summary>
		/// The result comes from the base builder applied to this adapter's own settings, and only
		/// its text is returned.
		/// </summary>
		public override string GetConnectionString(AdapterCredentialsValue credentials, ICertificateFileManager certificateFileManager, IAdapterPreferences preferenceService)
		{
			return BuildConnectionString(this, credentials, certificateFileManager).ConnectionString;
		}

		/// <summary>
		/// The resource name is the namespace plus the file name; for example, "ReservedWords.txt"
		/// is looked up as "Elteno.Dxp.Data.Adapters.Teiid.ReservedWords.txt" in this assembly.
		/// </summary>
		internal static string LoadResource(string fileName)
		{
			var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();

			string resourceName = typeof(TeiidAdapter).Namespace + "." + fileName;
			return LoadResource(thisAssembly, resourceName);
		}

		protected override void InitializeResources()
		{
			AdapterName = Properties.Resources.TeiidAdapterName;
			DriverName = TeiidAdapterFactory.InstalledDriver;
			ResourceDatabase = Properties.Resources.Database;
			ResourceDataSource = Properties.Resources.DataSource;
			ResourceSslMode = Properties.Resources.SslMode;
			ResourceDataTypeUnsupported = Properties.Resources.CustomQueryTypeMappingError;
			ResourceDataTypeUnsupportedDetail = Properties.Resources.CustomQueryTypeMappingErrorDetail;
			ResourceParameterMismatch = Properties.Resources.CustomQueryParameterMismatch;
			ResourceParameterMismatchDetail = Properties.Resources.CustomQueryParameterMismatchDetail;
			ResourceParameterAssignmentError = Properties.Resources.CustomQueryParameterAssignmentError;
			ResourceParameterAssignmentErrorDetail = Properties.Resources.CustomQueryParameterAssignmentErrorDetail;
			ResourceParameterTypeUnsupported = Properties.Resources.StoredProcedureParameterTypeUnsupported;
			ResourceFunctionDescription = Properties.Resources.TeiidFunctionDescription;
			ResourceOperatorDescription = Properties.Resources.TeiidOperatorDescription;
			ResourceTimeFunctionDescription = Properties.Resources.TeiidFunctionDescription;

			// Splitting on single characters turns a CRLF into an empty entry; for example,
			// "A\r\nB\r\n" gives "A", "", "B", "", "", and the filter and Distinct reduce this to
			// A and B.
			var words = LoadResource("ReservedWords.txt").Split(new[] { '\r', '\n', '\t', ' ' });
			ReservedWords = words.Where(m => m.Length > 0).Distinct().ToList();
		}

		protected override void InitializeTypeMappings()
		{
			// Each call pairs a Teiid type name, and optionally further names, with an internal
			// value type, an ODBC parameter type and a default value.
			TypeMappings.AddTypeMapping("long", new string[] { "bigint", "int8" }, DataValueType.Long, OdbcType.Numeric, (int)0);
			TypeMappings.AddTypeMapping("integer", new string[] { "serial", "int", "int4" }, DataValueType.Int, OdbcType.Int, (int)0);
			TypeMappings.AddTypeMapping("boolean", "bool", DataValueType.Bool, OdbcType.SmallInt, (bool)false);
			TypeMappings.AddTypeMapping("byte", "tinyint", DataValueType.Int, OdbcType.SmallInt, (int)0);
			TypeMappings.AddTypeMapping("short", new string[] { "smallint", "int2" }, DataValueType.Int, OdbcType.SmallInt, (int)0);
			TypeMappings.AddTypeMapping("string", "varchar", DataValueType.String, OdbcType.VarChar, string.Empty);
			TypeMappings.AddTypeMapping("char", DataValueType.String, OdbcType.Char, string.Empty);
			TypeMappings.AddTypeMapping("varbinary", DataValueType.Binary, OdbcType.VarBinary, (object)null);
			TypeMappings.AddTypeMapping("date", DataValueType.Date, OdbcType.Date, new System.DateTime(1, 1, 1));
			TypeMappings.AddTypeMapping("double", "float8", DataValueType.Double, OdbcType.Double, (double)0);
			TypeMappings.AddTypeMapping("decimal", new string[] { "bigdecimal", "numeric" }, DataValueType.Decimal, OdbcType.Numeric, (decimal)0);
			TypeMappings.AddTypeMapping("biginteger", DataValueType.Decimal, OdbcType.Numeric, (decimal)0);
			TypeMappings.AddTypeMapping("float", new string[] { "real", "float4" }, DataValueType.Float, OdbcType.Real, (float)0);
			// DateTime(0) is tick zero, the same instant as DateTime(1, 1, 1) used for date and
			// timestamp.
			TypeMappings.AddTypeMapping("time", DataValueType.Time, OdbcType.Time, new System.DateTime(0));
			// Timestamps with and without a time zone both map to the same DateTime value type.
			TypeMappings.AddTypeMapping("timestamp", new string[] { "timestamp without time zone", "timestamp with time zone" }, DataValueType.DateTime, OdbcType.DateTime, new System.DateTime(1, 1, 1));
		}

		protected override void InitializeCapabilities()
		{
			Capabilities = new TeiidCapabilities(this);
		}

		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			return new TeiidAdapterConnection(this, executionContext, credentials);
		}

		/// <summary>
		/// The base settings are written first and these three elements are written after them; the
		/// SSL mode is written by name.
		/// </summary>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			base.WriteToXmlCore(writer);
			writer.WriteElementString(TeiidSslModeXmlLocalName, SslMode.ToString());
			writer.WriteElementString(SettingsConnectionTimeoutXmlLocalName, ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(SettingsCommandTimeoutXmlLocalName, CommandTimeout.ToString(CultureInfo.InvariantCulture));
		}
	}
}
