/*
 * Contract for rendering an SQL function call; the bool result reports whether it was written.
 */
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    internal interface IFunctionCallFormatter
    {
        bool TryFormat(SqlFunctionCall value, IQueryFormatAppender appender);
    }
}
