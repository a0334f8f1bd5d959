namespace Elteno.Dxp.Data.Adapters.Hana
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    using log4net;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Adapters.Hana.Properties;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    /// <summary>
    /// The factory for Hana <see cref="T:DataAdapter" />s.
    /// </summary>
    internal sealed class HanaAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// Logger for logging errors and warnings
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HanaAdapterFactory));

        /// <summary>
        /// The unique type identifier for this data adapter type.
        /// </summary>
        private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.HanaAdapter");

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaAdapterFactory"/> class.
        /// </summary>
        public HanaAdapterFactory() : base(TypeIdSingleton, Resources.HanaAdapterName)
        {
            // The version lookup reads the assembly file, so it runs only when info logging is on.
            if (Logger.IsInfoEnabled)
            {
                Logger.InfoFormat(CultureInfo.InvariantCulture, "Instantiated Hana adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        /// <summary>
        /// Gets a unique identifier for the adapter class.
        /// </summary>
        public static DataAdapterTypeIdentifier TypeIdSingleton
        {
            get
            {
                return typeIdSingleton;
            }
        }

        /// <summary>
        /// Gets the message that will be displayed to the user if the DataAdapter is unavailable. 
        /// </summary>
        public static string UnavailableMessage
        {
            get
            {
                return Resources.HanaDriverFailedToLoad;
            }
        }

        /// <summary>
        /// Null when none of the configured ODBC driver names is installed; otherwise the driver
        /// found by the shared configuration helper.
        /// </summary>
        internal static string InstalledDriver
        {
            get
            {
                return Configurations.GetInstalledDriver(Properties.Settings.Default.OdbcDriverNames, Resources.HanaAdapterName);
            }
        }

        /// <summary>
        /// Gets the availability of this adapter.
        /// </summary>
        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                // The driver lookup runs again on every read, so a driver installed after startup
                // is found without restarting.
                if (InstalledDriver != null)
                {
                    return DriverAvailability.Installed;
                }

                // Logged at debug level only, because a missing driver is an expected state and
                // the user sees the unavailable message instead.
                Logger.DebugFormat(CultureInfo.InvariantCulture, "{0} ODBC driver can not be found.", "Hana");
                return DriverAvailability.Unavailable;
            }
        }
        
        /// <summary>
        /// Gets the message that will be displayed to the user if the DataAdapter is unavailable. 
        /// </summary>
        protected override string UnavailableMessageCore
        {
            get
            {
                return UnavailableMessage;
            }
        }

        /// <summary>
        /// Creates an adapter from the specified XML element.
        /// </summary>
        /// <param name="adapterElement">The XML element that contains information about the data adapter.</param>
        /// <returns>
        /// The adapter that has the data adapter information serialized in the specified XML element.
        /// </returns>
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new HanaAdapter(adapterElement);
        }

        /// <summary>
        /// Deserializes the adapter-specific part of the <see cref="T:DataAdapter" />'s embedded schema.
        /// </summary>
        /// <param name="adapterElement">The XML element to read from.</param>
        /// <returns>The schema.</returns>
        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return new HanaAdapterSchemaInfo(adapterElement);
        }
        
        /// <summary>
        /// Deserializes the adapter-specific part of the <see cref="T:TableIdentity" />.
        /// </summary>
        /// <param name="tableElement">The XML element to read from.</param>
        /// <returns>
        /// The custom table identity.
        /// </returns>
        public override TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement)
        {
            return new HanaTableIdentity(tableElement);
        }
        
        /// <summary>
        /// Creates a data adapter builder.
        /// </summary>
        /// <returns>
        /// A data adapter builder.
        /// </returns>
        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new HanaAdapterBuilder();
        }

        /// <summary>
        /// Creates a view model for this <see cref="T:DataAdapter" />.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="credentialSettings">The credential settings.</param>
        /// <param name="builder">The builder representing the state of the adapter.</param>
        /// <returns>
        /// The view model.
        /// </returns>
        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast throws if the base passes a builder not made by this factory;
            // CreateDataAdapterBuilderCore always makes a HanaAdapterBuilder.
            return new HanaAdapterViewModel(executionContext, credentialSettings, (HanaAdapterBuilder)builder);
        }

        /// <summary>
        /// Never throws for a missing file or unsupported path and never returns null; those cases
        /// log an error and yield an empty string.
        /// </summary>
        private static string GetFileVersion()
        {
            string result = string.Empty;
            try
            {
                result = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (FileNotFoundException fex)
            {
                Logger.Error("Unable to load file version.", fex);
            }
            catch (NotSupportedException nex)
            {
                Logger.Error("Unable to load file version.", nex);
            }
            catch (ArgumentException nex)
            {
                Logger.Error("Unable to load file version.", nex);
            }

            // FileVersion is null when the file carries no version resource.
            return result ?? string.Empty;
        }
    }
}
