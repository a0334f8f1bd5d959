using DraraNor.SB;
using DraraNor.SB.Client;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// What a send-tuple needs to know: the DraraNor server and streams it goes through, the
    /// schema of the tuple to send and the schema of the tuple that comes back.
    /// </summary>
    public class SendTupleInfo
    {
        internal SendTupleInfo(DraraNorURI sbURI, string targetInputStreamName, string responseOutputStreamName,
            Schema targetSchema, Schema responseSchema)
        {
            SBURI = sbURI;
            TargetInputStreamName = targetInputStreamName;
            ResponseOutputStreamName = responseOutputStreamName;
            TargetSchema = targetSchema;
            ResponseSchema = responseSchema;
        }

        /// <summary>
        /// The DraraNor server the tuple is sent through; null for the server's own.
        /// </summary>
        public DraraNorURI SBURI { get; private set; }

        /// <summary>
        /// The input stream the tuple is sent to.
        /// </summary>
        public string TargetInputStreamName { get; private set; }

        /// <summary>
        /// The output stream the response comes from; null when none is expected.
        /// </summary>
        public string ResponseOutputStreamName { get; private set; }

        /// <summary>
        /// Schema of the tuple to send.
        /// </summary>
        public Schema TargetSchema { get; private set; }

        /// <summary>
        /// Schema of the response tuple.
        /// </summary>
        public Schema ResponseSchema { get; private set; }
    }
}
