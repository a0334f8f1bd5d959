/*
 * Lists the ways a connection can be specified, with None as the zero default.
 */
namespace Elteno.Dxp.Data.Adapters.Odbc {
    internal enum InputMode {
        None = 0,
        DSN,
        DriverDialog,
        ConnectionString
    }
}
