using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.OData.Properties;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.OData
{
    // ReSharper disable once InconsistentNaming
    internal class ODataAdapterAddIn : AddIn
    {
        /// <summary>
        /// Registers the OData connector factory so the application offers OData web services as a
        /// data source.
        /// </summary>
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // Keeps any adapters the base add-in registers before adding this one.
            base.RegisterDataAdapters(registrar);
            // Ties the factory to the ODataConnector licensed function, so the connector needs
            // that licensed feature.
            registrar.Register(new ODataAdapterFactory(), ODataLicensedFunction.Functions.ODataConnector);
        }
    }

    #region ODataLicensedFunction

    /// <summary>
    /// Licensed functions for the OData adapter add-in.
    /// </summary>
    internal sealed class ODataLicensedFunction : Connectors
    {
        /// <summary>
        /// The client-side licensed function sub class holding instances of licensed functions.
        /// </summary>
        public sealed new class Functions : Connectors.Functions
        {
            /// <summary>
            /// Licensed functions for controlling whether use of the OData adapter is licensed in the client.
            /// </summary>
            public static readonly Framework.License.LicensedFunction ODataConnector =
                CreateLicensedFunction("ODataClientConnector", AddInResources.LicenseFeatureNameODataClientConnector);
        }
    }

    #endregion
}
