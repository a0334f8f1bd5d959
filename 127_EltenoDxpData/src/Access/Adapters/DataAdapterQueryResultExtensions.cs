/*
 * Converts in both directions between a method result and a direct-query result. A successful
 * result maps to a content result and a failed one to an error result, and the reverse does the
 * same.
 */
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal static class DataAdapterQueryResultExtensions
    {
        public static DataAdapterDirectQueryResult AsDirectQueryResult(this DataAdapterMethodResult<DataAdapterQueryResultContent> methodResult)
        {
            if (methodResult.Successful)
            {
                return new DirectQueryContentResult(methodResult.Content);
            }
            return new DirectQueryErrorResult(methodResult.Error);
        }

        public static DataAdapterMethodResult<DataAdapterQueryResultContent> ExtractMethodResult(this DataAdapterDirectQueryResult queryResult)
        {
            // Only the two known subclasses are handled. Any other subclass throws
            // InvalidOperation naming its type, and a null argument fails at GetType.
            var errorResult = queryResult as DirectQueryErrorResult;
            if (errorResult != null)
            {
                return new DataAdapterMethodResult<DataAdapterQueryResultContent>(errorResult.AdapterError);
            }

            var contentResult = queryResult as DirectQueryContentResult;
            if (contentResult != null)
            {
                return new DataAdapterMethodResult<DataAdapterQueryResultContent>(contentResult.Content);
            }

            throw ExceptionHelper.InvalidOperation("Unsupported result type: '{0}'.", queryResult.GetType().Name);
        }
    }
}
