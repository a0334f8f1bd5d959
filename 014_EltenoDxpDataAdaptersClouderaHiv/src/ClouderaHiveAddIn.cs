/*
 * Defines a licensed function for the Cloudera Hive client connector and, when the add-in
 * registers its data adapters, registers a Hive adapter factory under that function.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Data.Adapters.ClouderaHive.Properties;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive
{
    sealed class ClouderaHiveLicensedFunction : Connectors
    {
        public sealed class Functions : Connectors.Functions
        {
            /// <summary>
            /// Built once when the nested type is initialised, so every registration passes this
            /// same instance.
            /// </summary>
            public static readonly Framework.License.LicensedFunction ClouderaHiveConnector = CreateLicensedFunction("clouderaHiveClientConnector", AddInResources.LicenseFeatureNameClouderaHiveClientConnector);
        }
    }

    class ClouderaHiveAddIn : AddIn
    {
        #region AddIn

        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            base.RegisterDataAdapters(registrar);
            // The factory is registered together with the licensed function defined above.
            registrar.Register(new ClouderaHiveAdapterFactory(), ClouderaHiveLicensedFunction.Functions.ClouderaHiveConnector);
        }

        #endregion
    }
}
