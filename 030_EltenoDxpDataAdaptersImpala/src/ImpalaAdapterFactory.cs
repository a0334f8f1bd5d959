/*
 * Connects an Impala ODBC adapter to the data-access framework's factory model. A shared type
 * identifier and a resource name go to the base factory. Driver availability comes from looking up
 * the configured ODBC driver names, and the overrides create the adapter from its XML element, the
 * builder, a view model over that builder, and generic table identities.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Impala.Properties;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Impala
{
    internal sealed class ImpalaAdapterFactory : DataAdapterFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImpalaAdapter));

        /// <summary>
        /// A single identifier object is shared by the constructor's base call and the
        /// TypeIdSingleton property, so both hand out the same instance.
        /// </summary>
        private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.ImpalaAdapter");

        public ImpalaAdapterFactory() : base(typeIdSingleton, Resources.AdapterName)
        {
            // GetFileVersion reads the assembly file's version metadata, so that lookup runs only
            // when debug logging is enabled.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, format: "Instantiated Impala adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        public static DataAdapterTypeIdentifier TypeIdSingleton
        {
            get { return typeIdSingleton; }
        }

        internal static string InstalledDriver
        {
            get
            {
                // The lookup runs again on every read and is not cached; DriverAvailabilityCore
                // treats a null result as no driver installed.
                return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, Resources.AdapterName);
            }
        }

        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                if (InstalledDriver != null)
                {
                    return DriverAvailability.Installed;
                }

                // Only the missing-driver case is logged here, and only at debug level.
                Logger.DebugFormat(CultureInfo.InvariantCulture, format: "{0} ODBC driver can not be found.", "Impala");
                return DriverAvailability.Unavailable;
            }
        }

        protected override string UnavailableMessageCore
        {
            get
            {
                return Resources.DriverUnavailable;
            }
        }

        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new ImpalaAdapter(adapterElement);
        }

        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            // No custom schema info is read; null is returned for every element.
            return null;
        }

        public override TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement)
        {
            return new GenericTableIdentity(tableElement);
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new ImpalaAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast assumes the builder came from CreateDataAdapterBuilderCore; a builder of
            // any other type throws InvalidCastException here.
            return new ImpalaAdapterViewModel(executionContext, credentialSettings, (ImpalaAdapterBuilder)builder);
        }

        private static string GetFileVersion()
        {
            // Starts empty so that any of the three caught failures still yields an empty string.
            string version = string.Empty;

            try
            {
                // Reads the version resource of the running assembly's file; FileVersion can be
                // null when that file carries no version information.
                version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (System.IO.FileNotFoundException exception)
            {
                Logger.Error("Unable to load file version.", exception);
            }
            catch (NotSupportedException exception)
            {
                Logger.Error("Unable to load file version.", exception);
            }
            catch (ArgumentException exception)
            {
                Logger.Error("Unable to load file version.", exception);
            }

            // The coalesce keeps the result non-null for the debug log format even when
            // FileVersion returned null.
            return version ?? string.Empty;
        }
    }
}
