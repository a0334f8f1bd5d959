/*
 * Declares the two licensed functions that the add-in pairs with the Spark SQL and SnappyData
 * adapter factories. They are nested under the inherited connector function set.
 */
using Elteno.Dxp.Data.Adapters.SparkSql.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
    internal sealed class SparkSqlLicensedFunction : Connectors
    {
        public sealed class Functions : Connectors.Functions
        {
            /// <summary>
            /// These static readonly fields are created once, when Functions is first initialized.
            /// Each is built from an identifier string and a feature name read from AddInResources.
            /// </summary>
            public static readonly LicensedFunction SparkSqlConnector = CreateLicensedFunction("SparkSqlClientConnector", AddInResources.LicenseFeatureNameSparkSqlClientConnector);
            public static readonly LicensedFunction SnappyDataConnector = CreateLicensedFunction("SnappyDataClientConnector", AddInResources.LicenseFeatureNameSnappyDataClientConnector);
        }
    }
}
