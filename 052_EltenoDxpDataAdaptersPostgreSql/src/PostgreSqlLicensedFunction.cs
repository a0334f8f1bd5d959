using Elteno.Dxp.Data.Adapters.PostgreSql.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.PostgreSql
{
	/// <summary>
	/// Elteno.Dxp.Data.PostgreSql licensed functions.
	/// </summary>
	internal sealed class PostgreSqlLicensedFunction : Connectors
	{
		/// <summary>
		/// Gets the licensed functions for the PostgreSQL connector.
		/// </summary>
		public sealed class Functions : Connectors.Functions
		{
			/// <summary>The PostgreSQL client connector feature</summary>
			public static readonly LicensedFunction PostgreSqlConnector = CreateLicensedFunction("postgreSqlClientConnector", AddInResources.LicenseFeatureNamePostgreSqlClientConnector);
		}
	}
}
