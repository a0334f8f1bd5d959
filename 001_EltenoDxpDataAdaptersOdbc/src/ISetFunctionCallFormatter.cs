/*
 * Contract for rendering an SQL set function call; the bool result reports whether it was written.
 */
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    internal interface ISetFunctionCallFormatter
    {
        bool TryFormat(SqlSetFunctionCall value, IQueryFormatAppender appender);
    }
}
