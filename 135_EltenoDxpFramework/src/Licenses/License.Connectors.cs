/*
 * Abstract base license for connectors; all derived connector licenses share one license id and
 * localized name.
 */
using System;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Licenses
{
	[DataAccessApi][ApiExtendable]
	public abstract class Connectors : License.License
	{
		private const string LicenseId = "Elteno.Dxp.Connectors";
		private static readonly string LicenseName = Resources.LicenseNameConnectors;
		
		[DoNotUseOutsideAssembly]
		internal static string ConnectorsLicenseId => LicenseId;

		protected Connectors() :
			base(LicenseId, LicenseName, string.Empty)
		{
		}

		[DataAccessApi]
		[Obsolete("This method is no longer called by Elteno.")]
		public override int Compare(LicensedFunction lf1, LicensedFunction lf2)
		{
			// Orders functions by display name using the current culture's rules.
			return string.Compare(lf1.Name, lf2.Name, StringComparison.CurrentCulture);
		}

		[DataAccessApi][ApiExtendable]
		public new abstract class Functions : License.License.Functions
		{
			/// <summary>
			/// Derived connector function classes create functions through this helper. It builds
			/// the description by formatting a resource text with the function name and binds the
			/// function to the connectors license.
			/// </summary>
			[DataAccessApi]
			protected static LicensedFunction CreateLicensedFunction(string id, string name)
			{
				return CreateLicensedFunction(id, name, Localization.Format(Resources.LicenseFeatureConnectorsDescription, name), LicenseId, LicenseName);
			}
		}
	}
}
