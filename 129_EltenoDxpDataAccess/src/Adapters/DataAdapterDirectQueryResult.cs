/*
 * Abstract result returned by a direct query; Error wraps an adapter error as one such result.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    [DataAccessApi]
    public abstract class DataAdapterDirectQueryResult
    {
        /// <summary>
        /// Internal, so only this assembly can derive result types.
        /// </summary>
        internal DataAdapterDirectQueryResult()
        {
        }
        
        public static DataAdapterDirectQueryResult Error(DataAdapterMethodError adapterError)
        {
            return new DirectQueryErrorResult(adapterError);
        }
    }
}
