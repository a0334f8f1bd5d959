using System;

namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// Provides a generic <see cref="EventArgs"/> value type that holds a value.
    /// </summary>
    /// <typeparam name="T">The type of the value to be held by this class.</typeparam>
    internal sealed class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Set once in the constructor; handlers read it but cannot replace it.
        /// </summary>
        private readonly T value;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventArgs&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="value">The value to be held by this instance.</param>
        public EventArgs(T value)
        {
            this.value = value;
        }

        /// <summary>
        /// Gets the value held by this instance.
        /// </summary>
        public T Value
		{
            get
			{
                return value;
            }
        }
    }
}
