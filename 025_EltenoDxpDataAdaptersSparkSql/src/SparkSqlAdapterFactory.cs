/*
 * Builds the adapter factory for one of two flavours, picked by the SparkSqlSystem value passed to
 * the constructor: the SnappyData case, or the default case used for every other value. That value
 * is stored once and then steers each per-flavour choice: type identifier, display name, aliases,
 * icons, ODBC driver lookup and view model type. Driver availability comes from looking up the
 * installed ODBC driver name, and a null name means unavailable. The builder made by
 * CreateDataAdapterBuilderCore is the one CreateViewModelCore expects, since it casts the builder
 * back to SparkSqlAdapterBuilder.
 */
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.SparkSql.Properties;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
    internal sealed class SparkSqlAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// Set once in the constructor; every switch below branches on it, with SnappyData as the
        /// only special case.
        /// </summary>
        private readonly SparkSqlSystem system;
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(SparkSqlAdapter));
        private static readonly DataAdapterTypeIdentifier SparkSqlTypeId = new DataAdapterTypeIdentifier("Elteno.SparkSqlAdapter");
        private static readonly DataAdapterTypeIdentifier SnappyDataTypeId = new DataAdapterTypeIdentifier("Elteno.TIBCOComputeDBAdapter");
        /// <summary>
        /// The base call must use the static helpers, because the instance field is not yet
        /// assigned when the base constructor runs.
        /// </summary>
        public SparkSqlAdapterFactory(SparkSqlSystem system) : base(GetTypeId(system), GetDisplayName(system))
        {
            this.system = system;

            // Because of this guard, GetFileVersion and its file read only run when info logging
            // is on.
            if (Logger.IsInfoEnabled)
            {
                Logger.InfoFormat(System.Globalization.CultureInfo.InvariantCulture, "Instantiated SparkSql adapter factory with file version '{0}'. System: {1}.", GetFileVersion(), system);
            }
        }

        /// <summary>
        /// Not cached: each read repeats the driver lookup, so DriverAvailabilityCore performs it
        /// twice when a driver is found.
        /// </summary>
        internal string InstalledDriver => GetInstalledDriver(system);

        protected override DataAdapterAliases AdapterAliasesCore
        {
            get
            {
                switch (this.system)
                {
                    case SparkSqlSystem.SnappyData:
                        // The SnappyData flavour exposes no aliases, so the builder is built
                        // empty.
                        return new DataAdapterAliasesBuilder().Build();
                    default:
                        // Seven aliases for the default flavour; each Add is followed by the
                        // SvgIcon call for that entry, with the icon read from an embedded
                        // resource.
                        return new DataAdapterAliasesBuilder()
                        .Add("AmazonEmrSparkSql", Properties.Resources.AmazonEmrSparkSqlAlias)
                        .SvgIcon(GetIcon("amazonEmrSparkSql32x32.svg"))
                        .Add("ClouderaSparkSql", Properties.Resources.ClouderaSparkSqlAlias)
                        .SvgIcon(GetIcon("clouderaSparkSql32x32.svg"))
                        .Add("Databricks", Properties.Resources.DatabricksAlias)
                        .SvgIcon(GetIcon("databricks32x32.svg"))
                        .Add("HortonworksSparkSql", Properties.Resources.HortonworksSparkSqlAlias)
                        .SvgIcon(GetIcon("hortonworksSparkSql32x32.svg"))
                        .Add("IbmBigInsightsSparkSql", Properties.Resources.IbmBigInsightsSparkSqlAlias)
                        .SvgIcon(GetIcon("ibmBigInsightsSparkSql32x32.svg"))
                        .Add("MapRSparkSql", Properties.Resources.MapRSparkSqlAlias)
                        .SvgIcon(GetIcon("mapRSparkSql32x32.svg"))
                        .Add("MicrosoftAzureHdInsightSparkSql", Properties.Resources.MicrosoftAzureHdInsightSparkSqlAlias)
                        .SvgIcon(GetIcon("microsoftAzureHdInsightSparkSql32x32.svg"))
                        .Build();
                }
            }
        }

        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                // A null driver name is the only signal for a missing driver; an empty string
                // would still count as installed.
                if (InstalledDriver != null)
                {
                    Logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} ODBC driver '{1}' is ultimately used.", DisplayName, InstalledDriver);
                    return DriverAvailability.Installed;
                }
                Logger.DebugFormat(System.Globalization.CultureInfo.InvariantCulture, "{0} ODBC driver can not be found.", DisplayName);
                return DriverAvailability.Unavailable;
            }
        }

        protected override string UnavailableMessageCore => UnavailableMessage;

        protected override DataAdapterFactoryResources AdapterFactoryResourcesCore
        {
            get
            {
                switch (this.system)
                {
                    case SparkSqlSystem.SnappyData:
                        // SnappyData supplies only a 32x32 icon, while the default flavour
                        // supplies both 16x16 and 32x32.
                        return new DataAdapterFactoryResourcesBuilder()
                            .SvgIcon32x32(GetIcon("snappyIcon32x32.svg"))
                            .Build();
                    default:
                        return new DataAdapterFactoryResourcesBuilder()
                            .SvgIcon16x16(GetIcon("sparkIcon16x16.svg"))
                            .SvgIcon32x32(GetIcon("sparkIcon32x32.svg"))
                            .Build();
                }
            }
        }

        private static string UnavailableMessage
        {
            get
            {
                return Properties.Resources.SparkSqlDriverFailedToLoad;
            }
        }

        public static DataAdapterTypeIdentifier GetTypeId(SparkSqlSystem system)
        {
            switch (system)
            {
                case SparkSqlSystem.SnappyData:
                    return SnappyDataTypeId;
                default:
                    return SparkSqlTypeId;
            }
        }

        /// <summary>
        /// Returns the localized display name for the SparkSQL or the SnappyData adapter.
        /// </summary>
        public static string GetDisplayName(SparkSqlSystem system)
        {
            switch (system)
            {
                case SparkSqlSystem.SnappyData:
                    return Properties.Resources.SnappyDataAdapterName;
                default:
                    return Properties.Resources.SparkSqlAdapterName;
            }
        }

        /// <summary>
        /// Returns the name of the installed ODBC driver
        /// </summary>
        public static string GetInstalledDriver(SparkSqlSystem system)
        {
            // Each flavour searches its own configured list of driver names and passes its own
            // display name to the shared lookup.
            switch (system)
            {
                case SparkSqlSystem.SnappyData:
                    return Configurations.GetInstalledDriver(Settings.Default.SnappyDataOdbcDriverNames, Properties.Resources.SnappyDataAdapterName);
                default:
                    return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, Properties.Resources.SparkSqlAdapterName);
            }
        }

        /// <summary>
        /// The system value is not passed here; the adapter is built from the XML element alone.
        /// </summary>
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new SparkSqlAdapter(adapterElement);
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new SparkSqlAdapterBuilder(system);
        }
        
        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast throws InvalidCastException if the builder is not a SparkSqlAdapterBuilder,
            // such as the one CreateDataAdapterBuilderCore returns.
            var sparkSqlAdapterBuilder = (SparkSqlAdapterBuilder)builder;
            switch (this.system)
            {
                case SparkSqlSystem.SnappyData:
                    return new SnappyDataAdapterViewModel(executionContext, credentialSettings, sparkSqlAdapterBuilder);
                default:
                    return new SparkSqlAdapterViewModel(executionContext, credentialSettings, sparkSqlAdapterBuilder);
            }
        }

        private static string GetFileVersion()
        {
            // Starts as empty so that any of the three caught failures below yields an empty
            // version rather than null.
            var fileVersion = string.Empty;
            try
            {
                // Only FileNotFoundException, NotSupportedException and ArgumentException are
                // caught; any other exception propagates out of the constructor's log call.
                fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (FileNotFoundException e)
            {
                Logger.Error("Unable to load file version.", e);
            }
            catch (System.NotSupportedException e)
            {
                Logger.Error("Unable to load file version.", e);
            }
            catch (System.ArgumentException e)
            {
                Logger.Error("Unable to load file version.", e);
            }

            // FileVersion can be null when the file carries no version resource, so null is
            // normalised to empty.
            return fileVersion ?? string.Empty;
        }

        private static string GetIcon(string iconFileName)
        {
            // Resources are resolved relative to this factory's type, so icon file names must
            // match resources embedded alongside it.
            return Internals.EmbeddedResourceReader.ReadResource(typeof(SparkSqlAdapterFactory), iconFileName);
        }
    }
}
