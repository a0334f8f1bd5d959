/*
 * Defines the BigQuery connector licensed function, which the add-in passes in when it registers
 * its adapter factory.
 */
using Elteno.Dxp.Data.Adapters.BigQuery.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.BigQuery
{
	internal sealed class BigQueryLicensedFunction : Connectors
	{
		public sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Static readonly, so one instance is built when the type initializes and every
			/// reference shares it.
			/// </summary>
			public static readonly LicensedFunction BigQueryConnector =
				CreateLicensedFunction("googleBigQueryClientConnector",
					AddInResources.LicenseFeatureNameBigQueryClientConnector);
		}
	}
}
