/*
 * Defers a streaming query value to a delegate run on a worker thread, with an optional action
 * that releases resources if the value is discarded before it is computed.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class LazyStreamingPropertyQueryValue<T> : StreamingPropertyQueryValue<T>
    {
        private LazyStreamingPropertyQueryValueComputer<T> computer;
        private Action discarder;

        public LazyStreamingPropertyQueryValue(LazyStreamingPropertyQueryValueComputer<T> computer)
            : this(computer, null)
        {
        }

        public LazyStreamingPropertyQueryValue(LazyStreamingPropertyQueryValueComputer<T> computer, Action discarder)
        {
            this.computer = computer;
            this.discarder = discarder;
        }

        public override bool ComputeOnWorkerThread => true;

        public override void DiscardValue()
        {
            if (discarder != null)
            {
                discarder();
                discarder = null;
            }
            computer = null;
        }

        public override T ComputeValue()
        {
            // The computer may run only once: both delegates are dropped afterward, so the
            // discarder never runs for a computed value. If the computer throws, the discarder is
            // kept for a later DiscardValue.
            var result = computer();
            discarder = null;
            computer = null;
            return result;
        }
    }
}
