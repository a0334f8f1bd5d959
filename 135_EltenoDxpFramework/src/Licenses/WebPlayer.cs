/*
 * Declares the web player license, with a fixed id and a name from Resources, and a nested
 * Functions class whose two LicensedFunction fields are built through a helper that tags each with
 * this license's id and name.
 */
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Framework.Licenses
{
    using Properties;

    internal class WebPlayer : License.License
    {
        private const string LicenseId = "Elteno.Dxp.WebPlayer";
        private static readonly string LicenseName = Resources.LicenseNameWebPlayer;

        public WebPlayer()
            : base(LicenseId, LicenseName, string.Empty)
        {
        }

        public new class Functions : License.License.Functions
        {
            /// <summary>
            /// Adds this license's LicenseId and LicenseName to the inherited five-argument
            /// overload, so both functions below belong to the web player license.
            /// </summary>
            private static LicensedFunction CreateLicensedFunction(string id, string name, string description)
            {
                return CreateLicensedFunction(id, name, description, LicenseId, LicenseName);
            }

            public static readonly LicensedFunction ExternalUpdate =
                CreateLicensedFunction(
                    "webPlayerExternalUpdate",
                    Resources.LicenseFeatureNameWebPlayerExternalUpdate,
                    Resources.LicenseFeatureNameWebPlayerExternalUpdateDescription);

            /// <summary>
            /// Unlike ExternalUpdate, its id and resource keys have no web-player prefix.
            /// </summary>
            public static readonly LicensedFunction FavoriteCounter =
                CreateLicensedFunction(
                    "favoriteCounter",
                    Resources.LicenseFeatureFavoritesCounter,
                    Resources.LicenseFeatureFavoritesCounterDescription);
        }
    }
}
