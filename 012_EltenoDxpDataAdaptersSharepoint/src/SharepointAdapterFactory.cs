/*
 * Registers the SharePoint data adapter with the host framework. A factory with a fixed type
 * identifier and localized name hands out the adapter, its schema info read from XML, a builder
 * and a view model. The view model step casts the builder it receives to SharepointAdapterBuilder,
 * so that builder must come from this factory's CreateDataAdapterBuilderCore.
 */
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Sharepoint.Properties;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
	internal sealed class SharepointAdapterFactory : DataAdapterFactory
	{
		/// <summary>
		/// One shared identifier instance, passed to the base constructor so every factory instance
		/// reports the same type id.
		/// </summary>
		public static readonly DataAdapterTypeIdentifier TypeIdSingleton = new DataAdapterTypeIdentifier("Elteno.SharepointAdapter");

		public SharepointAdapterFactory() : base(TypeIdSingleton, Resources.AdapterName)
		{
		}

		protected override DataAdapterFactoryResources AdapterFactoryResourcesCore
		{
			get
			{
				return new DataAdapterFactoryResourcesBuilder()
					.Description(Resources.AdapterDescription)
					.DetailedDescription(Resources.AdapterTooltip)
					.Build();
			}
		}

		protected override DriverAvailability DriverAvailabilityCore
		{
			// Reports the driver as installed with no check, since nothing is looked up here.
			get { return DriverAvailability.Installed; }
		}

		public override AdapterSchemaInfo DeserializeCustomAdapterInfo(XmlElement adapterElement)
		{
			return new SharepointAdapterSchemaInfo(adapterElement);
		}

		public override DataAdapter Create(XmlElement adapterElement)
		{
			return new SharepointAdapter(adapterElement);
		}

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new SharepointAdapterBuilder();
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext, CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			return new SharepointAdapterViewModel(executionContext, credentialSettings, (SharepointAdapterBuilder)builder);
		}
	}
}
