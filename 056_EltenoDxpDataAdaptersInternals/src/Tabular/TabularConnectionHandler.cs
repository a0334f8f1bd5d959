using System;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    internal abstract partial class TabularConnectionHandler<TNativeConnection, TNativeException> where TNativeConnection : IDisposable where TNativeException : Exception
    {
        public abstract DataAdapterMethodError CreateMethodError(TNativeException ex);

        public abstract DataAdapterMethodError CreateQueryError(TNativeException ex, string queryString);

        public abstract DataAdapterMethodError CreateConnectionError(TNativeException ex);

        protected abstract TNativeConnection OpenConnectionCore();

        /// <summary>
        /// Opens a fresh connection for each call and disposes it afterwards; func runs under the
        /// context's cancellation token.
        /// </summary>
        public DataAdapterMethodError ExecuteMethod<T>(MethodContext context, Func<TNativeConnection, T> func, out T result)
        {
            return ExecuteMethod(context, () =>
            {
                using TNativeConnection connection = OpenConnection();
                return CancellationHelper.Execute(context.CancellationToken, () => func(connection));
            }, out result);
        }
    }
}
