/*
 * Registers an Essbase adapter factory with the data adapter registrar, pairing it with one
 * licensed function built from the key "essbaseConnector" and a resource-provided feature name.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Essbase.Properties;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	internal class EssbaseAdapterAddIn : AddIn
	{
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			base.RegisterDataAdapters(registrar);
			registrar.Register(new EssbaseAdapterFactory(), new LicensedFunction[] { EssbaseAdapterLicensedFunction.Functions.EssbaseConnector });
		}
	}

	internal class EssbaseAdapterLicensedFunction : Connectors
	{
		public sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Being static readonly, this licensed function is created once per type
			/// initialization and shared by every registration that references it.
			/// </summary>
			public static readonly LicensedFunction EssbaseConnector = CreateLicensedFunction("essbaseConnector", AddInResources.LicenseFeatureNameEssbaseClientConnector);
		}
	}
}
