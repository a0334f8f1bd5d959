/*
 * Supplies DocumentViewExecutionInfo for worker-thread execution. It holds the document view given
 * at construction and returns it from DocumentViewUnsafe with no thread or null check.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// A worker thread implementation of <see cref="DocumentViewExecutionInfo"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class WorkerThreadDocumentViewExecutionInfo : DocumentViewExecutionInfo
    {
        private readonly DocumentView documentView;

        public WorkerThreadDocumentViewExecutionInfo(DocumentViewExecutionState executionState, DocumentView documentView)
            : base(executionState)
        {
            // Stored as given, so a null view is returned as null.
            this.documentView = documentView;
        }

        /// <summary>
        /// Gets the document view.
        /// </summary>
        public override DocumentView DocumentViewUnsafe
        {
            get { return documentView; }
        }
    }
}
