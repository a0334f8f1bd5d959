using DraraNor.SB;
using System;
using System.Collections.Generic;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for a row added to a query result.
    /// </summary>
    public class TupleAddedEventArgs : QueryEventArgs
    {
        /// <summary>
        /// Key of the row in the result.
        /// </summary>
        public long Key { get; private set; }

        /// <summary>
        /// The added row.
        /// </summary>
        public Tuple Tuple { get; private set; }


        internal TupleAddedEventArgs(long key, Tuple tuple)
        {
            Key = key;
            Tuple = tuple;
        }
    }
}
