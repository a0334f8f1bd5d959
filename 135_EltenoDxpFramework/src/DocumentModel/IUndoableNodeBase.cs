using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal interface IUndoableNodeBase : INode
    {
        /// <summary>
        /// The property name can be set, not only read.
        /// </summary>
        PropertyName PropertyName { get; set; }

        /// <summary>
        /// This method is called when the command history is about to be aggregated, to let any aggregatable command units
        /// that is not part of the selected command cards but medeed by them, remove the changed status of the properties.
        /// </summary>
        void ClearChangedFlag();

        /// <summary>
        /// With allViews set, the check covers every view, not just one.
        /// </summary>
        bool GetChanged(bool allViews);

        /// <summary>
        /// This finds the removed nodes from a state object returned by GetPropertyState.
        /// </summary>
        IList<DocumentNode> GetRemovedDocumentNodes(object state);

        /// <summary>
        /// SetPropertyState takes state captured by GetPropertyState with the same allViews flag.
        /// </summary>
        void SetPropertyState(object state, bool allViews);

        object GetPropertyState(bool allViews);

        /// <summary>
        /// This checks that the element type matches T.
        /// </summary>
        void ValidateElementType<T>();
    }
}
