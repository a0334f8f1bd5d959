/*
 * Registers a Teradata adapter factory when the add-in registers its data adapters, tied to one
 * licensed function.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
    internal class TeradataAdapterAddIn : AddIn
    {

        protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
        {
            // Keeps any adapters registered by the base add-in.
            base.RegisterDataAdapters(registrar);

            registrar.Register(new TeradataAdapterFactory(), new LicensedFunction[] { TeradataLicensedFunction.Functions.TeradataConnector });
        }
    }
}
