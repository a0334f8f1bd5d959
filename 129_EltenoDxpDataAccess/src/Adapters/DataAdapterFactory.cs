using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// General support for connecting to an external data source and retrieving data.
    /// </summary>
    /// <remarks>
    /// -Subclasses should only contain code specific to the adapter type.
    /// -This class should contain all logic that is common between data adapter factories.
    /// -Subclasses should not hold state.
    /// </remarks>
    [DataAccessApi]
    public abstract class DataAdapterFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataAdapterFactory));
        /// <summary>
        /// Caches the raw subclass answer; evaluated once, so later changes in the subclass value
        /// are not seen.
        /// </summary>
        private readonly Lazy<DriverAvailability> driverAvailabilityCore;
        /// <summary>
        /// Caches the wrapped answer that logs and turns exceptions into Unavailable; callers read
        /// this one.
        /// </summary>
        private readonly Lazy<DriverAvailability> driverAvailability;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAdapterFactory"/> class.
        /// </summary>
        /// <param name="typeId">The <see cref="DataAdapterTypeIdentifier"/> to use.</param>
        /// <param name="displayName">The name that is displayed to end users.</param>
        protected DataAdapterFactory(DataAdapterTypeIdentifier typeId, string displayName)
        {
            // Only the type id is required; a null display name is accepted and only shows up in
            // logs and UI text.
            Robustness.ValidateArgumentNotNull("typeId", typeId);
            TypeId = typeId;
            DisplayName = displayName;
            // Wrapped in Lazy so the virtual property is not called from the constructor before
            // the subclass is initialised.
            this.driverAvailabilityCore = new Lazy<DriverAvailability>(() => DriverAvailabilityCore);
            this.driverAvailability = new Lazy<DriverAvailability>(GetDriverAvailability);
        }

        /// <summary>
        /// Gets the name that is displayed to end users.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the type identifier to use for the adapter instances that are created by this factory.
        /// </summary>
        public DataAdapterTypeIdentifier TypeId { get; }

        /// <summary>
        /// Gets a list of type identifier strings that are compatible with this data adapter factory.
        /// </summary>
        /// <remarks>
        /// The list of compatible type identifiers is used when loading a <see cref="DataAdapter"/>. If
        /// the factory's own <see cref="TypeId"/> string doesn't match, the factory is asked to translate
        /// a document's own type identifier to one of the supported types.
        /// </remarks>
        public IReadOnlyCollection<DataAdapterTypeIdentifier> CompatibilityTypeIdentifiers => CompatibilityTypeIdentifiersCore;

        /// <summary>
        /// First access runs the driver check; every later access returns the same value.
        /// </summary>
        internal DriverAvailability DriverAvailability => this.driverAvailability.Value;

        /// <summary>
        /// A failing subclass message is logged and treated as absent, so this never throws for
        /// that reason.
        /// </summary>
        internal string UnavailableMessage
        {
            get
            {
                string message = null;
                try
                {
                    message = UnavailableMessageCore;
                }
                catch (Exception exception)
                {
                    Log.Debug(string.Format(CultureInfo.InvariantCulture, "Failed to get unavailable message for licensed data adapter \"{0}\".",
                        DisplayName), exception);
                }
                // The bitness text is only a fallback: a non-empty subclass message always wins
                // over it.
                if (DriverAvailability == DriverAvailability.Requires64Bit && string.IsNullOrEmpty(message))
                {
                    message = Resources.DriverUnavailableDueToBitnessMismatch;
                }
                return message;
            }
        }

        /// <summary>
        /// Gets a list of type identifier strings that are compatible with this data adapter factory.
        /// </summary>
        /// <remarks>
        /// The list of compatible type identifiers is used when loading a <see cref="DataAdapter"/>. If
        /// the factory's own <see cref="TypeId"/> string doesn't match, the factory is asked to translate
        /// a document's own type identifier to one of the supported types.
        /// </remarks>
        protected virtual IReadOnlyCollection<DataAdapterTypeIdentifier> CompatibilityTypeIdentifiersCore => Array.Empty<DataAdapterTypeIdentifier>();

        /// <summary>
        /// Gets a value indicating whether this factory supports web UI instances.
        /// </summary>
        public bool SupportsWebUI => SupportsWebUICore;

        /// <summary>
        /// Gets resources used when displaying the data adapter.
        /// </summary>
        public DataAdapterFactoryResources AdapterFactoryResources
        {
            get
            {
                // Read once so the subclass property, which may build a new object on each call,
                // is evaluated only one time.
                var originalResources = AdapterFactoryResourcesCore;
                // Both icons supplied means nothing to merge, so the subclass object is returned
                // as is.
                if (originalResources.SvgIcons.Icon16x16 != null && originalResources.SvgIcons.Icon32x32 != null)
                {
                    return originalResources;
                }
                // Each missing icon is filled separately from an embedded resource in the
                // subclass's assembly; a supplied one is kept.
                string mergedIcon16x16 = originalResources.SvgIcons.Icon16x16 ?? DataAdapterFactory.GetIcon(GetType(), "icon16x16.svg");
                string mergedIcon32x32 = originalResources.SvgIcons.Icon32x32 ?? DataAdapterFactory.GetIcon(GetType(), "icon32x32.svg");

                // A new object is built because the resources type is immutable; descriptions are
                // carried over unchanged.
                return new DataAdapterFactoryResourcesBuilder()
                    .SvgIcon16x16(mergedIcon16x16)
                    .SvgIcon32x32(mergedIcon32x32)
                    .Description(originalResources.Description)
                    .DetailedDescription(originalResources.DetailedDescription)
                    .Build();
            }
        }

        /// <summary>
        /// Gets collection of aliases that are used when displaying the data adapter.
        /// </summary>
        public DataAdapterAliases AdapterAliases => AdapterAliasesCore;

        /// <summary>
        /// Gets resources used when displaying the data adapter.
        /// </summary>
        public DataAdapterFactoryKind AdapterFactoryKind => AdapterFactoryKindCore;

        /// <summary>
        /// Creates an instance of the adapter with default settings.
        /// </summary>
        /// <param name="executionContext">An interface providing internal application context.</param>
        /// <param name="credentialSettings">The settings.</param>
        /// <param name="aliasName">If a data adapter can support aliases, this parameter is used.</param>
        /// <returns>A view model for the data adapter.</returns>
        internal DataAdapterViewModel CreateViewModel(IDataAdapterExecutionContext executionContext,
            CredentialsViewModel credentialSettings, DataAdapterAliasName aliasName)
        {
            var builder = CreateDataAdapterBuilder(aliasName);
            return CreateViewModelCore(executionContext, credentialSettings, builder);
        }

        /// <summary>
        /// Creates an instance of the adapter with the given settings.
        /// </summary>
        /// <param name="executionContext">An interface providing internal application context.</param>
        /// <param name="credentialSettings">The settings.</param>
        /// <param name="adapter">The <see cref="DataAdapter"/>.</param>
        /// <param name="aliasName">If a data adapter can support aliases, this parameter is used.</param>
        /// <returns>A view model for the data adapter.</returns>
        internal DataAdapterViewModel CreateViewModel(IDataAdapterExecutionContext executionContext,
            CredentialsViewModel credentialSettings, DataAdapter adapter, DataAdapterAliasName aliasName)
        {
            // The builder is filled from the saved adapter before the view model is made, so the
            // screen starts with its settings.
            var builder = CreateDataAdapterBuilder(aliasName);
            builder.Load(adapter);
            return CreateViewModelCore(executionContext, credentialSettings, builder);
        }

        /// <summary>
        /// A null alias selects the parameterless overload; the alias overload by default also
        /// ignores the alias.
        /// </summary>
        private DataAdapterBuilder CreateDataAdapterBuilder(DataAdapterAliasName aliasName)
            => (aliasName != null) ? CreateDataAdapterBuilderCore(aliasName) : CreateDataAdapterBuilderCore();

        /// <summary>
        /// Creates a new data adapter builder for the given alias.
        /// </summary>
        /// <param name="aliasName">Alias to use when creating the builder instance.</param>
        /// <returns>The builder instance.</returns>
        protected virtual DataAdapterBuilder CreateDataAdapterBuilderCore(DataAdapterAliasName aliasName)
            => CreateDataAdapterBuilderCore();

        /// <summary>
        /// Creates a data adapter.
        /// </summary>
        /// <param name="adapterElement">The element containing the adapter data.</param>
        /// <returns>The adapter.</returns>
        /// <remarks>To be deprecated: Use <see cref="Create(XmlElement, DataAdapterDeserializationContext)"/> instead.</remarks>
        public virtual DataAdapter Create(XmlElement adapterElement)
        {
            // Either Create overload must be overridden: the two-argument one calls this one, so
            // overriding neither ends here.
            throw ExceptionHelper.NotImplemented("The factory must implement either Create(XmlElement)" +
                " or Create(XmlElement, DataAdapterDeserializationContext).");
        }

        /// <summary>
        /// Creates a data adapter.
        /// </summary>
        /// <param name="adapterElement">The element containing the adapter data.</param>
        /// <param name="context">The context to use when deserializing the <see cref="DataAdapter"/>.</param>
        /// <returns>The adapter.</returns>
        public virtual DataAdapter Create(XmlElement adapterElement, DataAdapterDeserializationContext context)
            => Create(adapterElement);

        /// <summary>
        /// Creates a Web UI handler for the data adapter.
        /// </summary>
        /// <param name="executionContext">An interface providing internal application context.</param>
        /// <returns>The Web UI handler.</returns>
        public virtual WebUIHandler<DataAdapter> CreateWebUIHandler(IDataAdapterExecutionContext executionContext)
            => null;

        /// <summary>
        /// Deserializes the adapter related information from a custom instance of <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="adapterElement">The element containing data about the custom adapter.</param>
        /// <returns>The adapter representing the custom adapter</returns>
        public virtual AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            // Returning null lets loading go on; callers must handle the missing info.
            Log.WarnFormat("Trying to DeserializeCustomAdapterInfo for {0}, but the Adapter has not implemented a deserialize method. This typically happens when opening a file saved in a newer version.", DisplayName);
            return null;
        }

        /// <summary>
        /// Deserializes the custom data identifier for a custom instance of <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="tableElement">The element containing data about the custom data identifier.</param>
        /// <returns>The TableIdentity representing the custom data.</returns>
        public virtual TableIdentity DeserializeCustomTableIdentity(XmlElement tableElement)
        {
            Log.WarnFormat("Trying to DeserializeCustomTableIdentity for {0}, but the Adapter has not implemented a deserialize method. This typically happens when opening a file saved in a newer version.",
                DisplayName);
            return null;
        }

        /// <summary>
        /// Gets legacy named parameters.
        /// </summary>
        /// <param name="adapterDataSchema">The adapter data schema.</param>
        /// <returns>A collection of named parameters.</returns>
        public virtual IReadOnlyCollection<NamedValues> GetLegacyNamedParameters(AdapterDataSchema adapterDataSchema)
            => Array.Empty<NamedValues>();

        /// <summary>
        /// Determines whether the driver needed to access the data source is available.
        /// </summary>
        internal DriverAvailability GetDriverAvailability()
        {
            // Any exception from the subclass check is logged at debug level and reported as
            // Unavailable, never rethrown.
            Log.DebugFormat("Checking driver availability for adapter factory '{0}'.", TypeId.Name);
            try
            {
                // Reading the Lazy value again after a failure rethrows the cached exception,
                // giving Unavailable again.
                var driverAvailability = this.driverAvailabilityCore.Value;
                Log.DebugFormat("The driver availability for '{0}' is '{1}'.", TypeId.Name, driverAvailability);
                return driverAvailability;
            }
            catch (Exception exception)
            {
                Log.Debug("Failed to check for driver availability.", exception);
            }
            return DriverAvailability.Unavailable;
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <param name="type">The type of object that will have the icon.</param>
        /// <param name="iconName">The name of icon.</param>
        /// <returns>A string containing the SVG icon.</returns>
        internal static string GetIcon(Type type, string iconName)
        {
            // Icons are looked up in the assembly of the given type, so a subclass in another
            // assembly finds its own.
            var assembly = type.Assembly;
            var assemblyName = assembly.GetName().Name;
            // Resource name is the assembly simple name plus the file name, for example
            // "My.Adapter" and "icon16x16.svg" give "My.Adapter.icon16x16.svg".
            var resourceName = assemblyName + "." + iconName;
            try
            {
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    // A missing resource gives null rather than an exception, which leaves that
                    // icon unset.
                    if (stream == null)
                    {
                        return null;
                    }
                    using (var sr = new StreamReader(stream))
                    {
                        // StreamReader uses UTF-8 unless a byte order mark says otherwise.
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (IOException)
            {
                //Ignore
            }
            return null;
        }

        /// <summary>
        /// When implemented, processes the specified <see cref="DataAdapterBuilder"/> into a view model that users can edit and save.
        /// </summary>
        /// <param name="executionContext">An interface providing internal application context.</param>
        /// <param name="credentialSettings">The settings.</param>
        /// <param name="builder">The <see cref="DataAdapterBuilder"/>.</param>
        /// <returns>An instance of <see cref="DataAdapterViewModel"/>.</returns>
        protected abstract DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder);

        /// <summary>
        /// When implemented, returns the availability of the driver required to access the data source.
        /// </summary>
        /// <returns>The driver availability.</returns>
        protected virtual DriverAvailability DriverAvailabilityCore => DriverAvailability.Installed;

        /// <summary>
        /// When implemented, returns a message that explains why the adapter is unavailable for this subscription.
        /// </summary>
        /// <returns>The message.</returns>
        protected virtual string UnavailableMessageCore => null;

        /// <summary>
        /// When implemented, determines whether the factory supports Web UI instances.
        /// </summary>
        /// <returns><c>true</c> if the factory supports Web UI instances; otherwise <c>false</c> .</returns>
        protected virtual bool SupportsWebUICore => false;

        /// <summary>
        /// When implemented, returns the classification for the adapter factory.
        /// </summary>
        protected virtual DataAdapterFactoryKind AdapterFactoryKindCore => DataAdapterFactoryKind.Relational;

        /// <summary>
        /// When implemented, returns resources that are used when displaying the data adapter factory.
        /// </summary>
        protected virtual DataAdapterFactoryResources AdapterFactoryResourcesCore =>
            new DataAdapterFactoryResourcesBuilder().Build();

        /// <summary>
        /// When implemented, returns collection of aliases that are used when displaying the data adapter.
        /// </summary>
        protected virtual DataAdapterAliases AdapterAliasesCore =>
            new DataAdapterAliasesBuilder().Build();

        /// <summary>
        /// When implemented, creates a new data adapter builder.
        /// </summary>
        protected abstract DataAdapterBuilder CreateDataAdapterBuilderCore();
    }
}
