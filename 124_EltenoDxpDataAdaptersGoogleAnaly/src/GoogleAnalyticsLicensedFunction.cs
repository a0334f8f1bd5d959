using Elteno.Dxp.Data.Adapters.GoogleAnalytics.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using static Elteno.Dxp.Framework.Licenses.Connectors.Functions;

namespace Elteno.Dxp.Data.Adapters.GoogleAnalytics
{
    /// <summary>
    /// Functions in this class correspond to licensed functions and are registered using AddIn.RegisterDataAdapters method.
    /// </summary>
    sealed class GoogleAnalyticsLicensedFunction : Connectors
    {
        /// <summary>
        /// Derives from the framework's Functions class so CreateLicensedFunction can be called
        /// here.
        /// </summary>
        public sealed class Functions : global::Elteno.Dxp.Framework.Licenses.Connectors.Functions
        {
            /// <summary>
            /// The identifier string is the key the license system matches against, so renaming it
            /// would stop licensed users from getting the connector.
            /// </summary>
            public static readonly LicensedFunction GoogleAnalyticsConnector
                = CreateLicensedFunction("googleGoogleAnalyticsClientConnector", AddInResources.LicenseFeatureNameGoogleAnalyticsClientConnector);
        }
    }
}
