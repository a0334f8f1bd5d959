/*
 * Registers a PivotalHd adapter factory with the data adapter registrar, paired with a licensed
 * function that is built from a feature name in the add-in resources.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.PivotalHd.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.PivotalHd
{
	internal class PivotalHdAddIn : Application.Extension.AddIn
	{
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			// Calls the base first so its registrations are kept before this adapter is added.
			base.RegisterDataAdapters(registrar);
			registrar.Register(new PivotalHdAdapterFactory(), PivotalHdLicensedFunction.Functions.PivotalHdConnector);
		}
	}

	internal sealed class PivotalHdLicensedFunction : Connectors
	{
		public sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Static readonly, so every registration passes this same instance.
			/// </summary>
			public static readonly LicensedFunction PivotalHdConnector = CreateLicensedFunction("PivotalHdConnector", AddInResources.LicenseFeatureNamePivotalHdConnector);
		}
	}
}
