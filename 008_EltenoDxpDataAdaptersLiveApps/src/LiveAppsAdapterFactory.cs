using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Rest;
using Elteno.Dxp.Data.Adapters.LiveApps.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// The factory class for the Live App adapter.
    /// </summary>
    // ReSharper disable once UnusedType.Global
    internal sealed class LiveAppsAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// The unique ID for the Live Apps adapter.
        /// </summary>
        public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier(
            "Elteno.LiveAppsAdapter");

        /// <summary>
        /// Create the factory which spawns adapters for reading from Live Apps.
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        public LiveAppsAdapterFactory()
            : base(TypeIdSingleton, Resources.AdapterName)
        {
        }

        /// <summary>
        /// Description of the adapter.
        /// </summary>
        protected override DataAdapterFactoryResources AdapterFactoryResourcesCore
        {
            // A new resources object is built on every read of the property; nothing here caches
            // it.
            get
            {
                // @formatter:off
                return
                    new DataAdapterFactoryResourcesBuilder()
                        .Description(Resources.AdapterDescription)
                        .DetailedDescription(Resources.AdapterTooltip)
                        .Build();
                // @formatter:on
            }
        }

        /// <summary>
        /// Availability of the drivers. As Json and Rest calls are native Elteno functions, no external
        /// drivers are required for the Live Apps Adapter.
        /// </summary>
        protected override DriverAvailability DriverAvailabilityCore => DriverAvailability.Installed;

        /// <summary>
        /// Create an adapter with the settings specified in the xml element. These settings are those persisted by Elteno
        /// using <see cref="DataAdapter.WriteToXml(XmlWriter)"/> previously.
        /// The element is guaranteed to specify the type of the adapter, but may be absent any number of other required
        /// settings.
        /// </summary>
        /// <param name="adapterElement">the settings to restore</param>
        /// <returns>the fully restored adapter</returns>
        public override DataAdapter Create(XmlElement adapterElement)
        {
            // The element may lack settings other than the type, so any handling of absent values
            // is left to the adapter constructor.
            return new LiveAppsAdapter(adapterElement);
        }

        /// <summary>
        /// Deserialize <see cref="AdapterSchemaInfo"/> that sets up the tables and columns in the Live Apps adapter .
        /// </summary>
        /// <param name="adapterElement">Xml serialized instance previously serialized with
        /// <see cref="DataAdapter.WriteToXml(XmlWriter)"/>.</param>
        /// <returns>the deserialized schema info</returns>
        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            // Restoring the schema info validates every stored endpoint host and throws a
            // SerializationException when one does not match the configured base URL, so this call
            // can fail on persisted data.
            return new LiveAppsAdapterSchemaInfo(adapterElement);
        }

        /// <summary>
        /// Create the adapter builder which will manage creating the configuration dialog for the adapter.
        /// </summary>
        /// <returns>the adapter configuration builder</returns>
        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            // A fresh builder is returned on each call; the view model later casts the builder it
            // receives back to this type.
            return new LiveAppsAdapterBuilder();
        }

        /// <summary>
        /// Create the view model used when creating and editing the adapter.
        /// </summary>
        /// <param name="executionContext">Information about the current environment and execution.</param>
        /// <param name="credentialSettings">Information about the credentials that are stored on the adapter</param>
        /// <param name="builder">Reference to the adapter to access the other settings</param>
        /// <returns>The created view model</returns>
        [SuppressMessage("ReSharper", "ParameterHidesMember", Justification = "Required by API"),
        // ReSharper disable once MethodOverloadWithOptionalParameter
        SuppressMessage("ReSharper", "RedundantArgumentDefaultValue", Justification = "Required by API")]
        protected override DataAdapterViewModel CreateViewModelCore(
            IDataAdapterExecutionContext executionContext,
            CredentialsViewModel credentialSettings,
            DataAdapterBuilder builder)
        {
            // The cast throws InvalidCastException if the framework passes a builder not created
            // by CreateDataAdapterBuilderCore.
            return new LiveAppsAdapterViewModel(executionContext, credentialSettings, (LiveAppsAdapterBuilder)builder);
        }
    }
}
