/*
 * Declares the Teiid connector licensed function used in the adapter registration, nested under
 * the host's connector functions.
 */
namespace Elteno.Dxp.Data.Adapters.Teiid
{
    using Elteno.Dxp.Data.Adapters.Teiid.Properties;
    using Elteno.Dxp.Framework.License;
    using Elteno.Dxp.Framework.Licenses;

    internal sealed class TeiidLicensedFunction : Connectors
    {
        public sealed class Functions : Connectors.Functions
        {
            /// <summary>
            /// The feature name comes from the add-in's resources.
            /// </summary>
            public static readonly LicensedFunction TeiidConnector = CreateLicensedFunction("teiidClientConnector", AddInResources.LicenseFeatureNameTeiidClientConnector);
        }
    }
}
