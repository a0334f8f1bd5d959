/*
 * Declares the licensed function that the Teradata adapter registration is tied to, extending the
 * shared connector functions.
 */
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Data.Adapters.Teradata.Properties;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
	internal sealed class TeradataLicensedFunction : Connectors
	{
		public sealed class Functions : Connectors.Functions
		{
			/// <summary>
			/// Created once, from a key and a feature name held in resources.
			/// </summary>
			public static readonly Elteno.Dxp.Framework.License.LicensedFunction TeradataConnector = CreateLicensedFunction("teradataClientConnector", AddInResources.LicenseFeatureNameTeradataClientConnector);
		}
	}
}
