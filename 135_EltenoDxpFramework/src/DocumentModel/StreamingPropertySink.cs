using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// API provided when accessing a subscription-based streaming value service.
    /// </summary>
    internal abstract class StreamingPropertySink<T>
    {
        /// <summary>
        /// Handed to the query-initialization delegate. The streaming service calls OnNewValue for
        /// every new value, from any thread.
        /// </summary>
        public abstract void OnNewValue(StreamingPropertyQueryValue<T> value);
    }

    /// <summary>
    /// Non-shared internal class holding a sink, passing new values on to the streaming query.
    /// </summary>
    internal sealed class StreamingPropertySink<T, TNode> : StreamingPropertySink<T>
        where TNode : DocumentNode
    {
        private readonly StreamingPropertyQuery<T, TNode> streamingPropertyQuery;

        [DoNotUseOutsideAssembly]
        internal StreamingPropertySink(StreamingPropertyQuery<T, TNode> streamingPropertyQuery)
        {
            this.streamingPropertyQuery = streamingPropertyQuery;
        }

        /// <summary>
        /// Forwards to the query that created this sink. A sink stays bound to that one query
        /// instance, so values from a replaced query's service still reach the old query, whose
        /// state can reject them.
        /// </summary>
        public override void OnNewValue(StreamingPropertyQueryValue<T> value)
        {
            this.streamingPropertyQuery.OnNewValue(value);
        }
    }

}
