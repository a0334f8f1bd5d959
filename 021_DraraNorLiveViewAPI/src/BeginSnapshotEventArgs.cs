using DraraNor.SB;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for the start of a snapshot: the schema of the rows that follow.
    /// </summary>
    public class BeginSnapshotEventArgs : QueryEventArgs
    {
        /// <summary>
        /// Schema of the query's rows.
        /// </summary>
        public Schema Schema { get; private set; }

        internal BeginSnapshotEventArgs(Schema schema)
        {
            Schema = schema;
        }
    }
}
