using System;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
    /// <summary>
    /// An immutable data adapter that provides data using a PostgreSql(TM) data source.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Adapter instances are created using the <see cref="PostgreSqlAdapterBuilder"/> class.
    /// </para>
    /// <para>
    /// This adapter instance data provides a connection string builder that can create connection strings for the adapters. Information about server name, database name, and such is stored by the adapter instance.
    /// </para>
    /// <para>
    /// The sessions are implemented using <c>System.Data.Odbc.OdbcConnection</c>.
    /// </para>
    /// </remarks>
    /// <seealso cref="System.Data.Odbc.OdbcConnection"/>
    /// <seealso cref="PostgreSqlAdapterConnection"/>
    /// <seealso cref="PostgreSqlAdapterBuilder"/>
    [ImmutableObject(true)]
    internal sealed class PostgreSqlAdapter : PostgreSqlBaseAdapter
    {
        //// SQL Help: http://msdn.microsoft.com/en-us/library/windows/desktop/ms709353(v=vs.85).aspx
        ////           http://msdn.microsoft.com/en-us/library/windows/desktop/ms710155(v=vs.85).aspx

        #region Default Connection Property Values
        public const bool DefaultDisableGeneticOptimizer = false;
        public const bool DefaultParseStatements = false;
        public const bool DefaultServerSidePrepare = false;
        public const int DefaultCacheSize = 100;
        public const bool DefaultUseDeclareFetch = true;
        public const int DefaultFetchSize = 1000;
        public const string DefaultSysTablePrefixes = "dd_;";
        #endregion

        #region  XmlLocalNames
        private const string SettingsDisableGeneticOptimizerXmlLocalName = "DisableGeneticOptimizer";
        private const string SettingsParseStatementsXmlLocalName = "ParseStatements";
        private const string SettingsServerSidePrepareXmlLocalName = "ServerSidePrepare";
        private const string SettingsCacheSizeXmlLocalName = "CacheSize";
        private const string SettingsSysTablePrefixesXmlLocalName = "SysTablePrefixes";
        private const string SettingsConnectionTimeoutXmlLocalName = "ConnectionTimeout";
        private const string SettingsCommandTimeoutXmlLocalName = "CommandTimeout";
        #endregion

        private readonly int connectionTimeout;
        private readonly int commandTimeout;

        //// Constructors

        /// <summary>
        /// Constructs a PostgreSQL data adapter.
        /// </summary>
        /// <param name="database">
        /// The name of the database containing the data.
        /// </param>
        /// <param name="dataSource">
        /// The name of the data source holding the database. The format depends on the options selected.
        /// </param>
        /// <param name="sslMode">
        /// The <see cref="SslMode"/> option that determines whether or with what priority a secure SSL/TLS connection must be negotiated with the server.
        /// </param>
        /// <param name="sslRootCert">
        /// The file that contains SSL/TLS Root CA certificate(s), if needed.
        /// </param>
        /// <param name="authenticationMethod">
        /// The <see cref="DataAdapterAuthenticationMethod"/> option that determines how the adapter authenticates when connecting.
        /// </param>
        /// <param name="disableGeneticOptimizer">
        /// Specifies whether forbidding or allowing the PostgreSQL driver to use a genetic optimizer to optimize queries.
        /// </param>
        /// <param name="parseStatements">
        /// Specifies whether or not statements in the query are parsed.
        /// </param>
        /// <param name="serverSidePrepare">
        /// Specifies whether or not server side prepare is used. Queries prepared and server side prepares a query are executed with parameter data bindings.
        /// This is usually more efficient.
        /// </param>
        /// <param name="cacheSize">
        /// Specifies the number of bytes used when caching the results of binary results. 
        /// 32 bytes are used to get certain descriptive information from the query about data columns or when a binary column of an unknown size is returned.
        /// </param>
        /// <param name="sysTablePrefixes">
        /// Specifies a filter for getting tables from the Postgres database.
        /// </param>
        /// <param name="connectionTimeout">
        /// The maximum amount of seconds to allow the connection operation to run.
        /// </param>
        /// <param name="commandTimeout">
        /// The maximum amount of seconds to allow the SQL queries to run.
        /// </param>
        /// <seealso cref="System.Data.Odbc.OdbcConnection"/>
        /// <seealso cref="PostgreSqlAdapterConnection"/>
        /// <seealso cref="PostgreSqlAdapterBuilder"/>
        /// <threadsafety static="true" instance="false"/>
        public PostgreSqlAdapter(string database, string dataSource, SslMode sslMode, EmbeddedCertificateFile sslRootCert, DataAdapterAuthenticationMethod authenticationMethod, bool disableGeneticOptimizer, bool parseStatements, bool serverSidePrepare, int cacheSize, string sysTablePrefixes, int connectionTimeout, int commandTimeout)
            : base(database, dataSource, sslMode, sslRootCert, authenticationMethod)
        {
            this.DisableGeneticOptimizer = disableGeneticOptimizer;
            this.ParseStatements = parseStatements;
            this.ServerSidePrepare = serverSidePrepare;
            this.CacheSize = cacheSize;
            this.SysTablePrefixes = sysTablePrefixes;
            this.connectionTimeout = connectionTimeout;
            this.commandTimeout = commandTimeout;
        }

        /// <summary>
        /// Constructs a PostgreSQL data adapter from an xml element.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Ensure that the provided element comes from a PostgreSQL data adapter.
        /// </para>
        /// </remarks>
        /// <param name="adapterElement"></param>
        /// <seealso cref="PostgreSqlAdapter"/>
        /// <seealso cref="PostgreSqlAdapterBuilder"/>
        /// <seealso cref="PostgreSqlAdapterConnection"/>
        public PostgreSqlAdapter(XmlElement adapterElement)
            : base(adapterElement)
        {
            // Each setting falls back to its default when the element is absent, so XML written
            // before a setting existed still loads. Boolean.Parse accepts "True"/"False" in any
            // case, which matches what WriteToXmlCore writes with bool.ToString.
            this.DisableGeneticOptimizer = Boolean.Parse(adapterElement.ReadElementString(SettingsDisableGeneticOptimizerXmlLocalName, false.ToString(CultureInfo.InvariantCulture)));
            this.ParseStatements = Boolean.Parse(adapterElement.ReadElementString(SettingsParseStatementsXmlLocalName, false.ToString(CultureInfo.InvariantCulture)));
            this.ServerSidePrepare = Boolean.Parse(adapterElement.ReadElementString(SettingsServerSidePrepareXmlLocalName, false.ToString(CultureInfo.InvariantCulture)));
            // An unparsable number here throws FormatException out of the constructor, so a
            // hand-edited or corrupt CacheSize element stops the whole adapter from loading.
            this.CacheSize = Int32.Parse(adapterElement.ReadElementString(SettingsCacheSizeXmlLocalName, DefaultCacheSize.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            // An empty SysTablePrefixes element gives an empty string, not the default, so the
            // table list then applies no prefix filter.
            this.SysTablePrefixes = adapterElement.ReadElementString(SettingsSysTablePrefixesXmlLocalName, DefaultSysTablePrefixes);
            // Missing timeouts default to 120 seconds for connecting and 1800 for commands. These
            // literals must stay in step with whatever the builder uses as its defaults, because
            // they are not tied to named constants.
            this.connectionTimeout = int.Parse(adapterElement.ReadElementString(SettingsConnectionTimeoutXmlLocalName, 120.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            this.commandTimeout = Int32.Parse(adapterElement.ReadElementString(SettingsCommandTimeoutXmlLocalName, 1800.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        #region Properties

        /// <summary>
        /// Specifies whether forbidding or allowing the PostgreSQL driver to use a genetic optimizer to optimize queries.
        /// </summary>
        public bool DisableGeneticOptimizer
        {
            get;
            private set;
        }

        /// <summary>
        /// Specifies whether or not statements in the query are parsed.
        /// </summary>
        public bool ParseStatements
        {
            get;
            private set;
        }

        /// <summary>
        /// Specifies whether or not server side prepare is used. Queries prepared and server side prepares a query are executed with parameter data bindings.
        /// This is usually more efficient.
        /// </summary>
        public bool ServerSidePrepare
        {
            get;
            private set;
        }

        /// <summary>
        /// Specifies the number of bytes used when caching the results of binary results. 
        /// 32 bytes are used to get certain descriptive information from the query about data columns or when a binary column of an unknown size is returned.
        /// </summary>
        public int CacheSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Specifies a filter for getting tables from the Postgres database.
        /// </summary>
        public string SysTablePrefixes
        {
            get;
            private set;
        }

        /// <summary>
        /// The maximum amount of seconds to allow an attempt to connect to run.
        /// </summary>
        public override int ConnectionTimeout
        {
            get
            {
                return this.connectionTimeout;
            }
        }

        /// <summary>
        /// The maximum amount of seconds to allow the SQL queries to run.
        /// </summary>
        public override int CommandTimeout
        {
            get
            {
                return this.commandTimeout;
            }
        }

        #endregion  // Properties

        #region Convenience Methods

        /// <summary>
        /// Constructs a suitable connection string builder for creating connections to the data source using the provided settings.
        /// </summary>
        /// <param name="driverName">
        /// The driver name.
        /// </param>
        /// <param name="credentials">
        /// The user principal that is trying to get the connection. The credentials will not be included in the connection string.
        /// </param>
        /// <param name="dataSource">
        /// The name of the data source holding the database. The format depends on the options selected.
        /// </param>
        /// <param name="database">
        /// The name of the database containing the data.
        /// </param>
        /// <param name="sslMode">
        /// The <see cref="SslMode"/> option that determines whether or with what priority a secure SSL/TLS connection must be negotiated with the server.
        /// </param>
        /// <param name="sslRootCert">
        /// The file that contains SSL/TLS Root CA certificate(s), if needed.
        /// </param>
        /// <param name="authenticationMethod">
        /// The <see cref="DataAdapterAuthenticationMethod"/> option that determines how the adapter authenticates when connecting.
        /// </param>
        /// <param name="forbidGeneticOptimizer">
        /// Specifies whether forbidding or allowing the PostgreSQL driver to use a genetic optimizer to optimize queries.
        /// </param>
        /// <param name="parseStatements">
        /// Specifies whether or not statements in the query are parsed.
        /// </param>
        /// <param name="serverSidePrepare">
        /// Specifies whether or not server side prepare is used. Queries prepared and server side prepares a query are executed with parameter data bindings.
        /// This is usually more efficient.
        /// </param>
        /// <param name="cacheSize">
        /// Specifies the number of bytes used when caching the results of binary results. 
        /// 32 bytes are used to get certain descriptive information from the query about data columns or when a binary column of an unknown size is returned.
        /// </param>
        /// <param name="sysTablePrefixes">
        /// Specifies a filter for getting tables from the Postgres database.
        /// </param>
        /// <param name="useDeclareFetch">
        /// Specifies whether or not to use Declare/Fetch.
        /// </param>
        /// <param name="fetch">
        /// The Declare/Fetch size to use.
        /// </param>
        /// <param name="certificateFileManager"> The certificate file manager.</param>
        /// <returns>
        /// A newly constructed connection string builder that can create connections to the data source using the provided settings.
        /// </returns>
        public static OdbcConnectionStringBuilder BuildConnectionString(string driverName, AdapterCredentialsValue credentials, string dataSource, string database, SslMode sslMode, EmbeddedCertificateFile sslRootCert, DataAdapterAuthenticationMethod authenticationMethod, bool forbidGeneticOptimizer, bool parseStatements, bool serverSidePrepare, int cacheSize, string sysTablePrefixes, bool useDeclareFetch, int fetch, ICertificateFileManager certificateFileManager)
        {
            OdbcConnectionStringBuilder builder = BuildConnectionString(driverName, credentials, dataSource, database, sslMode, sslRootCert, authenticationMethod, certificateFileManager);

            AddAdvancedParametersToBuilder(builder, forbidGeneticOptimizer, parseStatements, serverSidePrepare, cacheSize, sysTablePrefixes, useDeclareFetch, fetch);

            return builder;
        }

        /// <summary>
        /// Constructs a suitable connection string builder for creating connections to the data source using the provided settings.
        /// </summary>
        /// <param name="credentials">
        /// The user principal that is trying to get the connection. The credentials will not be included in the connection string.
        /// </param>
        /// <param name="certificateFileManager"> The certificate file manager.</param>
        /// <param name="preferenceService">The preference service.</param>
        /// <returns>
        /// A newly constructed connection string builder that can create connections to the data source using the provided settings.
        /// </returns>
        public override string GetConnectionString(AdapterCredentialsValue credentials, ICertificateFileManager certificateFileManager, IAdapterPreferences preferenceService)
        {
            // The base builder supplies driver, server, database, SSL and authentication keys
            // first. The driver options below are then added on top of that builder.
            OdbcConnectionStringBuilder builder = BuildConnectionString(this, credentials, certificateFileManager);

            // Declare/Fetch settings are not stored on the adapter. They come from user
            // preferences each time, so the same saved adapter can produce different connection
            // strings for different users.
            bool useDeclareFetch = DefaultUseDeclareFetch;
            int fetch = DefaultFetchSize;

            // A null preference service or a missing preference leaves the defaults in place:
            // Declare/Fetch on with a fetch size of 1000. A preference object of a different type
            // makes this cast throw InvalidCastException.
            var adapterPreferences = (PostgreSqlPreferences)preferenceService?.GetPreference(typeof(PostgreSqlPreferences));
            if (adapterPreferences != null)
            {
                useDeclareFetch = adapterPreferences.UseDeclareFetch;
                fetch = adapterPreferences.FetchSize;
            }

            AddAdvancedParametersToBuilder(builder, this.DisableGeneticOptimizer, this.ParseStatements, this.ServerSidePrepare, this.CacheSize, this.SysTablePrefixes, useDeclareFetch, fetch);

            return builder.ConnectionString;
        }

        #endregion

        #region Helper Methods

        internal static string LoadResource(string fileName)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Embedded resource names are the assembly's default namespace plus the file name, so
            // the file must be embedded under this namespace or the lookup fails.
            var resource = "Elteno.Dxp.Data.Adapters.PostgreSql." + fileName;
            return LoadResource(assembly, resource);
        }

        #endregion  // Helper Methods

        protected override DataAdapterTypeIdentifier TypeIdentifierCore { get { return PostgreSqlAdapterFactory.TypeIdSingleton; } }

        protected override void InitializeResources()
        {
            this.AdapterName = Properties.Resources.PostgreSqlAdapterName;
            this.DriverName = PostgreSqlAdapterFactory.InstalledDriver;
            this.ResourceDatabase = Properties.Resources.Database;
            this.ResourceDataSource = Properties.Resources.DataSource;
            this.ResourceAuthenticationMethod = Properties.Resources.AuthenticationMethod;
            this.ResourceSslMode = Properties.Resources.SslMode;
            this.ResourceWindowsAuthentication = Properties.Resources.WindowsAuthentication;
            this.ResourceDatabaseAuthentication = Properties.Resources.DatabaseAuthentication;
            this.ResourceDataTypeUnsupported = Properties.Resources.CustomQueryTypeMappingError;
            this.ResourceDataTypeUnsupportedDetail = Properties.Resources.CustomQueryTypeMappingErrorDetail;
            this.ResourceParameterMismatch = Properties.Resources.CustomQueryParameterMismatch;
            this.ResourceParameterMismatchDetail = Properties.Resources.CustomQueryParameterMismatchDetail;
            this.ResourceParameterAssignmentError = Properties.Resources.CustomQueryParameterAssignmentError;
            this.ResourceParameterAssignmentErrorDetail = Properties.Resources.CustomQueryParameterAssignmentErrorDetail;
            this.ResourceParameterTypeUnsupported = Properties.Resources.StoredProcedureParameterTypeUnsupported;
            this.ResourceFunctionDescription = Properties.Resources.PostgreSqlFunctionDescription;
            this.ResourceOperatorDescription = Properties.Resources.PostgreSqlOperatorDescription;
            this.ResourceSNFunctionDescription = Properties.Resources.PostgreSqlSNFunctionDescription;
            this.ResourceTimeFunctionDescription = Properties.Resources.PostgreSqlTimeFunctionDescription;

            // The resource is split on any whitespace, so words may be listed one per line or
            // separated by spaces. The empty entries that consecutive separators produce are
            // dropped next, and duplicates are removed.
            string[] reservedWords = LoadResource("ReservedWords.txt").Split(new[] { '\r', '\n', '\t', ' ' });
            this.ReservedWords = reservedWords.Where(m => m.Length > 0).Distinct().ToList();
        }

        protected override void InitializeTypeMappings()
        {
            // Name Mapping:
            // ODBC Type Name                    |     ODBC Inferred Type                TIBCO Data Type       OdbcType                  NullValueRepresentative
            this.TypeMappings.AddTypeMapping("bigint", "int8", DataValueType.Long, OdbcType.BigInt, 0);
            this.TypeMappings.AddTypeMapping("character varying", "varchar", DataValueType.String, OdbcType.VarChar, String.Empty); // Alias "varchar"
            // bit is read as a string but bound as an integer parameter, so the application type
            // and the ODBC type differ for this mapping.
            this.TypeMappings.AddTypeMapping("bit", DataValueType.String, OdbcType.Int, 0);
            this.TypeMappings.AddTypeMapping("boolean", "bool", DataValueType.Bool, OdbcType.Bit, false);
            this.TypeMappings.AddTypeMapping("bpchar", DataValueType.String, OdbcType.Text, String.Empty);
            this.TypeMappings.AddTypeMapping("bytea", DataValueType.Binary, OdbcType.Binary, null);
            this.TypeMappings.AddTypeMapping("character", "char", DataValueType.String, OdbcType.Char, String.Empty); // Alias "char"
            this.TypeMappings.AddTypeMapping("date", DataValueType.Date, OdbcType.Date, new DateTime(1, 1, 1));
            this.TypeMappings.AddTypeMapping("double precision", new[] { "float", "float8" }, DataValueType.Double, OdbcType.Double, 0d); // Aliases "float", "float8"
            this.TypeMappings.AddTypeMapping("integer", new[] { "int", "int4" }, DataValueType.Int, OdbcType.Int, 0); // Aliases "int", "int4"
            this.TypeMappings.AddTypeMapping("interval", DataValueType.String, OdbcType.Text, String.Empty);
            this.TypeMappings.AddTypeMapping("interval year to month", DataValueType.String, OdbcType.Text, String.Empty);
            this.TypeMappings.AddTypeMapping("macaddr", DataValueType.String, OdbcType.Text, String.Empty);
            this.TypeMappings.AddTypeMapping("cidr", DataValueType.String, OdbcType.Text, String.Empty);
            this.TypeMappings.AddTypeMapping("inet", DataValueType.String, OdbcType.Text, String.Empty);
            this.TypeMappings.AddTypeMapping("money", DataValueType.Decimal, OdbcType.Decimal, 0m);
            this.TypeMappings.AddTypeMapping("numeric", "decimal", DataValueType.Decimal, OdbcType.Decimal, 0m); // Alias "decimal"
            this.TypeMappings.AddTypeMapping("real", "float4", DataValueType.Float, OdbcType.Real, 0f); // Aliases "float4"
            this.TypeMappings.AddTypeMapping("smallint", "int2", DataValueType.Int, OdbcType.SmallInt, 0); // Aliases "int2"
            this.TypeMappings.AddTypeMapping("text", DataValueType.String, OdbcType.NText, String.Empty);
            // The alias matters because column metadata reports only the short name; without it,
            // time columns found through GetColumns would not resolve.
            this.TypeMappings.AddTypeMapping("time without time zone", "time", DataValueType.Time, OdbcType.Time, new DateTime(0)); // Aliases "time" (GetColumns only reports "time" as type name)
            this.TypeMappings.AddTypeMapping("time with time zone", "timetz", DataValueType.Time, OdbcType.Time, new DateTime(0)); // Aliases "timetz"
            // Without the "timestamp" alias, timestamp columns reported by GetColumns would find
            // no mapping.
            this.TypeMappings.AddTypeMapping("timestamp without time zone", "timestamp", DataValueType.DateTime, OdbcType.DateTime, new DateTime(1, 1, 1)); // Aliases "timestamp" (GetColumns only reports "timestamp" as type name)
            this.TypeMappings.AddTypeMapping("timestamp with time zone", "timestamptz", DataValueType.DateTime, OdbcType.DateTime, new DateTime(1, 1, 1)); // Aliases "timestamptz"
            this.TypeMappings.AddTypeMapping("xml", DataValueType.String, OdbcType.NVarChar, String.Empty);
            this.TypeMappings.AddTypeMapping("geometry", DataValueType.Binary, OdbcType.Binary, null);
        }

        protected override void InitializeCapabilities()
        {
            this.Capabilities = new PostgreSqlCapabilities(this);
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return new PostgreSqlAdapterConnection(this, executionContext, credentials);
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // The base settings must be written first, and the element names here must match those
            // read in the XML constructor, or settings are lost when an adapter is saved and
            // reloaded.
            base.WriteToXmlCore(writer);
            writer.WriteElementString(SettingsDisableGeneticOptimizerXmlLocalName, this.DisableGeneticOptimizer.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsParseStatementsXmlLocalName, this.ParseStatements.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsServerSidePrepareXmlLocalName, this.ServerSidePrepare.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsCacheSizeXmlLocalName, this.CacheSize.ToString(CultureInfo.InvariantCulture));
            // A null SysTablePrefixes writes an element with no content, and that reads back as an
            // empty string.
            writer.WriteElementString(SettingsSysTablePrefixesXmlLocalName, this.SysTablePrefixes);
            writer.WriteElementString(SettingsConnectionTimeoutXmlLocalName, this.ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsCommandTimeoutXmlLocalName, this.CommandTimeout.ToString(CultureInfo.InvariantCulture));
        }

        private static void AddAdvancedParametersToBuilder(OdbcConnectionStringBuilder builder, bool forbidGeneticOptimizer, bool parseStatements, bool serverSidePrepare, int cacheSize, string sysTablePrefixes, bool useDeclareFetch, int fetch)
        {
            // Flags go to the driver as "1"/"0" strings. Optimizer=1 carries the forbid/disable
            // value.
            builder["Optimizer"] = forbidGeneticOptimizer == true ? "1" : "0";
            builder["Parse"] = parseStatements == true ? "1" : "0";
            builder["UseServerSidePrepare"] = serverSidePrepare == true ? "1" : "0";
            // The cache size is passed to the driver's UnknownSizes option.
            builder["UnknownSizes"] = cacheSize;
            builder["ExtraSysTablePrefixes"] = sysTablePrefixes;
            builder["UseDeclareFetch"] = useDeclareFetch ? "1" : "0";
            // Fetch is set only when Declare/Fetch is on, so a fetch size is ignored when the
            // feature is off.
            if (useDeclareFetch)
            {
                builder["Fetch"] = fetch;
            }
        }
    }
}
