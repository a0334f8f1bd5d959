using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.BigQuery.Properties;
using Elteno.Dxp.Data.Adapters.GoogleCommon;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
    /// <summary>
    /// Registers the BigQuery connector with the host, which creates the adapter, its builder, view
    /// model and sign-in handler through this factory.
    /// </summary>
    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2101:MethodMustNotContainTooManyStatements", Justification = "GoogleBigQuery")]
    internal sealed class BigQueryAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// The type id singleton.
        /// </summary>
        public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.GoogleBigQueryAdapter");

        /// <summary>
        /// The logger is keyed to BigQueryAdapter rather than this factory, so factory messages
        /// appear under the adapter's logger name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BigQueryAdapter));

        /// <summary>
        /// Initializes a new instance of the <see cref="BigQueryAdapterFactory"/> class.
        /// </summary>
        /// <remarks>
        /// The adapters must have a default constructor.
        /// </remarks>
        public BigQueryAdapterFactory() : base(TypeIdSingleton, Resources.AdapterName)
        {
            if (Logger.IsDebugEnabled)
            {
                // The file version is looked up only when debug logging is on, so ordinary startup
                // skips the file system access.
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Instantiated GoogleBigQuery adapter factory with file version '{0}'", GetFileVersion());
            }
        }

        /// <summary>
        /// Get the kind of adapter factory, letting Elteno know what features the adapter supports.
        /// Used by Elteno internally.
        /// </summary>
        protected override DataAdapterFactoryKind AdapterFactoryKindCore
        {
            get
            {
                return DataAdapterFactoryKind.Relational;
            }
        }

        /// <summary>
        /// Gets the driver availability object holding information if and why the adapter's underlaying driver is available or missing.
        /// </summary>
        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                // No separate driver is checked, so the adapter is always reported as available.
                return DriverAvailability.Installed;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this adapter supports the Web UI flow.
        /// </summary>
        protected override bool SupportsWebUICore
        {
            get
            {
                // The Web UI flow is reported as unsupported even though a Web UI handler can
                // still be created.
                return false;
            }
        }

        /// <summary>
        /// Creates a new instance of the WebUI handler.
        /// </summary>
        /// <param name="executionContext">
        /// The execution context. Notice that it is not saved with the underlying data adapter, when using WebUI authentication, both the adapter and the related data source elements are saved without an execution context.
        /// </param>
        public override WebUIHandler<DataAdapter> CreateWebUIHandler(IDataAdapterExecutionContext executionContext)
        {
            // OAuth settings are read from the execution context when the handler is created,
            // because that context is not stored with the adapter.
            return new BigQueryWebUIHandler(BigQueryAdapter.GetOAuthSettings(executionContext));
        }

        /// <summary>
        /// Creates a new uninitialized Data Adapter object, which should be initialized with the specified XML element.
        /// </summary>
        /// <param name="adapterElement">The adapter element to initialize the Data Adapter with.</param>
        /// <returns>A newly created adapter object.</returns>
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new BigQueryAdapter(adapterElement);
        }

        /// <summary>
        /// Creates the data adapter builder using the specified executionContext.
        /// </summary>
        /// <returns>The data adapter builder.</returns>
        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new BigQueryAdapterBuilder();
        }

        /// <summary>
        /// Creates a new instance of the view model. Will be called by Elteno any time the page containing data adaptes are rendered.
        /// </summary>
        /// <param name="executionContext">
        /// The execution context. Notice that it is not saved with the underlying data adapter, when using WebUI authentication, both the adapter and the related data source elements are saved without an execution context.
        /// </param>
        /// <param name="credentialSettings">The credential settings.</param>
        /// <param name="builder">The builder. The <see cref="DataAdapterBuilder"/> is always created using <see cref="DataAdapterFactory.CreateDataAdapterBuilder"/> and will be of your specific builder type.</param>
        /// <remarks><p>Called by Elteno any time the view model requires its models (data adapter models) updated.</p><p>This is also the method to hook up any listeners for events you're intrested in.</p></remarks>
        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast relies on the builder coming from CreateDataAdapterBuilderCore, which
            // always returns a BigQueryAdapterBuilder; any other builder type throws
            // InvalidCastException.
            return new BigQueryAdapterViewModel(executionContext, credentialSettings, (BigQueryAdapterBuilder)builder);
        }

        private static string GetFileVersion()
        {
            string fileVersion = string.Empty;
            try
            {
                // FileVersion can be null when the assembly carries no version resource, and
                // Location can be empty for an assembly loaded from bytes; both cases end in an
                // empty string or a caught exception.
                fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
            catch (FileNotFoundException ex)
            {
                // A missing file is logged and the version falls back to empty, so construction of
                // the factory never fails on this lookup.
                Logger.Error("Unable to load file version.", ex);
            }
            catch (System.NotSupportedException ex)
            {
                // Also caught so that an unsupported path only produces a logged error and an
                // empty version.
                Logger.Error("Unable to load file version.", ex);
            }
            catch (ArgumentException ex)
            {
                Logger.Error("Unable to load file version.", ex);
            }

            // Guarantees a non-null result, so the debug message shows '' instead of a null.
            return fileVersion ?? string.Empty;
        }
    }
}
