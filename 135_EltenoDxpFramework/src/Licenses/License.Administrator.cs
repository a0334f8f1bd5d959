/*
 * Defines the administrator license under a fixed id and a localized name, with two licensed
 * functions bound to it.
 */
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.Licenses
{
	internal class Administrator : License.License
	{
		private static string LicenseId = "Elteno.Dxp.Administrator";
		private static string LicenseName = Resources.LicenseNameAdministration;

		public static string InstanceId => LicenseId;
		
		public Administrator() : base(LicenseId, LicenseName, string.Empty)
		{
		}
		
		/// <summary>
		/// Hides the base Functions class; the private helper attaches this license's id and name
		/// to each function it creates, here administrate and libraryAdministration.
		/// </summary>
		public new class Functions : License.License.Functions
		{
			private static LicensedFunction CreateLicensedFunction(string id, string name, string description)
			{
				return CreateLicensedFunction(id, name, description, LicenseId, LicenseName);
			}
			
			public static readonly LicensedFunction Administrate = CreateLicensedFunction(
				"administrate", Resources.LicenseFeatureNameAdministrationAdministration,
				Resources.LicenseFeatureNameAdministrationAdministrationDescription);

			public static readonly LicensedFunction LibraryAdministrator = CreateLicensedFunction(
				"libraryAdministration", Resources.LicenseFeatureNameAdministrationLibraryAdministration,
				Resources.LicenseFeatureNameAdministrationLibraryAdministrationDescription);
		}
	}
}
