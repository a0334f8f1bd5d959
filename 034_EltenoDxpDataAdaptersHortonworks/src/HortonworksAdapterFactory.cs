/*
 * Registers the Hortonworks adapter type with the data access framework. It supplies the type
 * identifier, display name, named aliases with SVG icons and driver availability. It also provides
 * factory methods for adapters, builders, view models and table identities. Availability depends
 * on whether one of the configured ODBC driver names is found. The builder made by
 * CreateDataAdapterBuilderCore is the type CreateViewModelCore later casts to, so the two must
 * stay in step.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Hortonworks.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using EltenoResources = Elteno.Dxp.Data.Adapters.Hortonworks.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
    internal sealed class HortonworksAdapterFactory : DataAdapterFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HortonworksAdapterFactory));

        /// <summary>
        /// Static field initializers run before any instance constructor, so the base constructor
        /// call receives this identifier rather than null.
        /// </summary>
        private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.HortonworksAdapter");

        public HortonworksAdapterFactory() : base(TypeIdSingleton, EltenoResources.HortonworksAdapterName)
        {
            // The guard skips the file version lookup entirely when debug logging is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated Hortonworks adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        public static DataAdapterTypeIdentifier TypeIdSingleton
        {
            get
            {
                return typeIdSingleton;
            }
        }

        protected override DataAdapterAliases AdapterAliasesCore
        {
            get
            {
                // A fresh alias set is built on every read. Each SvgIcon call follows its Add and
                // attaches the icon, read from embedded resources, to that alias.
                return new DataAdapterAliasesBuilder()
                    .Add("AmazonEmrHive", EltenoResources.AmazonEmrHiveAlias)
                    .SvgIcon(GetIcon("amazonEmrHive32x32.svg"))
                    .Add("ApacheHive", EltenoResources.ApacheHiveAlias)
                    .SvgIcon(GetIcon("apacheHive32x32.svg"))
                    .Add("IbmBigInsightsHive", EltenoResources.IbmBigInsightsHiveAlias)
                    .SvgIcon(GetIcon("ibmBigInsightsHive32x32.svg"))
                    .Add("MapRHive", EltenoResources.MapRHiveAlias)
                    .SvgIcon(GetIcon("mapRHive32x32.svg"))
                    .Add("MicrosoftAzureHdInsightHive", EltenoResources.MicrosoftAzureHdInsightHiveAlias)
                    .SvgIcon(GetIcon("microsoftAzureHdInsightHive32x32.svg"))
                    .Build();
            }
        }

        internal static string InstalledDriver
        {
            get
            {
                // This is re-evaluated on every access, using the driver names held in the
                // settings. A null result means none of those names was found.
                return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, EltenoResources.HortonworksAdapterName);
            }
        }

        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                // The driver is looked up once for this check.
                if (InstalledDriver != null)
                {
                    return DriverAvailability.Installed;
                }
                else
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "{0} ODBC driver can not be found.", new object[] { "Hortonworks" });
                    return DriverAvailability.Unavailable;
                }
            }
        }

        protected override string UnavailableMessageCore
        {
            get
            {
                return HortonworksAdapter.UnavailableMessage;
            }
        }

        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new HortonworksAdapter(adapterElement);
        }

        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            // No custom schema info is read from the element, so callers always receive null for
            // this adapter.
            return null;
        }

        public override TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement)
        {
            // Tables use the generic identity built directly from the XML element.
            return new GenericTableIdentity(tableElement);
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new HortonworksAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast throws InvalidCastException if the builder is not a
            // HortonworksAdapterBuilder, such as one from CreateDataAdapterBuilderCore.
            return new HortonworksAdapterViewModel(executionContext, credentialSettings, (HortonworksAdapterBuilder)builder);
        }

        private static string GetFileVersion()
        {
            var version = string.Empty;

            // Only these three exception types are caught. They are logged, and the version stays
            // empty instead of the failure reaching the constructor.
            try
            {
                version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (FileNotFoundException ex)
            {
                Logger.Error("Unable to load file version.", ex);
            }
            catch (NotSupportedException ex)
            {
                Logger.Error("Unable to load file version.", ex);
            }
            catch (ArgumentException ex)
            {
                Logger.Error("Unable to load file version.", ex);
            }

            // FileVersion can be null when the assembly has no version resource, so null is mapped
            // to an empty string for the log message.
            return version ?? string.Empty;
        }

        private static string GetIcon(string iconFileName)
        {
            // Reads the named SVG file as text from resources embedded alongside this factory
            // type.
            return EmbeddedResourceReader.ReadResource(typeof(HortonworksAdapterFactory), iconFileName);
        }
    }
}
