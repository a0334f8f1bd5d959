using System.Threading;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// A flag that several threads read and set, with an atomic read-and-replace.
    /// </summary>
    internal class AtomicBool
    {
        private int value;

        internal AtomicBool(bool initial)
        {
            value = initial ? 1 : 0;
        }

        /// <summary>
        /// The current value.
        /// </summary>
        internal bool Value
        {
            get { return Volatile.Read(ref value) != 0; }
            set { Volatile.Write(ref this.value, value ? 1 : 0); }
        }

        /// <summary>
        /// Sets the flag to newValue and returns what it was.
        /// </summary>
        internal bool Exchange(bool newValue)
        {
            return Interlocked.Exchange(ref value, newValue ? 1 : 0) != 0;
        }
    }
}
