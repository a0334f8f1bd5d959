/*
 * Binds a zoomable document node to ZoomSliderWebView as a script node, and attaches the view's
 * event handlers once services are available.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal class ZoomSliderWebViewControl : Elteno.Dxp.Web.Forms.Visuals.WebViewControl<DocumentNode, ZoomSliderWebView>
    {
        public ZoomSliderWebViewControl(IZoomable model)
            : base((DocumentNode)model)
        {
        }

        protected override bool IsScriptNode
        {
            get { return true; }
        }

        protected override void ServicesAvailable()
        {
            base.ServicesAvailable();

            this.View.AttachEventHandlers();
        }
    }
}
