/*
 * Registers the Impala adapter factory with the data adapter registrar, paired with the Impala
 * connector licensed function.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Impala.Properties;

namespace Elteno.Dxp.Data.Adapters.Impala
{
    internal class ImpalaAdapterAddIn : AddIn
    {
        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // Base registration runs first so adapters the base add-in registers are kept.
            base.RegisterDataAdapters(registrar);

            registrar.Register(new ImpalaAdapterFactory(),
                ImpalaLicensedFunction.Functions.ImpalaConnector);
        }
    }
}
