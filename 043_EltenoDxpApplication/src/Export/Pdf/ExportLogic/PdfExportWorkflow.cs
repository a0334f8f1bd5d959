using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations;
using Elteno.Dxp.Application.Export.Pdf.Pdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic {
    /// <summary>
    /// Represents a sequence of operations that will export the specified pages.
    /// 
    /// It is important to keep the IPage abstraction and SyncfusionPdfDocument, since
    /// they provide abstraction to allow for the use of custom Pdf libraries.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class PdfExportWorkflow : IDisposable {
        /// <summary>
        /// The Pdf file that will be written to
        /// </summary>
        private readonly IPdfDocument pdfDocument;

        /// <summary>
        /// Operations that will be executed in the workflow.
        /// </summary>
        private readonly List<Operation> operations;

        /// <summary>
        /// Creates new instance of PdfExportWorkflow
        /// </summary>
        /// <param name="pdfDocument">Pdf document in which the content should be added</param>
        internal PdfExportWorkflow(IPdfDocument pdfDocument) {
            // A null document is rejected here, so Execute can always return a document.
            if (pdfDocument == null) throw new ArgumentNullException("pdfDocument");
            this.pdfDocument = pdfDocument;
            operations = new List<Operation>();
        }

        /// <summary>
        /// List of operations
        /// </summary>
        internal List<Operation> Operations {
            get { return operations; }
        }

        /// <summary>
        /// Executes the operations and returns the Pdf document.
        /// </summary>
        /// <returns>The created Pdf file</returns>
        public IPdfDocument Execute() {
            ExecuteInternal();
            return pdfDocument;
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the workflow steps.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        private void ExecuteInternal() {
            foreach (Operation operation in operations) {
                // Operations run in list order, and an exception stops the ones after it.
                operation.Execute();
            }
        }

        /// <summary>
        /// Releases all resources used by the PdfExportWorkflow.
        /// </summary>
        /// <param name="disposing">Is true the dispose method has been called directly or indirectly by a usercode
        ///   else if false it has been call by the runtime from inside the finalizer.</param>
        private void Dispose(bool disposing) {
            if (disposing) {
                // Only operations that implement IDisposable are disposed; the document itself is
                // not.
                foreach (IDisposable op in operations.OfType<IDisposable>()) {
                    op.Dispose();
                }
            }
        }


    }
}
