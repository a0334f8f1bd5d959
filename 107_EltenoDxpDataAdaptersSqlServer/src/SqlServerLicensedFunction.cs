/*
 * Declares the licensed function for the SQL Server connector, nested in a Functions class derived
 * from the shared connector functions.
 */
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Data.Adapters.SqlServer.Properties;

namespace Elteno.Dxp.Data.Adapters.SqlServer 
{ 
	internal sealed class SqlServerLicensedFunction : Connectors
	{
		public sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Represents a SQL Server connector.
			/// </summary>
			public static readonly LicensedFunction SqlServerConnector = CreateLicensedFunction("sqlServerClientConnector", AddInResources.LicenseFeatureNameSqlServerClientConnector);
		}
	}
}
