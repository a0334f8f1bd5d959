/*
 * Configures a Greenplum data source on top of the PostgreSQL base adapter. Its settings are ODBC
 * driver options, load balancing options and login and query timeouts. They come either from
 * constructor arguments or from an XML element, and WriteToXmlCore writes them back under the same
 * element names so the two round-trip. Once the settings are stored, ModifyTypeMapping adjusts the
 * mappings registered in InitializeTypeMappings according to the two fetch flags.
 * GetConnectionString and the static BuildConnectionString both start from the base ODBC
 * connection string and append the same advanced keys through AddAdvancedParametersToBuilder.
 * ConnectCore creates the GreenplumAdapterConnection instances that run queries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Xml;
using SR = Elteno.Dxp.Data.Adapters.Greenplum.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.Greenplum
{
	/// <summary>
	/// Every setting has a private setter and is assigned only in a constructor, in keeping with
	/// the ImmutableObject attribute; to change settings, load them into GreenplumAdapterBuilder
	/// and build a new instance.
	/// </summary>
	[ImmutableObject(true)]
	internal class GreenplumAdapter : PostgreSqlBaseAdapter
	{
		#region Advanced data source parameters

		/// <summary>
		/// Defaults for the advanced options; the XML constructor passes them as the fallback text
		/// to ReadElementString, and for the first three it writes literals with the same values.
		/// </summary>
		public const bool DefaultFetchTswtzAsTimestamp = false;
		public const bool DefaultFetchTwfsAsTime = false;
		public const bool DefaultConnectionReset = true;
		public const int DefaultConnectionRetryCount = 0;
		public const int DefaultConnectionRetryDelay = 0;
		public const string DefaultAlternateServers = "";

		/// <summary>
		/// Both fetch flags are sent to the driver as connection string keys, and ModifyTypeMapping
		/// also uses them to decide whether timetz and timestamptz columns stay Time and DateTime
		/// or become strings.
		/// </summary>
		public bool FetchTswtzAsTimestamp { get; private set; }
		public bool FetchTwfsAsTime { get; private set; }
		public bool ConnectionReset { get; private set; }
		public int ConnectionRetryCount { get; private set; }
		public int ConnectionRetryDelay { get; private set; }
		public string AlternateServers { get; private set; }

		#endregion

		#region Load balancing parameters

		public const bool DefaultLoadBalancing = false;
		public const int DefaultLoadBalanceTimeout = 0;
		public const int DefaultIanaAppCodePage = 4;

		public bool LoadBalancing { get; private set; }
		public int LoadBalanceTimeout { get; private set; }
		public int IanaAppCodePage { get; private set; }

		#endregion

		#region Identifiers

        /// <summary>
        /// The XML constructor and WriteToXmlCore must use these same constants, otherwise settings
        /// written by one would not be found by the other.
        /// </summary>
        private const string SettingsFetchTswtzAsTimestampXmlLocalName = "FetchTSWTZasTimestamp";
        private const string SettingsFetchTwfsAsTimeXmlLocalName = "FetchTWFSasTime";
        private const string SettingsConnectionResetXmlLocalName = "ConnectionReset";
        private const string SettingsConnectionRetryCountXmlLocalName = "ConnectionRetryCount";
        private const string SettingsConnectionRetryDelayXmlLocalName = "ConnectionRetryDelay";
        private const string SettingsAlternateServersXmlLocalName = "AlternateServers";
        private const string SettingsLoadBalancingXmlLocalName = "LoadBalancing";
        private const string SettingsLoadBalanceTimeoutXmlLocalName = "LoadBalanceTimeout";
        private const string SettingsIanaAppCodePageXmlLocalName = "IANAAppCodePage";
		private const string SettingsLoginTimeoutXmlLocalName = "LoginTimeout";
		private const string SettingsQueryTimeoutXmlLocalName = "QueryTimeout";

		#endregion

		#region Constructor

		/// <summary>
		/// Called from GreenplumAdapterBuilder.BuildCore. The private constructor runs first and
		/// fixes the SSL and authentication choices; ModifyTypeMapping must come after the
		/// assignments because it reads the two fetch flags set here.
		/// </summary>
		public GreenplumAdapter(string database, string dataSource,
			bool fetchTswtzAsTimestamp, bool fetchTwfsAsTime,
			bool connectionReset, int connectionRetryCount,
			int connectionRetryDelay, string alternateServers,
			bool loadBalancing, int loadBalanceTimeout,
			int ianaAppCodePage, int loginTimeout, int queryTimeout)
			: this(database, dataSource)
		{
			FetchTswtzAsTimestamp = fetchTswtzAsTimestamp;
			FetchTwfsAsTime = fetchTwfsAsTime;
			ConnectionReset = connectionReset;
			ConnectionRetryCount = connectionRetryCount;
			ConnectionRetryDelay = connectionRetryDelay;
			AlternateServers = alternateServers;
			LoadBalancing = loadBalancing;
			LoadBalanceTimeout = loadBalanceTimeout;
			IanaAppCodePage = ianaAppCodePage;
			this.loginTimeout = loginTimeout;
			this.queryTimeout = queryTimeout;
			ModifyTypeMapping();
		}

		public GreenplumAdapter(XmlElement adapterElement)
			: base(adapterElement)
		{
            // Each value is read as text and parsed, and the fallback is formatted with the
            // invariant culture so it goes through the same Parse call as a stored value, e.g.
            // false becomes "False", which Boolean.Parse accepts.
            FetchTswtzAsTimestamp = Boolean.Parse(adapterElement.ReadElementString(SettingsFetchTswtzAsTimestampXmlLocalName, false.ToString(CultureInfo.InvariantCulture)));
            FetchTwfsAsTime = Boolean.Parse(adapterElement.ReadElementString(SettingsFetchTwfsAsTimeXmlLocalName, false.ToString(CultureInfo.InvariantCulture)));
            ConnectionReset = Boolean.Parse(adapterElement.ReadElementString(SettingsConnectionResetXmlLocalName, true.ToString(CultureInfo.InvariantCulture)));
			ConnectionRetryCount = Int32.Parse(adapterElement.ReadElementString(SettingsConnectionRetryCountXmlLocalName, DefaultConnectionRetryCount.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			ConnectionRetryDelay = Int32.Parse(adapterElement.ReadElementString(SettingsConnectionRetryDelayXmlLocalName, DefaultConnectionRetryDelay.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			AlternateServers = adapterElement.ReadElementString(SettingsAlternateServersXmlLocalName, DefaultAlternateServers);
			LoadBalancing = Boolean.Parse(adapterElement.ReadElementString(SettingsLoadBalancingXmlLocalName, DefaultLoadBalancing.ToString(CultureInfo.InvariantCulture)));
			LoadBalanceTimeout = Int32.Parse(adapterElement.ReadElementString(SettingsLoadBalanceTimeoutXmlLocalName, DefaultLoadBalanceTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            IanaAppCodePage = Int32.Parse(adapterElement.ReadElementString(SettingsIanaAppCodePageXmlLocalName, DefaultIanaAppCodePage.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			// Here the timeouts fall back to 120 and 1800, whereas an adapter built from a builder
			// gets whatever the builder holds, which is 0 for a property never set.
			loginTimeout = Int32.Parse(adapterElement.ReadElementString(SettingsLoginTimeoutXmlLocalName, 120.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			queryTimeout = Int32.Parse(adapterElement.ReadElementString(SettingsQueryTimeoutXmlLocalName, 1800.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
			// Same ordering reason as in the other public constructor: both fetch flags must
			// already be set.
			ModifyTypeMapping();
		}

		/// <summary>
		/// Passes SslMode.Disable, no root certificate and database authentication to the base for
		/// adapters created from arguments; the XML constructor instead passes the element to the
		/// base.
		/// </summary>
		private GreenplumAdapter(string database, string dataSource)
			: base(database, dataSource, SslMode.Disable, null, PostgreSqlAuthenticationMethods.DatabaseAuthentication)
		{
		}
		#endregion

		/// <summary>
		/// Static, so the localized driver-load failure text can be shown without creating an
		/// adapter.
		/// </summary>
		public static string UnavailableMessage
		{
			get
			{
                return SR.GreenplumDriverFailedToLoad;
			}
		}

		#region Connection timeout and statement timeout
		/// <summary>
		/// Read-only and assigned once in each public constructor; they are exposed through
		/// ConnectionTimeout and CommandTimeout, which is also how the builder reads them back.
		/// </summary>
		private readonly int loginTimeout;
		private readonly int queryTimeout;

		public override int ConnectionTimeout
		{
			get
			{
				return loginTimeout;
			}
		}

		public override int CommandTimeout
		{
			get
			{
				return queryTimeout;
			}
		}
		#endregion

		#region PostgreSqlBaseAdapter overrides

		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			// The same factory singleton is returned by GreenplumAdapterConnection.TypeIdentifier,
			// so the adapter and its connections report one type.
			get { return GreenplumAdapterFactory.TypeIdSingleton; }
		}

        protected override DataSourceInfo ConnectionInfoCore
		{
			get
			{
				// Builds a new dictionary on every call; the Server entry carries the DataSource
				// value.
				return new DataSourceInfo(new Dictionary<string, string>
                {
					{"Database", Database},
					{"Server", DataSource}
				});
			}
		}

		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
                // The labels are the localized strings assigned in InitializeResources, and the
                // data source is listed before the database.
                return new AdapterDisplayInfo(new List<LocalizedKeyValuePair>
                {
                    new LocalizedKeyValuePair(ResourceDataSource, DataSource),
                    new LocalizedKeyValuePair(ResourceDatabase, Database)
                });
			}
		}
		#endregion

		#region PostgreSqlBaseAdaper overrides
		/// <summary>
		/// Static form for callers that have no adapter instance. The base builder supplies the
		/// driver, credentials, server, database and SSL keys, and the Greenplum keys are then
		/// appended from the arguments.
		/// </summary>
		public static OdbcConnectionStringBuilder BuildConnectionString(string driverName,
			AdapterCredentialsValue credentials, string dataSource,
			string database, SslMode sslMode, EmbeddedCertificateFile sslRootCert,
			DataAdapterAuthenticationMethod authenticationMethod,
			bool fetchTswtzAsTimestamp, bool fetchTwfsAsTime,
			bool connectionReset, int connectionRetryCount,
			int connectionRetryDelay, string alternateServers,
			bool loadBalancing, int loadBalanceTimeout,
			int ianaAppCodePage, ICertificateFileManager certificateFileManager)
		{
			OdbcConnectionStringBuilder builder = PostgreSqlBaseAdapter.BuildConnectionString(driverName, credentials, dataSource, database, sslMode, sslRootCert, authenticationMethod, certificateFileManager);
			AddAdvancedParametersToBuilder(builder, fetchTswtzAsTimestamp, fetchTwfsAsTime, connectionReset, connectionRetryCount, connectionRetryDelay, alternateServers, loadBalancing, loadBalanceTimeout, ianaAppCodePage);
			return builder;
		}

        public override string GetConnectionString(AdapterCredentialsValue credentials, ICertificateFileManager certificateFileManager, IAdapterPreferences preferenceService)
		{
			// Uses the base overload that takes the adapter itself, then appends this instance's
			// stored settings, so the result matches the static form called with the same values.
			OdbcConnectionStringBuilder builder = BuildConnectionString(this, credentials, certificateFileManager);
			AddAdvancedParametersToBuilder(builder, FetchTswtzAsTimestamp, FetchTwfsAsTime, ConnectionReset, ConnectionRetryCount, ConnectionRetryDelay, AlternateServers, LoadBalancing, LoadBalanceTimeout, IanaAppCodePage);
			return builder.ConnectionString;
		}
		#endregion

        /// <summary>
        /// The resource name is the namespace prefix plus the file name, e.g. "ReservedWords.txt"
        /// resolves to "Elteno.Dxp.Data.Adapters.Greenplum.ReservedWords.txt" in this assembly.
        /// </summary>
        internal static string LoadResource(string fileName) {
            Assembly assembly = Assembly.GetExecutingAssembly();
            const string prefix = "Elteno.Dxp.Data.Adapters.Greenplum.";
            return LoadResource(assembly, prefix + fileName);
        }

		#region Initialization of embedded resources

		protected override void InitializeCapabilities()
		{
			Capabilities = new GreenplumCapabilities(this);
		}

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			// Each call creates a new connection bound to this adapter, the given execution
			// context and the given credentials.
			return new GreenplumAdapterConnection(this, executionContext, credentials);
		}

		protected override void InitializeResources()
		{
            AdapterName = SR.GreenplumAdapterName;
			// The driver name comes from GreenplumAdapterFactory.InstalledDriver, not from the
			// resource file like the other names.
			DriverName = GreenplumAdapterFactory.InstalledDriver;
			ResourceDatabase = SR.Database;
			ResourceDataSource = SR.DataSource;

            // Splitting on line breaks, tabs and spaces leaves empty strings where separators
            // meet, e.g. "ALL\r\nAND" gives "ALL", "", "AND". Those are dropped, and repeats are
            // removed with the default case-sensitive comparison.
            var words = LoadResource("ReservedWords.txt").Split(new[] { '\r', '\n', '\t', ' ' });
            ReservedWords = words.Where(m => m.Length > 0).Distinct().ToList();
            
			ResourceDataTypeUnsupported = SR.CustomQueryTypeMappingError;
			ResourceDataTypeUnsupportedDetail = SR.CustomQueryTypeMappingErrorDetail;
			ResourceParameterAssignmentError = SR.CustomQueryParameterAssignmentError;
			ResourceParameterAssignmentErrorDetail = SR.CustomQueryParameterAssignmentErrorDetail;
			ResourceParameterMismatch = SR.CustomQueryParameterMismatch;
			ResourceParameterMismatchDetail = SR.CustomQueryParameterMismatchDetail;
			ResourceParameterTypeUnsupported = SR.StoredProcedureParameterTypeUnsupported;
			ResourceFunctionDescription = SR.GreenplumFunctionDescription;
			ResourceOperatorDescription = SR.GreenplumOperatorDescription;
			ResourceSNFunctionDescription = SR.GreenplumSNFunctionDescription;
			ResourceTimeFunctionDescription = SR.GreenplumTimeFunctionDescription;
		}
		#endregion

		#region Initialization of TypeMappingInfo

		protected override void InitializeTypeMappings()
		{
			// Each entry maps a Greenplum type name, plus an optional alias or aliases, to the
			// value type, the ODBC parameter type and a default value. The default's CLR type
			// follows the value type, e.g. 0L for Long.
			TypeMappings.AddTypeMapping("bigint", "int8", DataValueType.Long, OdbcType.BigInt, 0L);
			TypeMappings.AddTypeMapping("bigserial", "serial8", DataValueType.Long, OdbcType.BigInt, 0L);
			TypeMappings.AddTypeMapping("character varying", "varchar", DataValueType.String, OdbcType.VarChar, String.Empty);
			// Bit strings are carried as text with the default "0", not as numbers.
			TypeMappings.AddTypeMapping("bit", DataValueType.String, OdbcType.Text, "0");
			TypeMappings.AddTypeMapping("bit varying", "varbit", DataValueType.String, OdbcType.Text, "0");
			TypeMappings.AddTypeMapping("bpchar", DataValueType.String, OdbcType.Text, String.Empty); // CHAR type is padded to its length.

			TypeMappings.AddTypeMapping("boolean", "bool", DataValueType.Bool, OdbcType.Bit, false);
			TypeMappings.AddTypeMapping("bytea", DataValueType.Binary, OdbcType.Binary, null);
			TypeMappings.AddTypeMapping("character", "char", DataValueType.String, OdbcType.Char, string.Empty);

			// The network, interval, money and reg* types are all carried as strings with a null
			// default rather than an empty string.
			TypeMappings.AddTypeMapping("cidr", DataValueType.String, OdbcType.Text, null);
			TypeMappings.AddTypeMapping("date", DataValueType.Date, OdbcType.Date, new DateTime(1, 1, 1)); // Minimum DateTime value
			TypeMappings.AddTypeMapping("double precision", new string[] { "float", "float8" }, DataValueType.Double, OdbcType.Double, 0.0D);

			TypeMappings.AddTypeMapping("inet", DataValueType.String, OdbcType.Text, null);
			TypeMappings.AddTypeMapping("integer", new[] { "int", "int4" }, DataValueType.Int, OdbcType.Int, 0);
			TypeMappings.AddTypeMapping("interval", DataValueType.String, OdbcType.Text, null);

			TypeMappings.AddTypeMapping("macaddr", DataValueType.String, OdbcType.Text, null);
			TypeMappings.AddTypeMapping("money", DataValueType.String, OdbcType.Text, null);
			TypeMappings.AddTypeMapping("name", DataValueType.String, OdbcType.Text, String.Empty);
			TypeMappings.AddTypeMapping("numeric", "decimal", DataValueType.Decimal, OdbcType.Decimal, 0m);
			TypeMappings.AddTypeMapping("oid", DataValueType.Long, OdbcType.BigInt, 0L);
            TypeMappings.AddTypeMappings(new[] { "regclass", "regoper", "regoperator", "regproc", "regprocedure", "regtype" }, DataValueType.String, OdbcType.Text, null);

			TypeMappings.AddTypeMapping("reltime", DataValueType.String, OdbcType.Text, null);
			TypeMappings.AddTypeMapping("real", "float4", DataValueType.Float, OdbcType.Real, 0.0F);
			// smallint is exposed as Int, but its default is a boxed Int16 to match
			// OdbcType.SmallInt.
			TypeMappings.AddTypeMapping("smallint", "int2", DataValueType.Int, OdbcType.SmallInt, (Int16)0);
			TypeMappings.AddTypeMapping("serial", "serial4", DataValueType.Int, OdbcType.Int, 0);

			TypeMappings.AddTypeMapping("text", DataValueType.String, OdbcType.NText, String.Empty);
			TypeMappings.AddTypeMapping("time without time zone", "time", DataValueType.Time, OdbcType.Time, new DateTime(0L)); // TIME and TIME WITHOUT TIME ZONE are the SAME!
            // timetz and timestamptz start as Time and DateTime here; ModifyTypeMapping turns them
            // into strings when the matching fetch flag is false.
            TypeMappings.AddTypeMapping("time with time zone", "timetz", DataValueType.Time, OdbcType.Time, new DateTime(0L));
			TypeMappings.AddTypeMapping("timestamp without time zone", "timestamp", DataValueType.DateTime, OdbcType.DateTime, new DateTime(1, 1, 1));
			TypeMappings.AddTypeMapping("timestamp with time zone", "timestamptz", DataValueType.DateTime, OdbcType.DateTime, new DateTime(1, 1, 1));
		}
		#endregion

		#region Xml serialization methods

		protected override void WriteToXmlCore(XmlWriter writer)
		{
            // Base settings are written first. The elements that follow use the names the XML
            // constructor reads, so a written adapter reloads with the same values, timeouts
            // included.
            base.WriteToXmlCore(writer);
            writer.WriteElementString(SettingsFetchTswtzAsTimestampXmlLocalName, FetchTswtzAsTimestamp.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsFetchTwfsAsTimeXmlLocalName, FetchTwfsAsTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsConnectionResetXmlLocalName, ConnectionReset.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsConnectionRetryCountXmlLocalName, ConnectionRetryCount.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsConnectionRetryDelayXmlLocalName, ConnectionRetryDelay.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsAlternateServersXmlLocalName, AlternateServers);
            writer.WriteElementString(SettingsLoadBalancingXmlLocalName, LoadBalancing.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsLoadBalanceTimeoutXmlLocalName, LoadBalanceTimeout.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsIanaAppCodePageXmlLocalName, IanaAppCodePage.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(SettingsLoginTimeoutXmlLocalName, loginTimeout.ToString(CultureInfo.InvariantCulture));
			writer.WriteElementString(SettingsQueryTimeoutXmlLocalName, queryTimeout.ToString(CultureInfo.InvariantCulture));
		}
		#endregion

		#region private methods
		/// <summary>
		/// The keys are the driver's option names. Connection Reset is stored as the integer 1 or
		/// 0, while the other flags are stored as bool values; integer options go in as numbers and
		/// Alternate Servers as given.
		/// </summary>
		private static void AddAdvancedParametersToBuilder(OdbcConnectionStringBuilder builder, bool fetchTswtzAsTimestamp, bool fetchTwfsAsTime, bool connectionReset, int connectionRetryCount, int connectionRetryDelay, string alternateServers, bool loadBalancing, int loadBalanceTimeout, int ianaAppCodePage)
		{
			builder["Fetch TSWTZ as Timestamp"] = fetchTswtzAsTimestamp;
			builder["Fetch TWFS as Time"] = fetchTwfsAsTime;
			builder["Connection Reset"] = connectionReset ? 1 : 0;
			builder["Connection Retry Count"] = connectionRetryCount;
			builder["Connection Retry Delay"] = connectionRetryDelay;
			builder["Alternate Servers"] = alternateServers;
			builder["Load Balancing"] = loadBalancing;
			builder["LoadBalance Timeout"] = loadBalanceTimeout;
			builder["IANA App Code Page"] = ianaAppCodePage;
		}
		
		/// <summary>
		/// Example: with both flags false, which is the default, timetz and timestamptz are
		/// re-registered as DataValueType.String with OdbcType.VarChar. Setting FetchTwfsAsTime
		/// true keeps timetz as Time. Only the with-time-zone types are affected.
		/// </summary>
		private void ModifyTypeMapping()
		{
			if (!FetchTwfsAsTime)
			{
				TypeMappings.ModifyTypeMapping("time with time zone", "timetz", DataValueType.String, OdbcType.VarChar);
			}

			if (!FetchTswtzAsTimestamp)
			{
				TypeMappings.ModifyTypeMapping("timestamp with time zone", "timestamptz", DataValueType.String, OdbcType.VarChar);
			}
		}
		#endregion
	}
}
