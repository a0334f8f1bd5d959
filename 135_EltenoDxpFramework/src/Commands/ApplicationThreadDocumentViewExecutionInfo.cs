/*
 * Gives an execution info its document view through a stored analysis view, and passes the
 * execution state to the base class.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Commands
{
    internal sealed class ApplicationThreadDocumentViewExecutionInfo : DocumentViewExecutionInfo
    {
        private readonly AnalysisView analysisView;

        public ApplicationThreadDocumentViewExecutionInfo(AnalysisView analysisView, DocumentViewExecutionState executionState)
            : base(executionState)
        {
            this.analysisView = analysisView;
        }

        /// <summary>
        /// Returns null when no analysis view was given; otherwise reads the view's DocumentView
        /// fresh on each access instead of storing it.
        /// </summary>
        public override DocumentView DocumentViewUnsafe =>
            analysisView?.DocumentView;
    }
}
