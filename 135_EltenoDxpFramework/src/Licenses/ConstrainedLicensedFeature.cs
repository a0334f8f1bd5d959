using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Logging;

namespace Elteno.Dxp.Framework.Licenses
	{
	/// <summary>
	/// The ConstrainedLicensedFeature class is used to enforce additional constraints
	/// on top of a license feature.  For example two mutually exclusive column selectors, might
	/// be enforced with the class by wrapping on of the column selectors in a constrained
	/// licensed feature and having the condition based on whether a second license is 
	/// enabled or disabled.
	/// </summary>
	internal class ConstrainedLicensedFeature : ILicensedFeature
		{
		private readonly ILicensedFeature licensedFeature;
		private readonly bool isEnabled;

		/// <summary>
		/// This will create a constrained licensed feature wrapping
		/// an existing licensed feature.
		/// </summary>
		/// <param name="licensedFeature">The licensedFeature trying to be wrapped</param>
		/// <param name="isEnabled">True to additionally enable it, false ti additionally keep it disabled.</param>
		public ConstrainedLicensedFeature(ILicensedFeature licensedFeature, bool isEnabled)
			{
			this.licensedFeature = licensedFeature;
			this.isEnabled = isEnabled;
			}

		/// <summary>
		/// Returns the wrapped licensedFeature.ToString()
		/// </summary>
		public override string ToString()
			{
			return licensedFeature.ToString();
			}

		#region ILicensedFeature Members

		/// <summary>
		/// The license manager is ignored: the fixed flag from the constructor decides, not the
		/// wrapped feature's own state.
		/// </summary>
		bool ILicensedFeature.IsEnabled(LicenseManager licenseManager)
			{
			return isEnabled;
			}

		string ILicensedFeature.GetDisplayString(LicenseManager licenseManager)
			{
			// Only the display text is delegated to the wrapped feature.
			return licensedFeature.GetDisplayString(licenseManager);
			}

		void ILicensedFeature.LogUsage(params SupplementaryInfo[] supplementaryInfo)
			{
			licensedFeature.LogUsage(supplementaryInfo);
			}

		void ILicensedFeature.LogSupplementaryUsage(params SupplementaryInfo[] info)
			{
			licensedFeature.LogSupplementaryUsage(info);
			}

		#endregion
		}
	}
