/*
 * Registers the Teiid data adapter with the host when the add-in is asked for its data adapters.
 */
namespace Elteno.Dxp.Data.Adapters.Teiid
{
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Framework.License;
    using Elteno.Dxp.Framework.Licenses;

    internal class TeiidAdapterAddIn : AddIn
    {
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // Associates the new factory with the one licensed function, the Teiid connector.
            registrar.Register(new TeiidAdapterFactory(), new LicensedFunction[] { TeiidLicensedFunction.Functions.TeiidConnector });
        }
    }
}
