using System;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Loader;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.QueryExecution
{
    /// <summary>
    /// Wraps a streaming query result with caching support in a client side <see cref="DataAccessCache"/>.
    /// </summary>
    internal sealed class SharedStreamingQueryResult : StreamingQueryResult
    {
        /// <summary>
        /// Returns a flag indicating direct writing of results into the C++ session is supported.
        /// </summary>
        /// <param name="resultWriter"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool TryWriteResultDirect(QueryResultWriter2 resultWriter, CancellationToken cancellationToken, out DataAdapterMethodError error)
        {
            // Direct writing is whatever the wrapped result supports; the cached item is not
            // involved, so a direct write bypasses the shared cache.
            return originalResult.TryWriteResultDirect(resultWriter, cancellationToken, out error);
        }

        private readonly StreamingQueryResult originalResult;
        private readonly CxxSession cxxSession;
        private readonly DataAccessCacheItem sharedItem;

        /// <summary>
        /// Creates a cached result out of a streaming result.
        /// </summary>
        /// <param name="originalResult"></param>
        /// <param name="cxxSession"></param>
        public SharedStreamingQueryResult(StreamingQueryResult originalResult, CxxSession cxxSession)
        {
            // The wrapped result stays the source for plain and direct writes; this class only
            // adds the shared cache item around it.
            this.originalResult = originalResult;
            this.cxxSession = cxxSession;
            // Each wrapper gets a new unique key, so two wrappers never share one cache item even
            // for the same query.
            this.sharedItem = new DataAccessCacheItem(DataAccessManager.CreateUniqueKey());
        }

        /// <inheritdoc/>
        public DataAdapterMethodResult<DataAdapterQueryResultContent> GetQueryResult(Func<DataAdapterMethodResult<DataAdapterQueryResultContent>> computer)
        {
            // The computer delegate runs through the shared item with this session, so the result
            // can be reused from the cache.
            return sharedItem.GetQueryResult(cxxSession, computer);
        }

        /// <inheritdoc/>
        public override DataAdapterMethodError WriteResult(QueryResultWriter resultWriter, CancellationToken cancellationToken)
        {
            return originalResult.WriteResult(resultWriter, cancellationToken);
        }

        /// <inheritdoc/>
        protected override void ReleaseResources()
        {
            // Only the shared item is released here, using the session's column manager; the
            // wrapped result is not released by this method.
            sharedItem.ReleaseResources(cxxSession.ColumnManager);
        }
    }
}
