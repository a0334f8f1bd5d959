using DraraNor.SB;
using System.Collections.Generic;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// ObservableQueryResult is the client library's container of data for { @link
    /// ObservableQuery}s. ObservableQueryResult provides a live list of query results
    /// representing the client's current view of the query's results. The list is
    /// updated each time the LiveView Server sends a new update for the query. A list
    /// item is classed ObservableTuple, and has DraraNor Tuple semantics since it
    /// contains only query results.<br></br>
    /// For binding on WPF, the list &lt;br&gt; of results is an
    /// ObservableTupleCollection that implements the .NET INotifyCollectionChanged
    /// interface. The result list items are of type ObservableTuple that
    /// implements .NET INotifyPropertyChanged interface. That means that WPF
    /// applications can databind to the list directly.
    /// </summary>
    public class ObservableQueryResult : QueryResult
    {
        /// <summary>
        /// Items are always ObservableTuple instances; the remove and update paths cast without
        /// checking.
        /// </summary>
        internal ObservableTupleCollection tuples;

        /// <summary>
        /// An object that contains an {@link System.Collections.Generic.IList} of results for this
        /// ObservableQuery.
        /// </summary>
        public ObservableTupleCollection Tuples { get => tuples; }

        /// <summary>
        /// Create an object that holds results for an observable query.
        /// </summary>
        public ObservableQueryResult() : this(false)
        { }

        /// <summary>
        /// Create an object that holds results for an observable query.
        /// </summary>
        public ObservableQueryResult(bool useAggMarks) : base(useAggMarks)
        {
            tuples = new ObservableTupleCollection();
        }

        internal override void OnBeginSnapshot(Schema sch)
        {
            // The list is emptied before the base class starts the new snapshot, so bound views
            // never mix rows from the old and new snapshots.
            tuples.Clear();
            base.OnBeginSnapshot(sch);
        }

        internal override void OnAddTuple(long tid, Tuple t, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            TryBeginAggMarkEvent();

            bool wasSet;
            // ComputeKey may replace the server tuple id with a key derived from keyTuple. All
            // later lookups use that derived id.
            tid = ComputeKey(tid, keyTuple, comparators, out wasSet);

            // Make sure this isn't a dupe
            if (FindTuple(tid) != null)
            {
                LiveViewException lve = new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEUnexpectedError + ": Found existing version of tuple to add");
                OnException(lve);
                throw lve;
            }
            ObservableTuple ot = new ObservableTuple(t, tid);
            tuples.Add(ot);
        }

        internal override void OnRemoveTuple(long tid, Tuple t, Tuple keyTuple, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            TryBeginAggMarkEvent();
            // A null key means the row is unknown. The code falls through to the exception below.
            long? key = FindKey(tid, keyTuple, comparators);
            if (key != null)
            {
                tid = (long)key;
                // if we found it, remove from our key mapping
                RemoveKey(tid, keyTuple, comparators);

                ObservableTuple ot = (ObservableTuple)FindTuple(tid);
                if (ot != null)
                {
                    tuples.Remove(ot);
                    return;
                }
            }

            LiveViewException lve = new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEUnexpectedError + ": Can't find existing version of deleted tuple");
            OnException(lve);
            throw lve;
        }

        internal override void OnUpdateTuple(long tid, Tuple newTuple, Tuple keyTuple, IList<Schema.Field> changedFields, IDictionary<Schema.Field, TupleFieldComparator> comparators)
        {
            TryBeginAggMarkEvent();
            long? key = FindKey(tid, keyTuple, comparators);
            if (key != null)
            {
                tid = (long)key;
                ObservableTuple ot = (ObservableTuple)FindTuple(tid);
                if (ot != null)
                {
                    // BeginUpdate clears the pending list, so change notifications fire only after
                    // every field is written. Bindings therefore never see a half-updated row.
                    ot.BeginUpdate();
                    foreach (Schema.Field fld in changedFields)
                    {
                        if (newTuple.IsNull(fld))
                        {
                            ot.DeferredNotificationSetValue(fld, null);
                        }
                        else
                        {
                            ot.DeferredNotificationSetValue(fld, newTuple.GetField(fld));
                        }
                    }
                    ot.EndUpdate();
                    return;
                }
            }

            LiveViewException lve = new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVEUnexpectedError + ": Can't find existing version of updating tuple");
            OnException(lve);
            throw lve;
        }

        /// <summary>
        /// This is a linear scan, so each add, update and remove costs O(n) in the number of rows.
        /// </summary>
        internal IObservableTuple FindTuple(long tid)
        {
            for (int i = 0; i < tuples.Count; i++)
            {
                if (tuples[i].GetTupleID() == tid)
                {
                    return tuples[i];
                }
            }

            return null;
        }
    }
}
