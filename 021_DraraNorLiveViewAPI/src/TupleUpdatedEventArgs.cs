using DraraNor.SB;
using System;
using System.Collections.Generic;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for a row of a query result that changed.
    /// </summary>
    public class TupleUpdatedEventArgs : QueryEventArgs
    {
        /// <summary>
        /// Key of the row in the result.
        /// </summary>
        public long Key { get; private set; }

        /// <summary>
        /// The row before the change; null when it was not cached.
        /// </summary>
        public Tuple OldTuple { get; private set; }

        /// <summary>
        /// The row after the change.
        /// </summary>
        public Tuple Tuple { get; private set; }

        /// <summary>
        /// The fields that changed.
        /// </summary>
        public IList<Schema.Field> ChangedFields { get; private set; }


        internal TupleUpdatedEventArgs(long key, Tuple oldTuple, Tuple tuple, IList<Schema.Field> changedFields)
        {
            Key = key;
            OldTuple = oldTuple;
            Tuple = tuple;
            ChangedFields = changedFields;
        }
    }
}
