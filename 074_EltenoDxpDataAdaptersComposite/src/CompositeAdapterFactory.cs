using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Composite.Properties;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    /// <summary>
    /// Makes Data Virtualization (Composite) adapters, their builders and dialog models.
    /// </summary>
    internal sealed class CompositeAdapterFactory : DataAdapterFactory
    {
        /// <summary>
        /// The type of the Data Virtualization (Composite) adapter.
        /// </summary>
        public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.CompositeAdapter");

        public CompositeAdapterFactory()
            : base(TypeIdSingleton, Resources.AdapterName)
        {
        }

        /// <inheritdoc />
        protected override DataAdapterFactoryKind AdapterFactoryKindCore => DataAdapterFactoryKind.Relational;

        /// <inheritdoc />
        public override DataAdapter Create(XmlElement adapterElement)
        {
            return new CompositeAdapter(adapterElement);
        }

        /// <inheritdoc />
        public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
        {
            return new CompositeAdapterSchemaInfo(adapterElement);
        }

        /// <inheritdoc />
        protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
        {
            return new CompositeAdapterBuilder();
        }

        /// <inheritdoc />
        protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
        {
            return new CompositeAdapterViewModel(executionContext, credentialSettings, (CompositeAdapterBuilder)builder);
        }
    }
}
