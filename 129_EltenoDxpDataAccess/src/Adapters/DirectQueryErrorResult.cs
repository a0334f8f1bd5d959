namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Wraps an adapter error so it can be returned where a direct query result is expected.
    /// </summary>
    internal sealed class DirectQueryErrorResult : DataAdapterDirectQueryResult
    {
        public DirectQueryErrorResult(DataAdapterError adapterError)
        {
            AdapterError = adapterError;
        }

        public DataAdapterError AdapterError { get; }
    }
}
