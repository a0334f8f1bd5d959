/*
 * A web-service query that keeps its observable result in its own typed field, besides passing it
 * to the base query.
 */
using DraraNor.LiveView.API.Impl;

namespace DraraNor.LiveView.API
{
    internal class ObservableWebServiceQuery : WebServiceQuery
    {
        internal ObservableQueryResult observableResult;

        public ObservableWebServiceQuery(LiveViewConnectionWebServiceImpl conn, QueryConfig cfg, short queryID, ObservableQueryResult result) : base(conn, cfg, queryID, result)
        {
            observableResult = result;
        }
    }
}
