/*
 * Wraps an analysis view, which may be null, and exposes its document view; a null analysis view
 * gives a null DocumentView instead of throwing.
 */
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class AnalysisViewOverride
    {
        private readonly AnalysisView analysisView;

        public AnalysisViewOverride(AnalysisView analysisView)
        {
            this.analysisView = analysisView;
        }

        public DocumentView DocumentView
        {
            get { return (analysisView == null ? null : analysisView.DocumentView); }
        }
    }
}
