/*
 * Pairs the query formatter, which turns an SqlQuery and its schema into SQL text, with the
 * appender contract that collects text and tree nodes.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal interface IQueryFormatAppender
    {
        void Append(string content);

        void Append(SqlTreeNode node);
    }

    internal interface IQueryFormatter
    {
        string FormatQuery(SqlQuery query, AdapterDataSchema schema);
    }
}
