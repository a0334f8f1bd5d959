using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// This state decides which undoable properties take part in a state change.
    /// </summary>
    internal interface IDocumentNodeState
    {
        /// <summary>
        /// Check if property shall be included in the current/state modification.
        /// </summary>
        /// <param name="property">The property to check if she shall be included the state.</param>
        /// <returns>true if the property shall be included in the state.</returns>
        bool IncludePropertyInState(UndoableNodeBase property);

        /// <summary>
        /// The set holds the properties that changed; the extra data comes from
        /// GetAdditionalStateData.
        /// </summary>
        void OnPropertyStateChanged(Set<UndoableNodeBase> properties, object additionalData);

        /// <summary>
        /// Its result is passed to OnPropertyStateChanged as additionalData.
        /// </summary>
        object GetAdditionalStateData();
    }
}
