/*
 * A Forms-client FX panel view that adds nothing of its own and passes the document and view
 * straight to FxPanelWebViewImpl.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Forms.WebView
{
    internal class FormsFxPanelWebViewImpl : FxPanelWebViewImpl
    {

        public FormsFxPanelWebViewImpl(Document document, IAnalysisWebView implSpecificView)
            : base(document, implSpecificView)
        {
        }
    }
}
