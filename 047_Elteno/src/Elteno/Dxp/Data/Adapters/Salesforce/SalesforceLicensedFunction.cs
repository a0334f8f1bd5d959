/*
 * Declares the licensed function that gates the Salesforce connector; the add-in registers the
 * Salesforce adapter factory under it.
 */
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
    internal sealed class SalesforceLicensedFunction : Connectors
    {
        /// <summary>
        /// The list of customized Salesforce functions.
        /// </summary>
        public sealed class Functions : Connectors.Functions
        {
            /// <summary>
            /// Built once when the type initializes, from the key "salesforceClientConnector" and a
            /// feature name read from the add-in's resources.
            /// </summary>
            public static readonly LicensedFunction SalesforceConnector =
                Functions.CreateLicensedFunction("salesforceClientConnector",
                                                 Properties.AddInResources.LicenseFeatureNameSalesforceClientConnector);
        }
    }
}
