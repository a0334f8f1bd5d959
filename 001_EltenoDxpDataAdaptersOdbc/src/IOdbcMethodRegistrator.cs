namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Methods to register an ODBC data adapter with extended ODBC methods
    /// </summary>
    internal interface IOdbcMethodRegistrator {
        /// <summary>
        /// Registers adapter methods to an ODBC data adapter
        /// </summary>
        /// <param name="registrar">The method registrar</param>
        void RegisterMethods(OdbcDataAdapterMethodRegistrar registrar);
    }
}
