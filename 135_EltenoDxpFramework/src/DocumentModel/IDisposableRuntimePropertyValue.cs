namespace Elteno.Dxp.Framework.DocumentModel
{
    // An interface that shall be implemented by classes that has a reference to
    // some external resource that the system must release explicitly when the
    // runtime property holding it is being discarded.

    internal interface IDisposableRuntimePropertyValue
    {
        /// <summary>
        /// This is called explicitly by the system, not through IDisposable.
        /// </summary>
        void Dispose();
    }
}
