namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments representing the end of an aggregation mark event.
    /// </summary>
    public class EndAggMarkEventArgs : QueryEventArgs
    {
        /// <summary>
        ///  The generation number for this aggregate mark. Ordering of aggregate marks should 
        ///  therefore be based on generation number.
        /// </summary>
        public long Generation { get; internal set; }

        /// <summary>
        /// Handlers should order marks by this generation number, not by arrival order.
        /// </summary>
        internal EndAggMarkEventArgs(long generation)
        {
            Generation = generation;
        }
    }
}
