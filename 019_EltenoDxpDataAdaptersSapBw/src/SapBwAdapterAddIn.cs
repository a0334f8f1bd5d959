/*
 * Registers the SAP BW data adapter factory, bound to a licensed function, and the SAP BW
 * preference type when the add-in's registration hooks run.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.SapBw;

internal class SapBwAdapterAddIn : AddIn
{
  protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
  {
    // Calling the base first keeps whatever adapters the base add-in registers alongside this one.
    base.RegisterDataAdapters(registrar);

    // The data adapter requires a license
    registrar.Register(new SapBwAdapterFactory(), SapBwAdapterLicensedFunction.Functions.SapBwConnector);
  }

  protected override void RegisterPreferences(PreferenceRegistrar registrar)
  {
    base.RegisterPreferences(registrar);
    registrar.Register<SapBwPreferences>();
  }
}
