using Elteno.Dxp.Data.Adapters.MySql.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.MySql
{
	/// <summary>
	/// Defines <see cref="LicensedFunction">License functionalities</see> for the MySQL extension.
	/// </summary>
	sealed class MySqlLicensedFunction : Connectors
	{
		#region Functions nested class
		/// <summary>
		/// Defines <see cref="LicensedFunction">License functionalities</see> for the MySQL extension.
		/// </summary>
		public new sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Represents the licensed extension MySQL Connector.
			/// </summary>
			public static readonly LicensedFunction MySqlConnector =
					CreateLicensedFunction("mySqlClientConnector", AddInResources.LicenseFeatureNameMySqlClientConnector);
		}
		#endregion
	}
}
