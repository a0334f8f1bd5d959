/*
 * Keeps the application thread's earlier document view execution info and analysis view override,
 * and writes them back on Dispose. A using block can therefore change both values for a while and
 * have the earlier ones restored when it ends.
 */
using System;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal sealed class ApplicationThreadDocumentViewUseHandle : IDisposable
    {
        private readonly ApplicationThreadDocumentViewExecutionInfo executionInfoToRestore;
        private readonly AnalysisViewOverride overrideToRestore;

        [DoNotUseOutsideAssembly]
        internal ApplicationThreadDocumentViewUseHandle(ApplicationThreadDocumentViewExecutionInfo executionInfoToRestore,
            AnalysisViewOverride overrideToRestore)
        {
            this.executionInfoToRestore = executionInfoToRestore;
            this.overrideToRestore = overrideToRestore;
        }

        public void Dispose()
        {
            var applicationThread = ApplicationThread.ApplicationThreadOfCurrentThread;
            // Restoring needs the application thread of the current thread, so Dispose throws when
            // called from any other thread, and neither value is put back.
            if (applicationThread == null)
            {
                throw new InvalidOperationException("Attempt to restore the document view override when the current thread is not the application thread.");
            }
            applicationThread.DocumentViewExecutionInfo = executionInfoToRestore;
            applicationThread.AnalysisViewOverride = overrideToRestore;
        }
    }
}
