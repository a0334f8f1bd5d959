using Elteno.Dxp.Data.Adapters.GA4.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.GA4 {

    /// <summary>
    /// Contains the licensed functions supported by this connector.
    /// </summary>
    internal sealed class GA4LicensedFunction : Connectors {

        /// <summary>
        /// Contains all of the licensed functions that will be registered with the license manager
        /// and will be available in Elteno.
        /// </summary>
        public sealed class Functions : Connectors.Functions {

            /// <summary>
            /// A licensed function indicating that the adapter has been licensed for use.
            /// </summary>
            public static readonly LicensedFunction GA4Connector = CreateLicensedFunction("googleGA4ClientConnector", Resources.AdapterName);
        }
    }
}
