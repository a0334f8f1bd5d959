/*
 * Registers BigQuery support with the host add-in. It adds a BigQuery adapter factory paired with
 * the connector licensed function, and it adds a BigQuery preferences type.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	internal class BigQueryAddIn : AddIn
	{
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			base.RegisterDataAdapters(registrar);
			// The array holds only the BigQuery connector function, which comes from
			// BigQueryLicensedFunction.
			registrar.Register(new BigQueryAdapterFactory(), new LicensedFunction[] { BigQueryLicensedFunction.Functions.BigQueryConnector });
		}

		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);
			registrar.Register<BigQueryPreferences>();
		}
	}
}
