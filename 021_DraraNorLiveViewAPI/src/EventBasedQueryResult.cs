using DraraNor.SB;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A query result that gets the full snapshot and then provides updates through
    /// events.  Clients register event handlers to create a table that's derived from
    /// operations present in the event stream.
    /// </summary>
    public class EventBasedQueryResult : QueryResult
    {
        /// <summary>
        /// Handler for tuple additions.
        /// </summary>
        public event EventHandler<TupleAddedEventArgs> TupleAdded;

        /// <summary>
        /// Handler for tuple removals.
        /// </summary>
        public event EventHandler<TupleRemovedEventArgs> TupleRemoved;

        /// <summary>
        /// Handler for tuple updates.
        /// </summary>
        public event EventHandler<TupleUpdatedEventArgs> TupleUpdated;

        /// <summary>
        /// Keyed by the computed row key, so keyed queries may store rows under a key other than
        /// the server tuple id.
        /// </summary>
        private ConcurrentDictionary<long, Tuple> tuples = new ConcurrentDictionary<long, Tuple>();

        /// <summary>
        /// Get a snapshot set of tuples as they're currently cached in the client. This may not be up to date, so 
        /// the user should request these tuples after all snapshot data has been received.
        /// For newer code, a query-type aware version of this method exists: EventBasedQueryStreamTable#GetTable.
        /// </summary>
        public ConcurrentDictionary<long, Tuple> Tuples
        {
            get
            {
                return tuples;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="useAggMarks"> True to request update operations tied together by aggregation marks.</param>
        public EventBasedQueryResult(bool useAggMarks) : base(useAggMarks) { }

        /// <summary>
        /// Plain constructor.
        /// </summary>
        public EventBasedQueryResult() : this(false) { }

        internal override void OnBeginSnapshot(Schema sch)
        {
            // A new snapshot replaces the cache, so rows from a previous snapshot never linger.
            tuples.Clear();
            base.OnBeginSnapshot(sch);
        }

        internal override void OnAddTuple(long tid, Tuple t, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            // Opens an aggregation mark group, if one applies, before any row event is raised.
            TryBeginAggMarkEvent();
            bool isKeyed;
            tid = ComputeKey(tid, keyTuple, comparators, out isKeyed);
            // A duplicate key is reported through OnException but not thrown; the cached tuple is
            // kept and no added event fires.
            if (!tuples.TryAdd(tid, t))
            {
                OnException(new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEUnexpectedError + ": Found existing version of tuple to add"));
            }
            else
            {
                if (TupleAdded != null)
                {
                    TupleAdded(this, new TupleAddedEventArgs(tid, t));
                }
            }
        }

        internal override void OnRemoveTuple(long tid, Tuple t, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            TryBeginAggMarkEvent();
            Tuple oldTuple;
            // A missing key always throws, unlike a missing cached tuple, which throws only when
            // validation is on.
            var key = FindKey(tid, keyTuple, comparators);
            if (key != null)
            {
                tid = key.Value;
                // The key mapping is removed before the cache entry, so it is gone even when the
                // cache lookup fails.
                RemoveKey(tid, keyTuple, comparators);
                if (tuples.TryRemove(tid, out oldTuple))
                {
                    if (TupleRemoved != null)
                    {
                        TupleRemoved(this, new TupleRemovedEventArgs(tid, oldTuple));
                    }
                }
                else
                {
                    if (validateTuples)
                    {
                        LiveViewException lvEx = new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEUnexpectedError + ": Can't find existing version of deleted tuple");
                        OnException(lvEx);
                        throw lvEx;
                    }
                }
            }
            else
            {
                LiveViewException lvEx = new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEUnexpectedError + ": Can't find existing version of deleted tuple");
                OnException(lvEx);
                throw lvEx;
            }
        }

        internal override void OnUpdateTuple(long tid, Tuple t, Tuple keyTuple, IList<Schema.Field> changedFields, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            TryBeginAggMarkEvent();

            Tuple oldTheTuple = null;
            Tuple newTheTuple;

            var key = FindKey(tid, keyTuple, comparators);
            if (key != null)
            {
                tid = key.Value;
                if (tuples.TryGetValue(tid, out oldTheTuple))
                {
                    // The cached tuple is cloned so the old version handed to handlers stays
                    // unchanged.
                    newTheTuple = (Tuple)oldTheTuple.Clone();

                    foreach (Schema.Field changedField in changedFields)
                    {
                        // Only the changed fields are copied; the incoming tuple may hold stale
                        // values elsewhere.
                        if (t.IsNull(changedField))
                            newTheTuple.SetNull(changedField);
                        else
                            newTheTuple.SetField(changedField, t.GetField(changedField));
                    }
                }
                else
                {
                    if (validateTuples)
                    {
                        LiveViewException lvEx = new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEUnexpectedError + ": Can't find existing version of updating tuple");
                        OnException(lvEx);
                        throw lvEx;
                    }
                    // Without validation the partial incoming tuple is cached as is, and handlers
                    // receive a null old tuple.
                    newTheTuple = t;
                }
                tuples[tid] = newTheTuple; // keep accepting the updates as considerate enough

                if (TupleUpdated != null)
                {
                    TupleUpdated(this, new TupleUpdatedEventArgs(tid, oldTheTuple, newTheTuple, changedFields));
                }
            }
            else
            {
                LiveViewException lvEx = new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEUnexpectedError + ": Can't find existing version of updating tuple");
                OnException(lvEx);
                throw lvEx;
            }
        }
    }
}
