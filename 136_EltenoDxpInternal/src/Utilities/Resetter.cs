using System;

namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// Sets a value on a container for the lifetime of a using block and writes the old value
    /// back when the block ends.
    /// </summary>
    /// <typeparam name="TContainer">The type of the object that holds the value.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class Resetter<TContainer, TValue> : IDisposable
    {
        private readonly TContainer container;
        private readonly TValue oldValue;
        private readonly Action<TContainer, TValue> setter;
        private bool disposed;

        /// <summary>
        /// Writes <paramref name="newValue"/> through <paramref name="setter"/> at once;
        /// <see cref="Dispose"/> writes <paramref name="oldValue"/> back.
        /// </summary>
        public Resetter(TContainer container, TValue oldValue, TValue newValue, Action<TContainer, TValue> setter)
        {
            this.container = container;
            this.oldValue = oldValue;
            this.setter = setter;
            setter(container, newValue);
        }

        /// <summary>
        /// Restores the old value, once.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                this.setter(this.container, this.oldValue);
            }
        }
    }
}
