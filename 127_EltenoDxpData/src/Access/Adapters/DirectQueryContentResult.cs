/*
 * Wraps a data adapter query result content object, exposed through Content, as a direct query
 * result.
 */
using Elteno.Dxp.Data.Access.QueryExecution;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal sealed class DirectQueryContentResult : DataAdapterDirectQueryResult
    {
        public DirectQueryContentResult(DataAdapterQueryResultContent content)
        {
            Content = content;
        }

        public DataAdapterQueryResultContent Content { get; }
    }
}
