/*
 * Declares the licensed function for the LiveApps connector, built once in a static field from a
 * fixed key and a feature name taken from resources.
 */
using Elteno.Dxp.Data.Adapters.LiveApps.Properties;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    internal sealed class LiveAppsLicensedFunction : Connectors
    {
        public sealed class Functions : Connectors.Functions
        {
            public Functions() { }

            /// <summary>
            /// The add-in passes this value when registering the LiveApps adapter factory, which
            /// ties that adapter to this licensed function.
            /// </summary>
            public static readonly Framework.License.LicensedFunction LiveAppsConnector =
                CreateLicensedFunction("liveAppsConnector", AddInResources.LicenseFeatureNameLiveAppsClientConnector);
        }
    }
}
