/*
 * Declares the licensed function that gates the Snowflake connector, identified by a fixed key and
 * labelled with the adapter's name resource, within the shared connector license functions.
 */
using Elteno.Dxp.Data.Adapters.Snowflake.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.Snowflake {
    internal sealed class SnowflakeLicensedFunction : Connectors {
        
        public sealed class Functions : Connectors.Functions {
            
            public static readonly LicensedFunction SnowflakeConnector = CreateLicensedFunction("SnowflakeConnector", Resources.AdapterName);
        }
    }
}
