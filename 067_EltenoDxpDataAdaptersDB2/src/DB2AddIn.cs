/*
 * Registers the DB2 data adapter factory with the add-in's registrar, after any adapters the base
 * add-in registers.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.DB2.Properties;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.Adapters.DB2
{
    internal class DB2AddIn : AddIn
    {
        protected override void RegisterDataAdapters(AddIn.DataAdapterRegistrar registrar)
        {
            base.RegisterDataAdapters(registrar);
            // The factory is tied to the DB2 connector licensed function declared alongside.
            registrar.Register(new DB2AdapterFactory(), DB2LicensedFunction.Functions.DB2Connector);
        }
    }
}
