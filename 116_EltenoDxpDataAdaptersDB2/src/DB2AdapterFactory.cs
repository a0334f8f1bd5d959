using log4net;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.DB2.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.DB2
{
    // Implements the necessary interfaces to create adapters, adapter view models etc.
    internal sealed class DB2AdapterFactory : DataAdapterFactory
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(DB2AdapterFactory));

        // An object to unique identify the type of data adapter this factory class creates.
        static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.DB2Adapter");

        /// <summary>
        /// The base constructor receives TypeIdSingleton, so the static typeIdSingleton field must
        /// be initialized first; static field initializers run before any instance constructor,
        /// which keeps this ordering safe.
        /// </summary>
        public DB2AdapterFactory() :
            base(TypeIdSingleton, Resources.DB2AdapterName)
        {
            // The guard skips GetFileVersion, which reads assembly metadata from disk, whenever
            // debug logging is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                                   "Instantiated DB2 adapter factory with file version '{0}'", 
                                   GetFileVersion());
            }
        }

        #region DataAdapterFactory members
        // Return type identifiers
        public static DataAdapterTypeIdentifier TypeIdSingleton
        {
            get { return typeIdSingleton; }
        }

        internal static string InstalledDriver
        {
            get
            {
                // Returns null when no installed ODBC driver name contains one of the configured
                // names under an ordinal, case-sensitive comparison; DriverAvailabilityCore relies
                // on that null.
                return Configurations.GetInstalledDriver(Settings.Default.OdbcDriverNames,
                    Resources.DB2AdapterName,
                    (installed, setting) => Strings.ContainsOrdinal(installed, setting));
            }
        }

        protected override DataAdapterAliases AdapterAliasesCore
        {
            get 
            {
                // The SVG is read from the embedded resources on every access of this property, so
                // each alias set carries its own copy of the icon.
                var displayIcon = EmbeddedResourceReader.ReadResource(typeof(DB2AdapterFactory), "IbmDb2BigSql32x32.svg");

                return new DataAdapterAliasesBuilder()
                    .Add("IbmDb2BigSql", Resources.IbmDb2BigSqlAlias)
                    .SvgIcon(displayIcon)
                    .Build();
            }
        }

        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                // InstalledDriver queries the installed drivers again on every call, so installing
                // a driver is picked up without a restart.
                if (InstalledDriver == null)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                        "{0} ODBC driver can not be found.", "DB2");
                    return DriverAvailability.Unavailable;
                }
                return DriverAvailability.Installed;
            }
        }

        protected override string UnavailableMessageCore
        {
            get
            {
                return DB2Adapter.UnavailableMessage;
            }
        }

        // Implements the DataAdapterFactory.CreateAdapter method.
        // Is called when the adapter is reconstructed from a stored settings file.
        // Tries to convert the supplied XmlElement to a DataAdapter object.
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new DB2Adapter(adapterElement);
        }

        // Implements the DataAdapterFactory.DeserializeAdapterInfo method.
        // Is called when the schema information for an adapter is reconstructed from a stored settings file.
        // Returns an AdapterSchemaInfo object representing the schema information.
        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return new DB2AdapterSchemaInfo(adapterElement);
        }

        // Implements the DataAdapterFactory.DeserializeCustomTableIdentity method.
        // Is called when a TableIdentity object is reconstructed from a stored settings file.
        // Returns a TableIdentity object representing the table.
        public override TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement)
        {
            return new DB2TableIdentity(tableElement);
        }

        // Creates a new builder instance
        // The newly created builder in the view model.
        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new DB2AdapterBuilder();
        }

        // Creates a new view model instance
        // The newly created view model.
        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext,
            CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast throws InvalidCastException if the builder was not created by
            // CreateDataAdapterBuilderCore of this factory.
            return new DB2AdapterViewModel(executionContext, credentialSettings, (DB2AdapterBuilder)builder);
        }

        #endregion

        #region Private helpers

        // Implements the gathering of file version information.
        private static string GetFileVersion()
        {
            // On the caught failures the result stays empty, so the constructor's debug log prints
            // an empty version instead of throwing.
            string result = string.Empty;

            try
            {
                FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                result = fileVersionInfo.FileVersion;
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
            // FileVersion is null when the file carries no version resource, so it is normalized
            // to an empty string.
            return result ?? string.Empty;
        }
        #endregion
    }
}
