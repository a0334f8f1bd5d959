/*
 * Exports a custom visual as a server-rendered PNG instead of HTML. GetContentCore returns null.
 * GetImageDataCore asks the document's RenderManager for a PNG of the view's current size and
 * draws the visual into it with RenderObsoleteDoNotUse. The initialization script gives a
 * client-side initializer the size and an image URL built with the key "RenderResult". Because
 * Size is assigned in Layout, the size used for the image and the script is the one set by the
 * last Layout call.
 */
using System;
using log4net;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System.Drawing;
using System.Text;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class CustomVisualFallbackExportView : NestingWebView<CustomVisual>, IVisualContentExportView
    {
        public CustomVisualFallbackExportView(CustomVisual model)
            : base(model)
        {
        }

        protected override string GetContentCore(CustomVisual snapshotNode)
        {
            // No HTML is produced; the picture reaches the page through the script's image URL.
            return null;
        }

        protected override ImageData GetImageDataCore(CustomVisual snapshotNode, string key)
        {
            // A document without a RenderManager service yields no image data.
            Elteno.Dxp.Application.Visuals.Components.RenderManager fileService = Model.Context.GetService<Elteno.Dxp.Application.Visuals.Components.RenderManager>();
            if (fileService == null) { return null; }
            Action<RenderContext> renderAction = context =>
            {
                // Render failures are logged and swallowed, so RenderPngStream still returns a PNG
                // even if drawing failed partway.
                try
                {
                    // The rectangle always starts at the origin; Size 300x200 gives Rectangle(0,
                    // 0, 300, 200).
                    Model.RenderObsoleteDoNotUse(context.Graphics, new Rectangle(0, 0, Size.Width, Size.Height));
                }
                catch (Exception ex)
                {
                    logger.Error("CustomVisual of type " + Model.GetType() + " failed to render for export", ex);
                }
            };
            return ImageData.Create(fileService.RenderPngStream(Size.Width, Size.Height, ContainerBox, renderAction), false);
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, CustomVisual snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);

            // GetImageDataCore ignores its key, so this URL returns the same render whatever key
            // is used.
            var imageUrl = ImageUrlGenerator("RenderResult");

            var data = new JsonBundle()
                .Add("size", Size.ToBundle())
                .Add("imageUrl", imageUrl);

            // The script passes the DOM id in single quotes and the bundle as JSON, for example
            // initializeCustomVisual('id', {"size":...,"imageUrl":...}).
            scriptBuilder.AppendFormat(@"Elteno.Export.View.initializeCustomVisual('{0}', {1});", this.GetDomId(), data.ToJson());
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        /// <summary>
        /// The logger is static and shared by every instance.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(CustomVisualFallbackExportView));

        #region IVisualContentExportView Members

        /// <summary>
        /// There are no child views; the exported content is the image alone.
        /// </summary>
        void IVisualContentExportView.AddChildren(ExportSettings exportSettings)
        {
        }

        void IVisualContentExportView.Layout(Box visualContentBox, Size size, int trellisPageIndex)
        {
            // Only this view is laid out; the box is locked after it is assigned, and Size
            // determines the render dimensions.
            LiveContainerBox = visualContentBox;
            LockContainerBox();
            Size = size;
        }
        #endregion
    }
}
