/*
 * Gives a weak reference a target typed as T, plus a try-style read that reports whether that
 * target is non-null.
 */
using System.Security;

namespace Elteno.Dxp.Internal
{
    class DisposableWeakReference<T> : DisposableWeakReference
    {
        [SecuritySafeCritical]
        public DisposableWeakReference(T target) : base(target) { }
        public T Target => (T)base.Target;
        public bool TryGetTarget(out T target)
        {
            // Reads Target once so the out value and the returned flag describe the same object.
            var t = Target;
            target = t;
            return t != null;
        }
    }
}
