using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.LiveApps.Properties;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    /// <summary>
    /// Represents the AddIn class for the LiveApps extension.
    /// </summary>
    class LiveAppsAddIn : AddIn
    {
        /// <summary>
        /// Register the Data Adapter(s).
        /// </summary>
        /// <param name="registrar"></param>
        protected override void RegisterDataAdapters(AddIn.DataAdapterRegistrar registrar)
        {
            // The base registration runs first so that adapters registered by the base add-in are
            // kept alongside this one.
            base.RegisterDataAdapters(registrar);
            // The factory is tied to the licensed function, so the connector is reachable only to
            // users holding that feature.
            registrar.Register(
                new LiveAppsAdapterFactory(),
                LiveAppsLicensedFunction.Functions.LiveAppsConnector);
        }
    }
}
