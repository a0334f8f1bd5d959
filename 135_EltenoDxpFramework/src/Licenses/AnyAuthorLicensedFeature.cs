using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Logging;

namespace Elteno.Dxp.Framework.Licenses
{
    /// <summary>
    /// The feature of authoring at all: enabled when any one authoring function of the
    /// <see cref="WebAuthor"/> license is enabled (see <see cref="WebAuthor.AnyEnabled"/>). It grants
    /// nothing by itself; usage is logged for the web author function.
    /// </summary>
    internal sealed class AnyAuthorLicensedFeature : ILicensedFeature
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        internal static readonly AnyAuthorLicensedFeature Instance = new AnyAuthorLicensedFeature();

        private AnyAuthorLicensedFeature()
        {
        }

        /// <summary>
        /// Tells whether any authoring function is enabled.
        /// </summary>
        public bool IsEnabled(LicenseManager licenseManager)
        {
            return WebAuthor.AnyEnabled(licenseManager);
        }

        bool ILicensedFeature.IsEnabled(LicenseManager licenseManager)
        {
            return IsEnabled(licenseManager);
        }

        string ILicensedFeature.GetDisplayString(LicenseManager licenseManager)
        {
            return ((ILicensedFeature)WebAuthor.Functions.WebAuthor).GetDisplayString(licenseManager);
        }

        void ILicensedFeature.LogUsage(params SupplementaryInfo[] supplementaryInfo)
        {
            ((ILicensedFeature)WebAuthor.Functions.WebAuthor).LogUsage(supplementaryInfo);
        }

        void ILicensedFeature.LogSupplementaryUsage(params SupplementaryInfo[] info)
        {
            ((ILicensedFeature)WebAuthor.Functions.WebAuthor).LogSupplementaryUsage(info);
        }
    }
}
