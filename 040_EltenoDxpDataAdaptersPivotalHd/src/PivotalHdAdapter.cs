/*
 * Defines the Pivotal HD adapter on top of the Greenplum one, with an adapter, its builder, its
 * connection and its factory. The factory makes adapters either from saved XML or through a
 * builder. The builder's LoadCore copies an existing adapter's settings, and its BuildCore feeds
 * them back into the adapter constructor. The adapter puts in its own resource texts, installed
 * ODBC driver and capabilities, and its connections report the factory's type identifier. A static
 * helper builds an ODBC connection string from the PostgreSQL base settings plus driver-specific
 * keys.
 */
using System;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Greenplum;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PivotalHd.Properties;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.PivotalHd
{
    #region Adapter

    /// <summary>
    /// A data adapter that connects to Pivotal HD.
    /// </summary>
    /// <remarks>
    /// <para>Adapter settings are immutable.</para>
    /// </remarks>
    [ImmutableObject(true)]
    internal sealed class PivotalHdAdapter : GreenplumAdapter
    {
        /// <summary>
        /// Every argument goes straight to the Greenplum constructor, so this class stores no
        /// settings of its own.
        /// </summary>
        public PivotalHdAdapter(string database, string dataSource, bool fetchTswtzAsTimestamp,
            bool fetchTwfsAsTime, bool connectionReset, int connectionRetryCount, int connectionRetryDelay, string alternateServers,
            bool loadBalancing, int loadBalanceTimeout, int ianaAppCodePage, int loginTimeout, int queryTimeout
            )
            : base(database, dataSource, fetchTswtzAsTimestamp,
                fetchTwfsAsTime, connectionReset, connectionRetryCount, connectionRetryDelay, alternateServers,
                loadBalancing, loadBalanceTimeout, ianaAppCodePage, loginTimeout, queryTimeout)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PivotalHdAdapter"/> class from a previously saved file.
        /// </summary>
        /// <param name="adapterElement">the xml element to initialize from</param>
        public PivotalHdAdapter(XmlElement adapterElement)
            : base(adapterElement)
        {
        }

        /// <summary>
        /// Create a connection string based on the given parameters.
        /// </summary>
        public static OdbcConnectionStringBuilder BuildConnectionString(string driverName, AdapterCredentialsValue credentials, string dataSource, string database, SslMode sslMode, EmbeddedCertificateFile sslRootCert, DataAdapterAuthenticationMethod authenticationMethod,
            bool fetchTswtzAsTimestamp, bool fetchTwfsAsTime, bool connectionReset, int connectionRetryCount, string alternateServers, bool loadBalancing, int loadBalanceTimeout, int ianaAppCodePage, ICertificateFileManager certificateFileManager)
        {
            // The PostgreSQL base builder supplies driver, credentials, server, database, SSL and
            // authentication entries, and the driver-specific keys are then written on top of it.
            var builder = PostgreSqlBaseAdapter.BuildConnectionString(driverName, credentials, dataSource, database, sslMode, sslRootCert, authenticationMethod, certificateFileManager);

            // Retry delay, login timeout and query timeout are not taken by this method, so they
            // never appear in the string built here.
            AddAdvancedParametersToBuilder(builder, fetchTswtzAsTimestamp, fetchTwfsAsTime, connectionReset, loadBalancing, ianaAppCodePage, loadBalanceTimeout, connectionRetryCount, alternateServers);

            return builder;
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            // The connection is a Pivotal HD type so that it reports this factory's type
            // identifier rather than the Greenplum one.
            return new PivotalHdAdapterConnection(this, executionContext, credentials);
        }

        protected override void InitializeResources()
        {
            // The base runs first so that the assignments below replace any Greenplum texts and
            // driver it set.
            base.InitializeResources();

            AdapterName = Resources.PivotalHdAdapterName;
            // This reads a computed property, so the installed driver is looked up each time
            // resources are initialized.
            DriverName = PivotalHdAdapterFactory.InstalledDriver;
            ResourceDatabase = Resources.Database;
            ResourceDataSource = Resources.DataSource;
            ResourceFunctionDescription = Resources.PivotalHdFunctionDescription;
            ResourceOperatorDescription = Resources.PivotalHdOperatorDescription;
            ResourceSNFunctionDescription = Resources.PivotalHdSNFunctionDescription;
            ResourceTimeFunctionDescription = Resources.PivotalHdTimeFunctionDescription;
        }

        protected override void InitializeCapabilities()
        {
            // This replaces the capabilities outright instead of extending the base ones.
            Capabilities = new PivotalHdCapabilities(this);
        }

		private static void AddAdvancedParametersToBuilder(OdbcConnectionStringBuilder builder, bool fetchTSWTZasTimestamp, bool fetchTWFSasTime, bool connectionReset, bool loadBalancing, int ianaAppCodePage, int loadBalanceTimeout, int connectionRetryCount, string alternateServers)
		{
			// Each indexer assignment adds the key or replaces an existing one of the same name,
			// so these values win over any the base builder may have set. Connection Reset is
			// written as the integer 1 or 0, while the other flags are passed as booleans.
			builder["FetchTSWTZasTimestamp"] = fetchTSWTZasTimestamp;
			builder["FetchTWFSasTime"] = fetchTWFSasTime;
			builder["Connection Reset"] = connectionReset ? 1 : 0;
			builder["LoadBalancing"] = loadBalancing;
			builder["IANAAppCodePage"] = ianaAppCodePage;
			builder["LoadBalanceTimeout"] = loadBalanceTimeout;
			builder["ConnectionRetryCount"] = connectionRetryCount;
            builder["AlternateServers"] = alternateServers;
		}
	}
    #endregion

    #region Builder

    /// <summary>
    /// A builder for the Pivotal HD adapter.
    /// </summary>
    internal sealed class PivotalHdAdapterBuilder : GreenplumAdapterBuilder
    {
        protected override void LoadCore(DataAdapter adapter)
        {
            base.LoadCore(adapter);

            // The cast throws InvalidCastException if the builder is loaded from any adapter other
            // than a Pivotal HD one.
            var greenplumAdapter = (PivotalHdAdapter)adapter;
		    FetchTswtzAsTimestamp = greenplumAdapter.FetchTswtzAsTimestamp;
		    FetchTwfsAsTime = greenplumAdapter.FetchTwfsAsTime;
		    ConnectionReset = greenplumAdapter.ConnectionReset;
		    ConnectionRetryCount = greenplumAdapter.ConnectionRetryCount;
            ConnectionRetryDelay = greenplumAdapter.ConnectionRetryDelay;
            AlternateServers = greenplumAdapter.AlternateServers;
			LoadBalancing = greenplumAdapter.LoadBalancing;
			LoadBalanceTimeout = greenplumAdapter.LoadBalanceTimeout;
			IanaAppCodePage = greenplumAdapter.IanaAppCodePage;
            // The adapter's connection and command timeouts load into the builder's login and
            // query timeouts, which BuildCore passes back as the last two constructor arguments.
            LoginTimeout = greenplumAdapter.ConnectionTimeout;
            QueryTimeout = greenplumAdapter.CommandTimeout;
        }

        protected override DataAdapter BuildCore()
        {
            // Arguments are positional and many share the type bool or int, so they must keep the
            // constructor's order; a swap would still compile. For example, exchanging
            // LoadBalanceTimeout and IanaAppCodePage would go unnoticed.
            return new PivotalHdAdapter(
                Database,
                DataSource,
                FetchTswtzAsTimestamp,
                FetchTwfsAsTime,
                ConnectionReset,
				ConnectionRetryCount,
                ConnectionRetryDelay,
				AlternateServers,
				LoadBalancing,
				LoadBalanceTimeout,
				IanaAppCodePage,
                LoginTimeout,
                QueryTimeout);
        }
    }

    #endregion

    #region Connection

    /// <summary>
    /// A data adapter connection to Pivotal HD.
    /// </summary>
    internal sealed class PivotalHdAdapterConnection : GreenplumAdapterConnection
    {
        public PivotalHdAdapterConnection(PivotalHdAdapter adapter,
            IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(adapter, executionContext, credentials)
        { }

        /// <summary>
        /// Returns the unique identifier for the corresponding <see cref="DataAdapterFactory"/>.
        /// </summary>
        protected override DataAdapterTypeIdentifier TypeIdentifier
        {
            // This is a static identifier shared by every connection, so all of them map back to
            // the same factory.
            get { return PivotalHdAdapterFactory.TypeIdSingleton; }
        }
    }

    #endregion

    #region Factory

    internal sealed class PivotalHdAdapterFactory : GreenplumAdapterFactory
    {
        public static DataAdapterTypeIdentifier TypeIdSingleton
        {
            get { return typeIdSingleton; }
        }

        public PivotalHdAdapterFactory()
        : base(PivotalHdAdapterFactory.TypeIdSingleton, Resources.PivotalHdAdapterName)
        {
            // The check keeps the reflection and file access in GetFileVersion from running unless
            // debug logging is on.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, 
                    "Instantiated PivotalHd adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(PivotalHdAdapterFactory));
        /// <summary>
        /// Static field initializers run before any instance constructor, so this identifier is
        /// already set when the constructor passes it to the base.
        /// </summary>
        private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.PivotalHdAdapter");

        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new PivotalHdAdapter(adapterElement);
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new PivotalHdAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The builder is cast to the Pivotal HD type, so a builder of any other type throws
            // here; the PostgreSQL base view model is reused unchanged.
            return new PostgreSqlBaseAdapterViewModel<PivotalHdAdapterBuilder>(executionContext, credentialSettings, (PivotalHdAdapterBuilder)builder);
        }

        /// <summary>
        /// Driver names come from the Greenplum settings, with the Pivotal HD adapter name as the
        /// second argument.
        /// </summary>
        internal static string InstalledDriver => Configurations.GetInstalledDriver(Greenplum.Properties.Settings.Default.OdbcDriverNames, Resources.PivotalHdAdapterName);

        private static string GetFileVersion()
        {
            // The result starts empty so that a caught exception leaves an empty string.
            var fileVersion = string.Empty;
            try
            {
                fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // Only a missing file and an unsupported operation are caught and logged; any
                // other exception goes up to the constructor.
                Logger.Error("Unable to load file version.", ex);
            }
            catch (NotSupportedException ex)
            {
                Logger.Error("Unable to load file version.", ex);
            }
            // FileVersion can be null when the file carries no version resource, so null is turned
            // into an empty string.
            return fileVersion ?? string.Empty;
        }
    }

    #endregion
}
