using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Allows creating functions for a specified view.
    /// </summary>
    /// <typeparam name="T">Any type</typeparam>
    internal static class DocumentViewFunc<T>
    {
        /// <summary>
        /// Create a function that will run in a specific execution view context.
        /// </summary>
        /// <param name="func">The function to run.</param>
        /// <returns>Function that will run in the view that was current when it was created.</returns>
        internal static Func<T> Create(Func<T> func)
        {
            // The view is captured when the function is created, so later calls run in that view.
            DocumentView currentDocumentView = DocumentView.Current;
            return () =>
            {
                using (DocumentView.BeginUse(currentDocumentView))
                {
                    return func();
                }
            };
        }
    }
}
