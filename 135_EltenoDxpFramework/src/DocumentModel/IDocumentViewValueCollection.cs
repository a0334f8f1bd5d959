using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Each document view can hold a different value of T in this collection.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IDocumentViewValueCollection<T>
    {
        /// <summary>
        /// This method is called when a SnapshotMultiplexor is accessed from the main
        /// thread and we need to get the value corresponding to the document view
        /// in this thread.
        /// </summary>
        /// <param name="documentView">The document view that want to know its property
        /// value or null if this function should compute a value</param>
        /// <returns>The value corresponding to the document view.</returns>
        T SearchForValue(DocumentView documentView);
    }
}
