/*
 * Bundles what a wrapped adapter call needs: a logger, an optional native query text, a
 * cancellation token and the compiler-filled caller name. The handler uses a non-null query text
 * to choose a query error over a method error.
 */
using System.Runtime.CompilerServices;
using System.Threading;

using log4net;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    internal sealed class MethodContext
    {
        public MethodContext(ILog logger, string nativeQuery = null, CancellationToken? cancellationToken = null, [CallerMemberName] string methodName = null)
        {
            Logger = logger;
            NativeQuery = nativeQuery;
            // A missing token becomes CancellationToken.None, so later code can pass it on without
            // checking.
            CancellationToken = cancellationToken ?? CancellationToken.None;
            Robustness.ValidateArgumentNotNull(nameof(methodName), methodName);
            MethodName = methodName;
        }

        public ILog Logger { get; }

        public CancellationToken CancellationToken { get; }

        public string NativeQuery { get; }

        public string MethodName { get; }
    }
}
