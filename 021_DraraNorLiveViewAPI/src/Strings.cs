/*
 * Message texts for errors and connection logging in the LiveView client. Each constant is a plain
 * string, and the ones with numbered placeholders are filled by a String.Format style call.
 */
namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Message texts of the LiveView client; the ones with {n} are format strings whose
    /// arguments the callers pass in that order.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// The publisher's name fills {0}, the same as in the publish, flush and enqueue messages
        /// on the lines below.
        /// </summary>
        internal const string LVECannotFlushOnClosed = "Cannot flush publisher '{0}': it is closed";
        internal const string LVECannotPublishOnClosed = "Cannot publish on publisher '{0}': it is closed";
        internal const string LVEConnectionClosed = "The connection is closed";
        internal const string LVECouldNotCreateTuple = "Could not create the tuple to publish";
        internal const string LVEDQReadError = "Error reading the query stream";
        internal const string LVEDeserializationError = "Error reading the server's response";
        internal const string LVEEOS = "Unexpected end of stream";
        internal const string LVEErrorEnqueueingPublishTuples = "Error queueing tuples on publisher '{0}'";
        internal const string LVEErrorOpeningDequeuerStream = "Error opening the query stream";
        /// <summary>
        /// Takes two arguments in order. Only the order the callers use ties each placeholder to a
        /// value.
        /// </summary>
        internal const string LVEFromServer = "Server error {0}: {1}";
        internal const string LVEInvalidPortNumber = "Invalid port number: {0}";
        internal const string LVEInvalidURI = "Invalid URI '{0}': {1}";
        internal const string LVEJSONDeserializationError = "Cannot read the tuple from JSON: {0}";
        /// <summary>
        /// Takes three arguments: the server, then the expected schema, then the schema received.
        /// </summary>
        internal const string LVESchemasDontMatch = "The schema on server {0} does not match: expected {1}, got {2}";
        internal const string LVESerializationError = "Error sending the request to the server";
        internal const string LVEUnexpectedError = "Unexpected error";
        /// <summary>
        /// The four-argument form names the expected response type. LVEUnexpectedResponseType2
        /// below is the three-argument form without it.
        /// </summary>
        internal const string LVEUnexpectedResponseType = "{0}: expected a '{1}' response but got '{2}': {3}";
        internal const string LVEUnexpectedResponseType2 = "{0}: unexpected response '{1}': {2}";
        internal const string LVEUnknownEventType = "Unknown query stream event type {0}";
        internal const string LVEWebError = "Web error {0}: {1}";
        internal const string LVEWebRequest = "Web request failed: {0}";
        /// <summary>
        /// Both connecting messages share {0} and {1}. This one ends with a free message text,
        /// while the next one ends with an HTTP pair in {2} and {3}.
        /// </summary>
        internal const string LVInfoConnectingToServer1 = "Connecting to {0}, attempt {1}: {2}";
        internal const string LVInfoConnectingToServer2 = "Connecting to {0}, attempt {1}: HTTP {2} {3}";
    }
}
