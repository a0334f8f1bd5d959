/*
 * Exports a custom visual by wrapping an existing CustomVisualView. The constructor takes
 * ownership of the view and puts it into static mode. Content, initialization script and layout
 * are then forwarded to the inner custom view obtained through the view's facade interface. The
 * outer HTML is a relatively positioned div carrying this view's Id around the inner content.
 * Layout gives the same container box and size to this view and to the inner one. OnUpdateRequired
 * is empty, so update requests are ignored.
 */
using System.Drawing;
using System.Text;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class CustomVisualExportView : NestingWebView<CustomVisual>, IVisualContentExportView
    {
        /// <summary>
        /// This view owns the wrapped view; Dispose disposes it and clears the field.
        /// </summary>
        private CustomVisualView view;

        public CustomVisualExportView(CustomVisual customVisual, CustomVisualView view)
            : base(customVisual)
        {
            Robustness.ValidateArgumentNotNull("customVisual", customVisual);
            Robustness.ValidateArgumentNotNull("view", view);

            this.view = view;
            view.SetStatic();
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the field after disposal makes a second Dispose call skip this block.
            if (disposing && view != null)
            {
                view.Dispose();
                view = null;
            }

            base.Dispose(disposing);
        }

        private CustomView<CustomVisual> CustomView
        {
            get
            {
                // The cast throws InvalidCastException if the view does not implement the facade
                // interface.
                return ((ICustomViewFacade<CustomVisual>)view).GetImplWebView();
            }
        }

        protected override string GetContentCore(CustomVisual snapshotNode)
        {
            // Example: Id "v1" with inner content X gives <div id="v1" style="position: relative;
            // display: block;">X</div>.
            return Localization.FormatInvariant(@"<div id=""{0}"" style=""position: relative; display: block;"">{1}</div>", Id, CustomView.GetContent());
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, CustomVisual snapshotNode)
        {
            // The base script is emitted before the inner view's scripts.
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
            scriptBuilder.AppendLine(CustomView.GetInitializationScripts());
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        #region IVisualContentExportView Members

        void IVisualContentExportView.AddChildren(ExportSettings exportSettings)
        {
            AddChild(CustomView);
        }

        void IVisualContentExportView.Layout(Box visualContentBox, Size size, int trellisPageIndex)
        {
            // The box is assigned before it is locked, and the inner view receives the same box,
            // lock and size so that both levels agree.
            LiveContainerBox = visualContentBox;
            LockContainerBox();
            Size = size;

            var customView = CustomView;
            customView.LiveContainerBox = visualContentBox;
            customView.LockContainerBox();
            customView.Size = size;
        }
        #endregion
    }
}
