/*
 * Stands in for a query across server changes: the caller holds the wrapper, while RealQuery
 * points at the query currently open on some server and is replaced when the multi-connection
 * moves it. Every result callback from the live query is passed unchanged to the caller's
 * QueryResult, so the caller sees one continuous stream. QueryID is fixed at creation and keys the
 * multi-connection's query registry, and Schema keeps the last schema seen so a new server's
 * schema can be compared against it.
 */
namespace DraraNor.LiveView.API.Impl 
{
    using DraraNor.SB;
    using DraraNor.SB.Client;

    using System.Collections.Generic;

/// <summary>
///   Internal use only.
/// </summary>
    internal class QueryWrapper : QueryResult, IQuery
    {
        protected readonly LiveViewMultiConnectionImpl liveViewMultiConnectionImpl;
        protected readonly QueryResult queryResult;
        protected readonly QueryConfig config;

        protected readonly short queryId;

        public Schema Schema
        {
            get;
            set;
        }

        public IQuery RealQuery
        {
            get;
            set;
        }

        public short QueryID
        {
            get { return queryId; }
        }

        /// <summary>
        /// The base is given the current connection's RequestAggregateMarks setting, so a current
        /// connection must exist when the wrapper is built; the id comes from the
        /// multi-connection's shared counter.
        /// </summary>
        public QueryWrapper(LiveViewMultiConnectionImpl liveViewMultiConnectionImpl, QueryConfig config, QueryResult qResult) :
            base(liveViewMultiConnectionImpl.CurrentConnection.ConnectionConfig.RequestAggregateMarks) {
            this.liveViewMultiConnectionImpl = liveViewMultiConnectionImpl;
            this.config = config;
            this.queryResult = qResult;
            this.queryId = liveViewMultiConnectionImpl.GetNextQueryId();
        }

        internal override void OnBeginSnapshot(Schema sch) {
            queryResult.OnBeginSnapshot(sch);
        }

        internal override void OnEndSnapshot() {
            queryResult.OnEndSnapshot();
        }

        internal override void OnBeginDelete(Schema sch) {
            queryResult.OnBeginDelete(sch);
        }

        internal override void OnEndDelete() {
            queryResult.OnEndDelete();
        }

        internal override void OnEndAggMarkEvent(long generation) {
            queryResult.OnEndAggMarkEvent(generation);
        }

        internal override void OnException(LiveViewException lve) {
            queryResult.OnException(lve);
        }

        internal override void OnAddTuple(long tid, Tuple t, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators) {
            queryResult.OnAddTuple(tid, t, keyTuple, comparators);
        }

        internal override void OnRemoveTuple(long tid, Tuple t, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators) {
            queryResult.OnRemoveTuple(tid, t, keyTuple, comparators);
        }

        internal override void OnUpdateTuple(long tid, Tuple t, Tuple keyTuple, IList<Schema.Field> changedFields, IDictionary<Schema.Field, TupleFieldComparator> comparators) {
            queryResult.OnUpdateTuple(tid, t, keyTuple, changedFields, comparators);
        }

        public QueryConfig Config { 
            get {return config;}
        }

        /// <summary>
        /// Fields and Close use RealQuery directly and need it set; only IsOpen checks it for null.
        /// </summary>
        public IList<Schema.Field> Fields {
            get {return RealQuery.Fields;}
        }

        public bool IsOpen { 
            get {return RealQuery != null && RealQuery.IsOpen;}
        }

        /// <summary>
        /// Closes the server-side query first, then deregisters from the multi-connection so later
        /// reconnects no longer move it.
        /// </summary>
        public void Close() {
            RealQuery.Close();
            liveViewMultiConnectionImpl.DoneWithQuery(this);
        }

        public void Dispose() {
            Close();
        }
    }
}
