/*
 * Web-service query that keeps its result typed as EventBasedQueryResult; the same object is also
 * passed to the base constructor.
 */
using DraraNor.LiveView.API.Impl;

namespace DraraNor.LiveView.API
{
    class EventBasedWebServiceQuery : WebServiceQuery
    {
        internal EventBasedQueryResult eventBasedResult;
        public EventBasedWebServiceQuery(LiveViewConnectionWebServiceImpl conn, QueryConfig cfg, short queryID, EventBasedQueryResult result) : base(conn, cfg, queryID, result)
        {
            eventBasedResult = result;
        }
    }
}
