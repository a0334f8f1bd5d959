using DraraNor.SB;
using System;
using System.Collections.Generic;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Receives the events of one query from the connection and raises them to the client.
    /// Rows are identified by the server's tuple id, or, for tables whose key the server sends
    /// separately (tuple id 0), by the values of the key fields.
    /// </summary>
    public abstract class QueryResult
    {
        /// <summary>
        /// Raised when a snapshot begins.
        /// </summary>
        public event EventHandler<BeginSnapshotEventArgs> BeginSnapshotEvent;

        /// <summary>
        /// Raised when the snapshot has been delivered in full.
        /// </summary>
        public event EventHandler<EndSnapshotEventArgs> EndSnapshotEvent;

        /// <summary>
        /// Raised when a delete query has finished.
        /// </summary>
        public event EventHandler<EndDeleteEventArgs> EndDeleteEvent;

        /// <summary>
        /// Raised before the first row event of a group that an aggregation mark closes.
        /// </summary>
        public event EventHandler<QueryEventArgs> BeginAggMarkEvent;

        /// <summary>
        /// Raised when the server closes a group of row events with an aggregation mark.
        /// </summary>
        public event EventHandler<EndAggMarkEventArgs> EndAggMarkEvent;

        /// <summary>
        /// Raised when the server or the connection reports an error for the query.
        /// </summary>
        public event EventHandler<QueryExceptionEventArgs> QueryExceptionEvent;

        /// <summary>
        /// When set, row events for a row the result does not hold are errors.
        /// </summary>
        protected internal bool validateTuples = true;

        /// <summary>
        /// Row keys of keyed rows, by the values of their key fields.
        /// </summary>
        private readonly Dictionary<HashableTuple, long> keys = new Dictionary<HashableTuple, long>();

        private long nextKey = 0;

        private bool inAggMark = false;

        /// <summary>
        /// True when row events come in groups closed by aggregation marks.
        /// </summary>
        public bool UseAggMarks { get; private set; }

        /// <summary>
        /// Schema of the query's rows, from the last snapshot or delete begun.
        /// </summary>
        public Schema Schema { get; private set; }

        /// <summary>
        /// Result whose row events may be grouped by aggregation marks.
        /// </summary>
        protected QueryResult(bool useAggMarks)
        {
            UseAggMarks = useAggMarks;
        }

        internal virtual void OnBeginSnapshot(Schema sch)
        {
            Schema = sch;
            lock (keys)
            {
                keys.Clear();
            }
            BeginSnapshotEvent?.Invoke(this, new BeginSnapshotEventArgs(sch));
        }

        internal virtual void OnEndSnapshot()
        {
            EndSnapshotEvent?.Invoke(this, new EndSnapshotEventArgs());
        }

        internal virtual void OnBeginDelete(Schema sch)
        {
            Schema = sch;
        }

        internal virtual void OnEndDelete()
        {
            EndDeleteEvent?.Invoke(this, new EndDeleteEventArgs());
        }

        internal virtual void OnEndAggMarkEvent(long generation)
        {
            inAggMark = false;
            EndAggMarkEvent?.Invoke(this, new EndAggMarkEventArgs(generation));
        }

        internal virtual void OnException(LiveViewException lve)
        {
            QueryExceptionEvent?.Invoke(this, new QueryExceptionEventArgs(lve));
        }

        internal abstract void OnAddTuple(long tid, Tuple t, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators);

        internal abstract void OnRemoveTuple(long tid, Tuple t, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators);

        internal abstract void OnUpdateTuple(long tid, Tuple t, Tuple keyTuple, IList<Schema.Field> changedFields, IDictionary<Schema.Field, TupleFieldComparator> comparators);

        /// <summary>
        /// Raises BeginAggMarkEvent before the first row event after a mark, when the result
        /// uses aggregation marks.
        /// </summary>
        protected void TryBeginAggMarkEvent()
        {
            if (UseAggMarks && !inAggMark)
            {
                inAggMark = true;
                BeginAggMarkEvent?.Invoke(this, new QueryEventArgs());
            }
        }

        private static bool IsKeyed(long tid, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            return tid == 0 && keyTuple != null && comparators != null && comparators.Count > 0;
        }

        /// <summary>
        /// The key of a new row: the server's tuple id, or for a keyed row the key already held
        /// for its key values, else a new one.
        /// </summary>
        protected long ComputeKey(long tid, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators, out bool isKeyed)
        {
            isKeyed = IsKeyed(tid, keyTuple, comparators);
            if (!isKeyed)
            {
                return tid;
            }
            HashableTuple h = new ComplexHashableTuple(comparators, keyTuple);
            lock (keys)
            {
                long key;
                if (!keys.TryGetValue(h, out key))
                {
                    key = --nextKey;
                    keys.Add(h, key);
                }
                return key;
            }
        }

        /// <summary>
        /// The key of an existing row, or null when a keyed row is not held.
        /// </summary>
        protected long? FindKey(long tid, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            if (!IsKeyed(tid, keyTuple, comparators))
            {
                return tid;
            }
            lock (keys)
            {
                long key;
                if (keys.TryGetValue(new ComplexHashableTuple(comparators, keyTuple), out key))
                {
                    return key;
                }
                return null;
            }
        }

        /// <summary>
        /// Forgets the key of a removed keyed row.
        /// </summary>
        protected void RemoveKey(long tid, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            if (!IsKeyed(0, keyTuple, comparators))
            {
                return;
            }
            lock (keys)
            {
                keys.Remove(new ComplexHashableTuple(comparators, keyTuple));
            }
        }
    }
}
