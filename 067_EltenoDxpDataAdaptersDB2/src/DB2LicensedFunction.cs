/*
 * Declares the licensed function that gates the DB2 connector, extending the shared connector
 * function set.
 */
using Elteno.Dxp.Data.Adapters.DB2.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.DB2
{
    internal sealed class DB2LicensedFunction : Connectors
    {
        public sealed new class Functions : Connectors.Functions
        {
            /// <summary>
            /// Created once when the type initializes, from a fixed key and a feature name held in
            /// resources.
            /// </summary>
            public static readonly LicensedFunction DB2Connector = CreateLicensedFunction("DB2Connector", AddInResources.LicenseFeatureNameDB2Connector);
        }
    }
}
