/*
 * Declares the licensed function under which the add-in registers the Oracle adapter factory,
 * nesting it in a Functions class that extends the inherited connector set.
 */
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
	internal class OracleLicensedFunction : Connectors
	{
		/// <summary>
		/// Known Licensed Functions belonging to this assembly.
		/// </summary>
		public new sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Static readonly, so it is created once, when the class is first initialized.
			/// </summary>
			public static readonly LicensedFunction OracleConnector = CreateLicensedFunction("oracleClientConnector", Elteno.Dxp.Data.Adapters.Oracle.Properties.AddInResources.LicenseFeatureNameOracleClientConnector);

		}
	}
}
