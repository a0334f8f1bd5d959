/*
 * Gives LicenseManager hand-built licence caches shaped like a server answer and checks which
 * functions and features it reports as enabled. Granted wraps the licences in a LicenseCache.
 * License builds one licence by id, optionally with hidden functions. The cases cover granted and
 * ungranted licences, hidden and locally disabled functions, the always-on and always-off
 * functions, an empty answer, and a desktop-only feature per client type.
 */
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Cache;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal.Utilities;
using Xunit;
using CacheLicense = Elteno.Dxp.Framework.License.Cache.License;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// The licence checks of <see cref="LicenseManager"/>: only what the server granted is enabled.
	/// </summary>
	public class LicenseTests
	{
		/// <summary>
		/// A licence cache as the server's answer gives it: the granted licences, each with its
		/// hidden functions.
		/// </summary>
		private static LicenseCache Granted(params CacheLicense[] licenses)
		{
			// With no arguments, params yields an empty array, so License is an empty array, not
			// null.
			return new LicenseCache { License = licenses };
		}

		private static CacheLicense License(string id, params string[] hiddenFunctionIds)
		{
			var license = new CacheLicense { Id = id };
			// HiddenFunctions is set only when ids are given; otherwise it keeps its default
			// value.
			if (hiddenFunctionIds.Length > 0)
				license.HiddenFunctions = System.Array.ConvertAll(hiddenFunctionIds, f => new Function(f));
			return license;
		}

		[Fact]
		public void FunctionOfALicenceTheServerDidNotGrantIsNotEnabled()
		{
			// Only the View licence is granted. Its OpenFile is enabled, while functions of the
			// EnterprisePlayer and Administrator licences and the SaveDxpFile feature are not.
			var licenseManager = new LicenseManager(Granted(License(View.InstanceId)), ClientType.DesktopClient);

			Assert.True(licenseManager.IsEnabled(View.Functions.OpenFile));
			Assert.False(licenseManager.IsEnabled(EnterprisePlayer.Functions.SaveDxpFile));
			Assert.False(licenseManager.IsEnabled(LicensedFeatures.SaveDxpFile));
			Assert.False(licenseManager.IsEnabled(Administrator.Functions.Administrate));
		}

		[Fact]
		public void HiddenDisabledAndAlwaysDisabledFunctionsAreNotEnabled()
		{
			var licenseManager = new LicenseManager(
				Granted(License(View.InstanceId, View.Functions.OpenFile.Id)), ClientType.DesktopClient);
			// Disable applies on top of the cache. OpenFile is hidden by the cache,
			// OpenFromLibrary is disabled here, and OpenLinkedData is untouched and stays enabled.
			licenseManager.Disable(View.Functions.OpenFromLibrary);

			Assert.False(licenseManager.IsEnabled(View.Functions.OpenFile));
			Assert.False(licenseManager.IsEnabled(View.Functions.OpenFromLibrary));
			Assert.True(licenseManager.IsEnabled(View.Functions.OpenLinkedData));
			// AlwaysDisabled and AlwaysEnabled keep their fixed answers whatever was granted.
			Assert.False(licenseManager.IsEnabled(Framework.License.License.Functions.AlwaysDisabled));
			Assert.True(licenseManager.IsEnabled(Framework.License.License.Functions.AlwaysEnabled));
		}

		[Fact]
		public void RefusedAnswerEnablesNothing()
		{
			// An empty cache acts as a refused answer: no licences, no valid signature and nothing
			// enabled.
			var licenseManager = new LicenseManager(Granted(), ClientType.DesktopClient);

			Assert.False(licenseManager.HasLicenses());
			Assert.False(licenseManager.ValidSignature);
			Assert.False(licenseManager.IsEnabled(View.Functions.OpenFile));
		}

		[Fact]
		public void DesktopOnlyFeatureIsNotEnabledInTheWebClient()
		{
			var granted = Granted(License(Professional.InstanceId));

			// The same Professional grant enables Lists for DesktopClient but not for Web.
			Assert.True(new LicenseManager(granted, ClientType.DesktopClient).IsEnabled(LicensedFeatures.Lists));
			Assert.False(new LicenseManager(granted, ClientType.Web).IsEnabled(LicensedFeatures.Lists));
		}
	}
}
