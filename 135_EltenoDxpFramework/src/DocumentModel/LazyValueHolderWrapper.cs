/*
 * Lets documents share a LazyValueHolder: ToShared and FromShared each build a new wrapper, shared
 * or plain, around the same holder, so the cached value and its computed flag carry over both
 * ways.
 */
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel {
    /// <summary>
    /// Wrapper around LazyValueHolder that allows for sharing of the value holder between documents.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class LazyValueHolderWrapper<T> : ISharedComponent {
        private readonly LazyValueHolder<T> lazyValueHolder;

        internal LazyValueHolderWrapper(LazyValueHolder<T> lazyValueHolder) {
            this.lazyValueHolder = lazyValueHolder;
        }

        /// <summary>
        /// Virtual so a subclass can hand out a holder of its own.
        /// </summary>
        public virtual LazyValueHolder<T> LazyValueHolder {
            get { return lazyValueHolder; }
        }

        public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory) {
            return new LazyValueHolderWrapper<T>(lazyValueHolder);
        }

        public void RemoveSessionOverrides() {
            // Drops any value the current session overrides hold for this wrapper.
            SessionOverrides.CurrentOverrides.RemoveValueThreadSafe(this);
        }

        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory) {
            return new SharedLazyValueHolderWrapper<T>(lazyValueHolder);
        }
    }
}
