/*
 * Registers the SAP BW adapter with the data access framework. It builds adapters from XML,
 * restores saved SapBwMetadata, reports driver availability taken from SapBwAdapter, and creates
 * the builder and view model used to edit a connection. The static TypeIdSingleton identifies the
 * adapter type and is handed to the base constructor; static initializers run before any instance
 * constructor, so it is set by then.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Factory class that creates an instance the SAP BW data adapter class.
    /// </summary>
    internal sealed class SapBwAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// Creates a new instance of the <c>SapBwAdapterFactory</c> class.
        /// </summary>
        public SapBwAdapterFactory()
            : base(TypeIdSingleton, Resources.AdapterName)
        { }


        /// <see cref="DataAdapterFactory.AdapterAliasesCore"/>
        protected override DataAdapterAliases AdapterAliasesCore
        {
            get
            {
                // The SVG icon is read from embedded resources each time this property is read,
                // and the "SapBw4Hana" alias is offered with it.
                string sapBw4HanaIcon32X32 = EmbeddedResourceReader.ReadResource(typeof(SapBwAdapterFactory), "sapBw4HanaIcon32x32.svg");
                return new DataAdapterAliasesBuilder()
                       .Add("SapBw4Hana", Resources.SapBw4HanaAlias)
                       .SvgIcon(sapBw4HanaIcon32X32)
                       .Build();
            }
        }

        /// <see cref="DataAdapterFactory.AdapterFactoryKindCore"/>
        protected override DataAdapterFactoryKind AdapterFactoryKindCore
        {
            get
            {
                return DataAdapterFactoryKind.Cube;
            }
        }

        /// <see cref="DataAdapterFactory.DriverAvailabilityCore"/>
        protected override DriverAvailability DriverAvailabilityCore
        {
            get
            {
                // Availability depends only on SapBwAdapter.IsAvailable, and the only two results
                // are Unavailable and Installed.
                if (!SapBwAdapter.IsAvailable) return DriverAvailability.Unavailable;
                return DriverAvailability.Installed;
            }
        }

        /// <see cref="DataAdapterFactory.UnavailableMessageCore"/>
        protected override string UnavailableMessageCore
        {
            get
            {
                return SapBwAdapter.UnavailableMessage;
            }
        }

        /// <see cref="DataAdapterFactory.Create(XmlElement)"/>
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new SapBwAdapter(adapterElement);
        }

        /// <see cref="DataAdapterFactory.DeserializeCustomAdapterInfo"/>
        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            // Restores the metadata type that the connection later casts schema info to.
            return new SapBwMetadata(adapterElement);
        }

        /// <see cref="DataAdapterFactory.GetLegacyNamedParameters"/>
        public override IReadOnlyCollection<NamedValues> GetLegacyNamedParameters(AdapterDataSchema adapterDataSchema)
        {
            // Only variables that have a selected value produce named parameters, and each
            // converts itself through ToNamedValues.
            var metadata = (SapBwMetadata)adapterDataSchema.AdapterSchemaInfo;

            return metadata.Variables.Values
                .Where(v => v.SelectedValue != null)
                .Select(variable => variable.SelectedValue.ToNamedValues(variable)).ToList();
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new SapBwAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(
            IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings,
            DataAdapterBuilder builder)
        {
            // The cast expects the builder made by CreateDataAdapterBuilderCore; any other builder
            // type throws InvalidCastException.
            return new SapBwAdapterViewModel(executionContext, credentialSettings, (SapBwAdapterBuilder)builder);
        }

        /// <summary>
        /// Returns the <c>DataAdapterTypeIdentifier</c> for the SAP BW adapter.
        /// </summary>
        public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.SapBwAdapter");
    }
}
