/*
 * Contract for rendering an SQL cast expression as query text through a format appender.
 */
using Elteno.Dxp.Data.Access.Query;


namespace Elteno.Dxp.Data.Adapters.Odbc {
    internal interface ICastFormatter {
        void Format(SqlCastExpression castExpression, IQueryFormatAppender formatter);
    }
}
