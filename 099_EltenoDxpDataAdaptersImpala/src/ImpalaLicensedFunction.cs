/*
 * Declares the Impala connector licensed function, which the add-in passes alongside its adapter
 * factory at registration.
 */
using Elteno.Dxp.Data.Adapters.Impala.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.Impala
{
    using Connectors = Elteno.Dxp.Framework.Licenses.Connectors;

    internal sealed class ImpalaLicensedFunction : Connectors
    {
        public sealed class Functions : Connectors.Functions
        {
            /// <summary>
            /// Created once from a fixed identifier and a feature name read from the add-in
            /// resources.
            /// </summary>
            public static readonly LicensedFunction ImpalaConnector = CreateLicensedFunction("impalaClientConnector", AddInResources.LicenseFeatureNameImpalaClientConnector);
        }
    }

}
