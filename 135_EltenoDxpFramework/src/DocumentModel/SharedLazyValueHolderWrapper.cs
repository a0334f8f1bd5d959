using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A wrapper for <see cref="LazyValueHolder{T}"/> that hold shared state, useful when the shared state should not be published.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    [DoNotUseOutsideAssembly]
    internal class SharedLazyValueHolderWrapper<T> : LazyValueHolderWrapper<T>
    {
        /// <summary>
        /// Creates a new shared lazy value holder.
        /// </summary>
        /// <param name="lazyValueHolder">Wrapped lazy value holder</param>
        public SharedLazyValueHolderWrapper(LazyValueHolder<T> lazyValueHolder) : base(lazyValueHolder) { }

        /// <summary>
        /// The current value holder.
        /// </summary>
        public override LazyValueHolder<T> LazyValueHolder
        {
            get
            {
                // The lock makes the lookup and the creation happen together, so each session gets
                // exactly one copy even when threads race.
                lock(this)
                {
                    LazyValueHolder<T> lazyValueHolder;
                    if (!SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out lazyValueHolder))
                    {
                        // The session copy starts from the shared holder, and after that it is
                        // kept separately per session.
                        lazyValueHolder = new LazyValueHolder<T>(base.LazyValueHolder);
                        SessionOverrides.CurrentOverrides.SetValueThreadSafe(this, lazyValueHolder);
                    }
                    return lazyValueHolder;
                }
            }
        }
    }
}
