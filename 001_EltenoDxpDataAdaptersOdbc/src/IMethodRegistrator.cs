using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Methods to register an ODBC data adapter with data adapter methods
    /// </summary>
    internal interface IMethodRegistrator {
        /// <summary>
        /// Registers adapter methods to an ODBC data adapter
        /// </summary>
        /// <param name="registrar">The method registrar</param>
        void RegisterMethods(DataAdapterMethodRegistrar registrar);
    }
}
