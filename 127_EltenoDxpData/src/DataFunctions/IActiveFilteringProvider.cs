using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// This interface is used for fetching the current filtering to deep copy the ActiveFilteringSelectionReference.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IActiveFilteringProvider
    {
        /// <summary>
        /// The active filtering selection reference.
        /// </summary>
        DataFilteringSelection ActiveFilteringSelectionReference { get; }
        /// <summary>
        /// The trigger fires when the active filtering changes, so anything holding a deep copy of
        /// the selection can refresh it.
        /// </summary>
        Trigger GetActiveFilteringChangedTrigger();
    }
}
