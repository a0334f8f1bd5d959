/*
 * Exposes a single factory that registers the Salesforce adapter under a fixed type identifier and
 * name resource, then supplies the objects built around it. It creates the adapter from an XML
 * element, a SalesforceAdapterBuilder, a view model that wraps that builder, and a web UI handler.
 * The builder and the view model must come from this factory together, because the view model step
 * casts the builder it is given.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;
using System.Xml;

namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    /// <summary>
    /// A data adapter factory class.
    /// </summary>
    internal class SalesforceAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// The data adapter type identifier.
        /// </summary>
        public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.SalesforceAdapter");

        /// <summary>
        /// Create a default instance.
        /// </summary>
        public SalesforceAdapterFactory()
            : base(TypeIdSingleton, Resources.AdapterName2)
        {
        }

        /// <inheritdoc />
        protected override DataAdapterFactoryKind AdapterFactoryKindCore
        {
            get { return DataAdapterFactoryKind.Custom; }
        }

        /// <inheritdoc />
        protected override bool SupportsWebUICore
        {
            get { return true; }
        }

        /// <inheritdoc />
        protected override DataAdapterFactoryResources AdapterFactoryResourcesCore
        {
            get
            {
                // A new resources object is built on every read, pairing the description string
                // with the tooltip used as the detailed description.
                return new DataAdapterFactoryResourcesBuilder()
                    .Description(Resources.AdapterDescription2).DetailedDescription(Resources.AdapterTooltip2)
                    .Build();
            }
        }

        public override WebUIHandler<DataAdapter> CreateWebUIHandler(IDataAdapterExecutionContext executionContext)
        {
            // The handler is given client settings created by the ClientSettingsService resolved
            // from the same execution context, so that service must be available there.
            return new Elteno.Dxp.Data.Adapters.Salesforce.Web2.SalesforceWebUIHandler(executionContext.GetService<ClientSettingsService>().Create(executionContext));
        }

        /// <inheritdoc />
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new SalesforceAdapter(adapterElement);
        }

        /// <inheritdoc />
        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            // Returning null means this adapter reads no custom schema info from the XML element.
            return null;
        }

        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new SalesforceAdapterBuilder();
        }

        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            // The cast expects the builder made by CreateDataAdapterBuilderCore; a builder of any
            // other type throws InvalidCastException here.
            return new SalesforceAdapterViewModel(executionContext, credentialSettings, (SalesforceAdapterBuilder)builder);
        }
    }
}
