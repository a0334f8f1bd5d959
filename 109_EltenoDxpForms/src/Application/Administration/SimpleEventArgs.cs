using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.Administration
{
    /// <summary>
    /// Event payload carrying one non-null value of type T. The constructor rejects null.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class SimpleEventArgs<T> : EventArgs
    {
        private readonly T inner;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="inner">The object being transported.</param>
        /// <exception cref="ArgumentNullException">Thrown if inner is null.</exception>
        public SimpleEventArgs(T inner)
        {
            Robustness.ValidateArgumentNotNull("inner", inner);

            this.inner = inner;
        }

        /// <summary>
        /// Gets the object being transported.
        /// </summary>
        /// <value>The inner object.</value>
        public T Inner
        {
            get { return inner; }
        }
    }
}
