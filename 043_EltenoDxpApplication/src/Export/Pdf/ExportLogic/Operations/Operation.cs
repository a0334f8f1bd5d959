/*
 * Abstract base for the export steps. Callers read OperationDescription and PdfPageCount, then
 * call Execute, which forwards to the subclass's ExecuteCore. TryReportProgress and CheckCancel
 * let subclasses reach the ambient progress from ProgressService, and both do nothing when no
 * progress is present.
 */
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations
{
    /// <summary>
    /// An operation for the export operations. Inherit from this class to conduct other operations.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class Operation
    {
        #region properties

        /// <summary>
        /// Gets the description of the operation.
        /// </summary>
        public abstract string OperationDescription
        {
            get;
        }

        /// <summary>
        /// Gets the number of PDF pages that this operation will output.
        /// </summary>
        public abstract int PdfPageCount
        {
            get;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Executes the operation.
        /// </summary>
        protected abstract void ExecuteCore();

        #endregion

        #region internal methods

        /// <summary>
        /// Executes the operation.
        /// </summary>
        internal void Execute()
        {
            // Execute adds no work of its own, so all the work and any exception, including a
            // cancellation from CheckCancel, come from ExecuteCore.
            ExecuteCore();
        }

        #endregion

        #region protected static methods

        /// <summary>
        /// Tries to report progress.
        /// </summary>
        protected static void TryReportProgress()
        {
            // Progress could be null in the case that the task is being run somewhere other than a WorkerTask.
            if (ProgressService.CurrentProgress != null)
            {
                // TryReportProgress is called on the ambient progress; CheckCancel below is the
                // call that can stop an operation.
                ProgressService.CurrentProgress.TryReportProgress();
            }
        }

        /// <summary>
        /// Performs an explicit check on cancellation status. If cancellation has been requested, calling this method
        /// will result in an OperationCanceledException being thrown.
        /// </summary>
        protected static void CheckCancel()
        {
            // Progress could be null in the case that the task is being run somewhere other than a WorkerTask.
            if (ProgressService.CurrentProgress != null)
            {
                ProgressService.CurrentProgress.CheckCancel();
            }
        }

        #endregion
    }
}
