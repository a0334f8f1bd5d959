/*
 * Connects the Oracle adapter to the base DataAdapterFactory. It passes a fixed type identifier
 * and display name to the base constructor and offers one alias with an SVG icon. It reports
 * driver availability from OracleAdapter's static state. It also creates adapters, schema info,
 * builders and view models. Adapters and schema info are rebuilt from XML elements. View models
 * require the builder returned by CreateDataAdapterBuilderCore.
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
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Oracle.Properties;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
    sealed class OracleAdapterFactory : DataAdapterFactory
    {
        private const string AmazonRdsForOracleAliasName = "AmazonRdsForOracle";

        /// <summary>
        /// Keyed to the OracleAdapter type rather than this factory, so factory messages appear
        /// under the adapter's logger name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OracleAdapter));

        /// <summary>
        /// Created once and shared by every factory instance; the base constructor receives it
        /// through TypeIdSingleton.
        /// </summary>
        private static readonly DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.OracleAdapter");

        public OracleAdapterFactory()
            : base(TypeIdSingleton, Resources.AdapterName)
        {
            // The guard keeps GetFileVersion, which reads the assembly file, from running unless
            // debug output will actually be written.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated Oracle adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        public static DataAdapterTypeIdentifier TypeIdSingleton
        {
            get { return typeIdSingleton; }
        }

        protected override DataAdapterAliases AdapterAliasesCore
        {
            get
            {
                // A new alias set and icon read happen on every access of this property.
                return new DataAdapterAliasesBuilder()
                    .Add(AmazonRdsForOracleAliasName, Resources.AmazonRdsForOracleAlias)
                    .SvgIcon(GetIcon("amazonRdsForOracle32x32.svg"))
                    .Build();
            }
        }

        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                // Only two outcomes are reported: Installed when OracleAdapter says it is
                // available, otherwise Unavailable.
                if (!OracleAdapter.IsAvailable)
                {
                    return DriverAvailability.Unavailable;
                }

                return DriverAvailability.Installed;
            }
        }

        protected override string UnavailableMessageCore
        {
            get { return OracleAdapter.UnavailableMessage; }
        }

        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new OracleAdapter(adapterElement);
        }

        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return new OracleAdapterSchemaInfo(adapterElement);
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new OracleAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext,
            CredentialsViewModel credentialSettings,
            DataAdapterBuilder builder)
        {
            // The cast throws InvalidCastException for any builder that is not an
            // OracleAdapterBuilder.
            return new OracleAdapterViewModel(executionContext, credentialSettings, (OracleAdapterBuilder)builder);
        }

        private static string GetFileVersion()
        {
            string fileVersion = string.Empty;

            // Only these three exception types are logged and swallowed, leaving the empty
            // default; any other exception propagates to the constructor.
            try
            {
                fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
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

            // FileVersion can be null when the file has no version resource, so callers always get
            // a non-null string.
            return fileVersion ?? string.Empty;
        }

        private static string GetIcon(string iconFileName)
        {
            // The icon is read from an embedded resource located relative to this type.
            return EmbeddedResourceReader.ReadResource(typeof(OracleAdapterFactory), iconFileName);
        }
    }
}
