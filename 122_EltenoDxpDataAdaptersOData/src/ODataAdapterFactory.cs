using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.OData.Properties;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// ODataAdapterFactory
    /// </summary>
    internal sealed class ODataAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// Shared by every instance, so the debug check and the error logging in GetFileVersion go
        /// to one logger.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ODataAdapterFactory));
        private static DataAdapterTypeIdentifier typeIdSingleton = new DataAdapterTypeIdentifier("Elteno.ODataAdapter");

        /// <summary>
        /// Initializes a new instance of the <see cref="ODataAdapterFactory"/> class.
        /// </summary>
        public ODataAdapterFactory() : base(TypeIdSingleton, Resources.ODataAdapterName)
        {
            // The check keeps GetFileVersion from reading assembly file data when debug logging is
            // off.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated OData adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        /// <summary>
        /// Gets the singleton instance of the type identifier for <see cref="ODataAdapter"/>.
        /// This is the same object as is returned by <see cref="DataAdapter.TypeId"/>.
        /// </summary>
        public static DataAdapterTypeIdentifier TypeIdSingleton
        {
            get { return typeIdSingleton; }
        }

        /// <summary>
        /// Gets the category of this adapter factory.
        /// </summary>
        protected override DataAdapterFactoryKind AdapterFactoryKindCore
        {
            get { return DataAdapterFactoryKind.Tabular | DataAdapterFactoryKind.OData; }
        }

        /// <summary>
        /// Gets the driver availability. This adapter use pure .net framework components to query OData services.
        /// </summary>
        protected override DriverAvailability DriverAvailabilityCore
        {
            get { return DriverAvailability.Installed; }
        }

        /// <summary>
        /// The element is the adapter's persisted XML, handed unchanged to the ODataAdapter
        /// constructor.
        /// </summary>
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new ODataAdapter(adapterElement);
        }

        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return new ODataAdapterSchemaInfo(adapterElement);
        }

        public override TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement)
        {
            // The table identity is rebuilt from the element's inner text only; attributes and
            // child elements are ignored.
            return new GenericTableIdentity(tableElement.InnerText);
        }

        /// <summary>
        /// Create a data adapter builder for the OData adapter.
        /// </summary>
        /// <returns>A new <see cref="ODataAdapterBuilder"/>.</returns>
        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new ODataAdapterBuilder();
        }

        /// <summary>
        /// Creates the data adapter view model.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="credentialSettings">The credential settings.</param>
        /// <param name="builder">The builder.</param>
        /// <returns>A data adapter view model for the adapter.</returns>
        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast throws if the builder is not an ODataAdapterBuilder, as made by
            // CreateDataAdapterBuilderCore.
            return new ODataAdapterViewModel(executionContext, credentialSettings, (ODataAdapterBuilder)builder);
        }

        /// <summary>
        /// Returns an empty string instead of failing when the version cannot be read, since it is
        /// used only in a log message.
        /// </summary>
        private static string GetFileVersion()
        {
            var retVal = string.Empty;
            try
            {
                retVal = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (FileNotFoundException e)
            {
                Logger.Error("Unable to load file version.", e);
            }
            catch (NotSupportedException e)
            {
                Logger.Error("Unable to load file version.", e);
            }
            catch (ArgumentException e)
            {
                Logger.Error("Unable to load file version.", e);
            }

            // FileVersion can be null when the assembly has no version resource, so null becomes
            // an empty string.
            return retVal ?? string.Empty;
        }
    }
}
