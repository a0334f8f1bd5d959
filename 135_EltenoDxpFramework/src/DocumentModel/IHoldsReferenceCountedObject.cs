namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// The returned copy has a reference count one lower than this object, per the summary.
    /// </summary>
    internal interface IHoldsReferenceCountedObject
    {
        /// <summary>
        /// Creates a copy of this object with the reference count decreased by one.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        object Clone();
    }
}
