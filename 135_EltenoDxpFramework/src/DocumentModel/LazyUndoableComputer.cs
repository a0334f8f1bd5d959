/*
 * Abstract producer of a lazy value; the container disposes it after a successful computation.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
    internal abstract class LazyUndoableComputer<T> 
    {
        internal abstract T Compute();
        internal abstract void Dispose();
    }
}
