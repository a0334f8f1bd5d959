/*
 * Publishes table rows without batching: each Publish call turns one row into a publish tuple and
 * sends it at once through the base class's list-taking Flush, so the parameterless Flush and
 * CompleteClose have nothing left to do.
 */
namespace DraraNor.LiveView.API.Impl 
{
    using SB = DraraNor.SB;
    using System;
    using System.Collections.Generic;

    /// <summary>
///   Internal use only.
/// </summary>
    internal class LowLatencyTablePublisher : AbstractTablePublisher
    {
        public LowLatencyTablePublisher(string pubResource, PublisherVersion ver, LiveViewConnectionWebServiceImpl conn, ITable tbl, string name) : 
                base(pubResource, ver, conn, tbl, name, 0) {}


        /// <summary>
        /// The closed check sits outside the try, so PUBLISHER_CLOSED reaches the caller as is,
        /// while any failure while building or sending the tuple is wrapped as UNEXPECTED with the
        /// publisher name.
        /// </summary>
        public override void Publish(long sequenceNumber, bool deleteTuple, SB.Tuple tuple) {
            if (IsClosed())
                throw new LiveViewException(LiveViewExceptionCode.PUBLISHER_CLOSED, "Cannot publish tuple: Table publisher is closed");
            try {
                SB.Tuple t = CreatePublishTuple(sequenceNumber, deleteTuple, tuple);
                List<SB.Tuple> publishTuples = new List<SB.Tuple>();
                publishTuples.Add(t);
                Flush(publishTuples);
            } catch (Exception ex) {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, publisherName+": Unable to publish tuple", ex);
            }
        }

        public override void Flush() {
            // Nothing
        }

        internal override void CompleteClose() {
            // nothing
        }
    }
}
