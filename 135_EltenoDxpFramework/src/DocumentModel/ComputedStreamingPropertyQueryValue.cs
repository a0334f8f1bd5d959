using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A streaming property query value for when we already have the value.
    /// </summary>
    internal class ComputedStreamingPropertyQueryValue<T> : StreamingPropertyQueryValue<T>
    {
        public ComputedStreamingPropertyQueryValue(T value)
        {
            this.value = value;
        }

        /// <summary>
        /// After this call the instance holds default(T). A later ExtractValue returns default, not
        /// the disposed object.
        /// </summary>
        public override void DiscardValue()
        {
            // If the value is IDispose-able, dispose it when discarding
            if (this.value is IDisposable disposableValue)
            {
                disposableValue.Dispose();
            }

            this.value = default(T);
        }

        /// <summary>
        /// The value can be taken only once: the field is cleared, so a second call returns
        /// default(T). Ownership, including any disposal, passes to the caller.
        /// </summary>
        public override T ExtractValue()
        {
            var returnValue = this.value;
            this.value = default(T);
            return returnValue;
        }

        /// <summary>
        /// The value already exists, so there is nothing to hand off to a worker thread.
        /// </summary>
        public override bool ComputeOnWorkerThread => false;

        private T value;
    }
}
