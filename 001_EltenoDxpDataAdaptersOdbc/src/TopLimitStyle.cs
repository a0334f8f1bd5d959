/*
 * Lists the row-limit syntax styles; None is first and therefore the default value.
 */
namespace Elteno.Dxp.Data.Adapters.Odbc {
    internal enum TopLimitStyle {
        None,
        Top,
        Limit
    }
}
