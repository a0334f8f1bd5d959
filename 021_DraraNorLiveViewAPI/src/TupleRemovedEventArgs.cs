using DraraNor.SB;
using System;
using System.Collections.Generic;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for a row removed from a query result.
    /// </summary>
    public class TupleRemovedEventArgs : QueryEventArgs
    {
        /// <summary>
        /// Key of the row in the result.
        /// </summary>
        public long Key { get; private set; }

        /// <summary>
        /// The row as it was before removal.
        /// </summary>
        public Tuple Tuple { get; private set; }


        internal TupleRemovedEventArgs(long key, Tuple tuple)
        {
            Key = key;
            Tuple = tuple;
        }
    }
}
