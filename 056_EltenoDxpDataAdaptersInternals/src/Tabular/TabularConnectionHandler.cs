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

        /// <summary>
        /// Runs func and reports its failure as a method error: a native exception becomes the
        /// query error when the context names a native query and the method error otherwise, and
        /// a <see cref="DataAdapterMethodException"/> gives its own error. Returns null on success.
        /// </summary>
        public DataAdapterMethodError ExecuteMethod<T>(MethodContext context, Func<T> func, out T result)
        {
            context.Logger.DebugFormat("Enter {0}", context.MethodName);
            try
            {
                result = func();
                return null;
            }
            catch (DataAdapterMethodException ex)
            {
                context.Logger.Debug(context.MethodName + " failed.", ex);
                result = default;
                return ex.Error;
            }
            catch (TNativeException ex)
            {
                context.Logger.Debug(context.MethodName + " failed.", ex);
                result = default;
                return context.NativeQuery != null ? CreateQueryError(ex, context.NativeQuery) : CreateMethodError(ex);
            }
            finally
            {
                context.Logger.DebugFormat("Exit {0}", context.MethodName);
            }
        }

        /// <summary>
        /// Opens a connection; a native exception is thrown on as the connection error.
        /// </summary>
        public TNativeConnection OpenConnection()
        {
            try
            {
                return OpenConnectionCore();
            }
            catch (TNativeException ex)
            {
                throw new DataAdapterMethodException(CreateConnectionError(ex));
            }
        }
    }
}
