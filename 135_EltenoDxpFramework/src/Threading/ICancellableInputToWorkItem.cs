namespace Elteno.Dxp.Framework.Threading
{
    /// <summary>
    /// Marks that the input to a work item could be cancelled. Depending on the value of CancelImmediately, this means that:
    /// 1: The input is discarded elegantly and the work item will be executed with the discarded input value.
    /// 2: The input is discarded directly and the whole work item is discarded.
    /// </summary>
    internal interface ICancellableInputToWorkItem
    {
        /// <summary>
        /// The meaning of cancelling a work item depends on this property. When true, it will simply be dropped before starting work, and will not impact 
        /// the value in the cache. When false, the work item will be executed, and the results put in the cache, just as without cancelling.
        /// </summary>
        bool CancelImmediately { get; }
    }
}
