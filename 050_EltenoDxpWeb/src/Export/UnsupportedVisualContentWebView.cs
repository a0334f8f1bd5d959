/*
 * Renders a placeholder for visual content that has no export view. It produces no HTML content
 * and instead emits a client script call carrying a message, an optional background image URL and
 * the snapshot title. Layout adopts the given box and size directly.
 */
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class
        UnsupportedVisualContentWebView<T> : WebView<T>, IVisualContentExportView where T : VisualContent
    {
        private readonly string backgroundImageUrl;
        private readonly string message;

        public UnsupportedVisualContentWebView(T model, string message, string backgroundImageUrl)
            : base(model)
        {
            this.message = message;
            this.backgroundImageUrl = backgroundImageUrl;
        }

        /// <summary>
        /// Defaults to the resource message and an empty image URL.
        /// </summary>
        public UnsupportedVisualContentWebView(T model)
            : this(model, WebControlResources.UnsupportedVisualDefaultMessage, string.Empty)
        {
        }

        protected override string GetContentCore(T snapshotNode)
        {
            // Null content leaves all rendering to the initialization script below.
            return null;
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, T snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
            var initParams = new JsonBundle()
                .Add("imageUrl", backgroundImageUrl)
                .Add("message", message)
                .Add("title", snapshotNode.Title);
            // The DOM id is written inside single quotes and the parameters as a JSON object
            // literal.
            scriptBuilder.AppendFormat("Elteno.Export.View.initializeUnsupportedVisual('{0}', {1});",
                this.GetDomId(), initParams.ToJson());
        }

        void IVisualContentExportView.AddChildren(ExportSettings exportSettings)
        {
            // No child views in this one.
        }

        void IVisualContentExportView.Layout(Box visualContentBox, Size size, int trellisPageIndex)
        {
            // The trellis page index is ignored; the box is taken as the container and locked
            // before the size is set.
            LiveContainerBox = visualContentBox;
            LockContainerBox();
            Size = size;
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
        }
    }
}
