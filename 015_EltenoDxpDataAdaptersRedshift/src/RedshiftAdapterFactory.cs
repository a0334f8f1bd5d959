using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Redshift.Properties;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using System.Xml;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Redshift adapter factory
    /// </summary>
    internal sealed class RedshiftAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// The type identifier for this adapter factory
        /// </summary>
        public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.RedshiftAdapter");

        private static readonly ILog Logger = LogManager.GetLogger(typeof(RedshiftAdapterFactory));

        /// <summary>
        /// Initializes a new instance of the <see cref="RedshiftAdapterFactory" /> class.
        /// </summary>
        public RedshiftAdapterFactory()
            : base(TypeIdSingleton, Resources.RedshiftAdapterName)
        {
            // The check keeps GetFileVersion, which reads the assembly file from disk, from
            // running unless debug output is wanted.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated Redshift adapter factory with file version '{0}'",
                                   GetFileVersion());
            }
        }

        /// <summary>
        /// Null when none of the configured ODBC driver names is installed. Each read queries the
        /// installation again rather than caching the result.
        /// </summary>
        internal static string InstalledDriver
        {
            get { return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames, Resources.RedshiftAdapterName); }
        }

        /// <summary>
        /// Gets the driver status.
        /// </summary>
        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                // Availability depends only on a matching driver being found, not on a connection
                // succeeding.
                if (InstalledDriver != null)
                {
                    return DriverAvailability.Installed;
                }

                // Logged at debug level only, since a missing driver is an expected state reported
                // through UnavailableMessageCore.
                Logger.DebugFormat(CultureInfo.InvariantCulture, "{0} ODBC driver can not be found.", "Redshift");
                return DriverAvailability.Unavailable;
            }
        }

        /// <summary>
        /// Gets the status message for the adapter factory.
        /// </summary>
        protected override string UnavailableMessageCore
        {
            get { return Resources.RedshiftDriverFailedToLoad; }
        }

        /// <summary>
        /// Creates an adapter given an Xml element for its settings.
        /// </summary>
        /// <param name="adapterElement">Adapter "save" Xml element.</param>
        /// <returns>Adapter</returns>
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new RedshiftAdapter(adapterElement);
        }

        /// <summary>
        /// Cannot save/load custom adapter info without requiring the driver to be installed.
        /// </summary>
        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            // Always null, so no custom schema info is restored from saved settings and loading
            // never depends on the driver.
            return null;
        }

        /// <summary>
        /// Creates the data adapter builder.
        /// </summary>
        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new RedshiftAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast assumes the builder came from CreateDataAdapterBuilderCore; any other
            // builder type throws InvalidCastException.
            return new PostgreSqlBaseAdapterViewModel<RedshiftAdapterBuilder>(executionContext, credentialSettings, (RedshiftAdapterBuilder)builder);
        }

        /// <summary>
        /// Converts the <see cref="Assembly.GetExecutingAssembly"/>.FileVersion to a string.
        /// </summary>
        private static string GetFileVersion()
        {
            string fileVersion = string.Empty;

            // A missing file or an unsupported location only loses the version in the log;
            // construction of the factory never fails because of it.
            try
            {
                fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (FileNotFoundException exc)
            {
                Logger.Error("Unable to load file version.", exc);
            }
            catch (NotSupportedException exc)
            {
                Logger.Error("Unable to load file version.", exc);
            }
            catch (ArgumentException exc)
            {
                Logger.Error("Unable to load file version.", exc);
            }

            // FileVersion can be null when the assembly carries no version resource, so the result
            // is never null and the log shows an empty version instead.
            return fileVersion ?? string.Empty;
        }
    }
}
