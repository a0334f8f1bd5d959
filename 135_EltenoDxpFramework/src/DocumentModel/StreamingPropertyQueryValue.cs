/*
 * Wraps one value produced by a streamer. ComputeOnWorkerThread tells callers whether to call
 * ComputeValue on a worker thread or to call ExtractValue directly, and the unsupported one throws
 * InvalidOperationException by default. DiscardValue releases a value that is never assigned.
 */
using System;
using System.Linq;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Represents a streaming value, ready to be assigned or computed.
    /// </summary>
    internal abstract class StreamingPropertyQueryValue<T>
    {
        public abstract bool ComputeOnWorkerThread { get; }

        public virtual T ComputeValue()
        {
            throw new InvalidOperationException("Attempt to compute a value from a StreamingPropertyQueryValue which does not support it");
        }

        public abstract void DiscardValue();

        public virtual T ExtractValue()
        {
            throw new InvalidOperationException("Attempt to extract a value from a StreamingPropertyQueryValue which does not support it");
        }
    }
}
