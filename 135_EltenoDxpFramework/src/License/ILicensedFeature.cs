/*
 * Licensed feature: an enabled check and display text against a LicenseManager, and usage logging
 * with any number of supplementary infos.
 */
using Elteno.Dxp.Framework.License.Logging;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.License
{
	interface ILicensedFeature
	{
		[DoNotUseOutsideAssembly]
		bool IsEnabled(LicenseManager licenseManager);

		string GetDisplayString(LicenseManager licenseManager);

		void LogUsage(
			params SupplementaryInfo[] supplementaryInfo);

		void LogSupplementaryUsage(
			params SupplementaryInfo[] info);
	}
}
