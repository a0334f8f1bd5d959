/*
 * Exports an HTML text area by wrapping an HtmlTextAreaWebView as a child canvas view and placing
 * it inside the padded visual content box. The child is created in the constructor. Layout then
 * sizes it and records its bounds in canvasBounds. The client reads those bounds through the
 * "GetLayout" read method, whose result also carries the canvas view id and DOM id. Layout should
 * run before "GetLayout" is read, or the reported bounds stay at the empty default rectangle.
 */
using System.Drawing;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Export;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Export
{
    /// <summary>
    /// This class is responsible for exporting a HTML text area when not in web server mode. In web server mode
    /// HTML text areas acts the same as viewing them in the client and thus uses a different implementation for
    /// exporting.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class HtmlTextAreaExportView : NestingWebView<HtmlTextArea>, IVisualContentExportView
    {
        /// <summary>
        /// Inner canvas rectangle, relative to this view; written only by Layout and reported by
        /// the "GetLayout" read.
        /// </summary>
        private Rectangle canvasBounds;
        private readonly ICanvasExportView canvasWebView;

        public HtmlTextAreaExportView(HtmlTextArea model)
            : base(model)
        {
            // Added as a child at construction, so its id and DOM id exist before any read or
            // script generation asks for them.
            this.canvasWebView = this.AddChild(new HtmlTextAreaWebView(model));
        }

        protected override IReadResult InvokeReadImpl(string method, string args, HtmlTextArea snapshotNode, ReadContext readContext)
        {
            switch (method)
            {
                // Gives the client what it needs to find and place the nested canvas: its view id,
                // its DOM id and the padded bounds from the last Layout call.
                case "GetLayout":
                    return new JsonBundle
                        {
                            {"canvasViewId", this.canvasWebView.Id},
                            {"canvasDomId", this.canvasWebView.GetDomId()},
                            {"canvasBounds", this.canvasBounds.ToBundle()}
                        }.AsReadResult();
            }

            // Any other read method is handled by the base view.
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        #region IVisualContentExportView Members

        public void Layout(Box visualContentBox, Size size, int trellisPageIndex)
        {
            // This view and the child canvas both take the export layout box as their container
            // box and lock it, so they use the same padding.
            this.LiveContainerBox = visualContentBox;
            this.LockContainerBox();
            this.Size = size;

            // The canvas fills the size minus the box padding; e.g. size 400x300 with padding left
            // 10, right 10, top 5, bottom 5 gives Rectangle(10, 5, 380, 290).
            var canvasBounds = new Rectangle(visualContentBox.PaddingLeft, visualContentBox.PaddingTop,
                                             size.Width - visualContentBox.PaddingLeft - visualContentBox.PaddingRight,
                                             size.Height - visualContentBox.PaddingTop - visualContentBox.PaddingBottom);
            this.canvasBounds = canvasBounds;
            canvasWebView.Size = canvasBounds.Size;
            this.canvasWebView.LiveContainerBox = visualContentBox;
            this.canvasWebView.LockContainerBox(); // because it doesn't get rendered otherwise
        }

        public void AddChildren(ExportSettings exportSettings)
        {

        }

        #endregion

        protected override string GetContentCore(HtmlTextArea snapshotNode)
        {
            return null;
        }

        protected override void GetInitializationScriptCore(System.Text.StringBuilder scriptBuilder, HtmlTextArea snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            // Appended after the base script; passes this view's DOM id and view id to the
            // client-side visual content initializer.
            scriptBuilder.AppendFormat("Elteno.Export.View.initializeVisualContent('{0}', '{1}');",
                                         this.GetDomId(), this.Id);
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
        }
    }

}
