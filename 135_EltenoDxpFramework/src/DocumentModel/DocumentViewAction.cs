using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Allows creating actions for a specified view.
    /// </summary>
    /// <typeparam name="T">Any type</typeparam>
    internal static class DocumentViewAction<T>
    {
        /// <summary>
        /// Create an action that will run in a specific execution view context.
        /// </summary>
        /// <param name="action">The action to run.</param>
        /// <returns>Action that will run in the view that was current when it was created.</returns>
        internal static Action<T> Create(Action<T> action)
        {
            // The view is captured now, when the action is created, not when it runs; it may be
            // null.
            DocumentView currentDocumentView = DocumentView.Current;
            return (value) =>
            {
                // The invocation runs in the captured view, whatever view is current at call time.
                using (DocumentView.BeginUse(currentDocumentView))
                {
                    action.Invoke(value);
                }
            };
        }
    }
}
