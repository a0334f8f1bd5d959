using System;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.DragDrop;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Forms.WebView
{
    /// <summary>
    /// A special web control that hosts a winforms control on a background layer, such that web content
    /// from the page can be placed on top of a specific area. This works because the container panel, that
    /// this control uses to host the winforms control, is placed behind the main web form, which has a
    /// transparent background color.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ControlHostWebControl : WebControlBase, IControlHostWebControl
    {
        /// <summary>
        /// A specialized panel used to host the hosted control. It contains some special cross-platform hooks
        /// that is utilized for drag and drop support.
        /// </summary>
        private class ContainerPanel : Panel, IHierarchicalDropTarget
        {
            private readonly Action dragStartAction;

            public ContainerPanel()
            { }

            public ContainerPanel(Action dragStartAction)
            {
                this.dragStartAction = dragStartAction;
            }

            /// <summary>
            /// Always refuses the drop itself; asking this panel whether it accepts a drop serves
            /// only as the hook that triggers the drag-start action, such as the snapshot preview.
            /// </summary>
            public bool AcceptsDrop(DragEventArgs e)
            {
                if (dragStartAction != null)
                {
                    dragStartAction();
                }
                return false;
            }

            public void DragLeave(Control c, EventArgs e)
            { }

            public void PerformDrop(DragEventArgs e)
            { }
        }

        /// <summary>
        /// The control that this control host hosts in the background.
        /// </summary>
        private readonly Control control;

        /// <summary>
        /// The container panel, that holds the hosted control.
        /// </summary>
        private Control containerControl;

        /// <summary>
        /// The drop target area controller for the model, if a visualization.
        /// </summary>
        private DropTargetAreaControllerWebView dropTargetAreaControllerWebView;

        /// <summary>
        /// The model that is rendered in the control. It's type is usually a visualization or a property
        /// control, but these are not guaranteed.
        /// </summary>
        private readonly DocumentNode model;

        /// <summary>
        /// The scroll offset.
        /// </summary>
        private Point scrollOffset = Point.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlHostWebControl"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="control">The control.</param>
        private ControlHostWebControl(DocumentNode model, Control control)
        {
            this.model = model;
            this.control = control;

            // The snapshot preview is tied to the panel's drop check, so the preview is prepared
            // when a drag first reaches the hosted area.
            containerControl = new ContainerPanel(ShowSnapshotImage)
            {
                BackColor = Color.White,
                AllowDrop = true,
            };
            // Drag-over events are passed on through the drag-drop helper so that hierarchical
            // drop handling still sees drags over the panel.
            ContainerControl.DragOver += (sender, args) => DragDropHelper.DispatchDragOver(ContainerControl, args);
            ContainerControl.Controls.Add(this.control);
        }

        /// <summary>
        /// Gets the container control.
        /// </summary>
        public Control ContainerControl
        {
            get { return containerControl; }
        }

        /// <summary>
        /// Gets the model.
        /// </summary>
        public DocumentNode Model
        {
             get { return model; }
        }

        /// <summary>
        /// Tries to create a controlhost from the specified model. The model must be
        /// a type that can be handled in the view registry as a System.Windows.Forms.Control.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="controlHost">The output control host.</param>
        /// <returns></returns>
        public static bool TryCreate(DocumentNode model, out ControlHostWebControl controlHost)
        {
            Robustness.ValidateArgumentNotNull("model", model);
            // The view registry decides whether the model has a Windows Forms view; a view of any
            // other type is treated the same as no view.
            var view = model.Context.GetService<ViewRegistry>().CreateView(typeof(Control), model) as Control;
            if (view == null)
            {
                controlHost = null;
                return false;
            }

            controlHost = new ControlHostWebControl(model, view);
            return true;
        }

        /// <summary>
        /// Determines whether this instance hosts the given control.
        /// </summary>
        /// <param name="ctrl">The control.</param>
        /// <returns>
        ///   <c>true</c> if the control is hosted; otherwise, <c>false</c>.
        /// </returns>
        public bool Hosts(Control ctrl)
        {
            // Counts the panel itself and any control nested inside it, such as children of the
            // hosted control.
            return ctrl == ContainerControl || ContainerControl.Contains(ctrl);
        }

        /// <summary>
        /// Sets the scroll offset.
        /// </summary>
        /// <param name="offset">The target scroll offset.</param>
        public void SetScrollOffset(Point offset)
        {
            // An unchanged offset skips the bounds recalculation and the service lookup in
            // UpdateBounds.
            if (scrollOffset != offset)
            {
                scrollOffset = offset;
                UpdateBounds();
            }
        }

        /// <summary>
        /// Sets the visibility of the control.
        /// </summary>
        /// <param name="visible">Whether to show the control or not.</param>
        public void SetVisibility(bool visible)
        {
            containerControl.Visible = visible;
        }

        /// <summary>
        /// Updates the bounds of the hosted controls.
        /// </summary>
        public void UpdateBounds()
        {
            var clientSize = ClientSize;
            var absoluteControlLocation = AbsoluteLocation;
            var host = this.RequireService<BackgroundControlHost>();

            // Converts the web-relative location into the coordinate space of the background host,
            // so the panel behind the transparent page lines up with this control's area.
            absoluteControlLocation.Offset(host.WebControlOrigin);

            // Systematically moving the hosted control opposite of the scrolling, such that it looks like the hosted control 
            // is moving in the background but it is rather the webcontrol moving with the background top-layer when scrolling 
            absoluteControlLocation.Offset(scrollOffset.X * -1, scrollOffset.Y * -1);

            ContainerControl.Bounds = new Rectangle(absoluteControlLocation, clientSize);
            // The hosted control fills the panel from its own origin; only the panel is moved, so
            // the hosted control never needs repositioning on scroll.
            control.Bounds = new Rectangle(Point.Empty, clientSize);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="ControlHostWebControl"/>, and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the panel also disposes the hosted control, which was added to its
                // Controls collection; the field is cleared so a second Dispose call does nothing.
                if (containerControl != null)
                {
                    containerControl.Dispose();
                    containerControl = null;
                }

                // Null for non-visualization models or before services were available.
                if (dropTargetAreaControllerWebView != null)
                {
                    dropTargetAreaControllerWebView.Dispose();
                    dropTargetAreaControllerWebView = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the content of the web control as an HTML div.
        /// </summary>
        /// <returns>The HTML div.</returns>
        protected override HtmlDiv GetContent()
        {
            HtmlDiv div = base.GetContent();
            // The transparent color lets the panel behind the page show through this control's
            // area; the same color is passed to the drag-enter script.
            div.BackColor = TransparentBrowser.TransparentColor;
            return div;
        }

        /// <summary>
        /// Gets the content initialization scripts.
        /// </summary>
        /// <param name="scripts">The scripts collection.</param>
        protected override void GetContentInitializationScripts(ScriptChanges scripts)
        {
            base.GetContentInitializationScripts(scripts);

            // The droppable script is added only for visualizations, since only those get a drop
            // target area controller in ServicesAvailable.
            if (dropTargetAreaControllerWebView != null)
            {
                var scriptChange = new ScriptChange("Elteno.DragDrop.initializeDroppableWithTargetArea('#{0}', '{1}');", Id, dropTargetAreaControllerWebView.Id);
                scripts.Add(scriptChange);
            }
        }

        /// <summary>
        /// Called when the web control is resized.
        /// </summary>
        /// <param name="availableArea">The available area.</param>
        protected override void OnResize(Rectangle availableArea)
        {
            base.OnResize(availableArea);
            UpdateBounds();
        }

        /// <summary>
        /// Called when services are available.
        /// </summary>
        protected override void ServicesAvailable()
        {
            base.ServicesAvailable();

            // Setup drop of files
            var visualization = model as Visualization;
            if (visualization != null)
            {
                // Runs only when the model is a Visualization; for other models the controller
                // stays null and no drop script is emitted.
                dropTargetAreaControllerWebView = DropTargetAreaControllerWebView.Create(visualization, this.GetService<IWebAnalysis>());
            }

            // Registration with the background host and the first bounds update wait until
            // services exist, because UpdateBounds requires the BackgroundControlHost service.
            var host = this.RequireService<BackgroundControlHost>();
            host.AddControl(this);

            UpdateBounds();
            control.BringToFront(); // Force the winforms control to be visible again. Somehow it can get occluded by other controls.
        }

        private void OnThemeBackgroundColorChanged(object sender, EventArgs e)
        {
            InvalidateContent();
        }

        /// <summary>
        /// Stores snapshot image data in a variable and show a red image to indicate a drop operation is supported. The image is drawn on top of the visualization. 
        /// It is ineffective to draw the visualization with snapshot image since the visualization is also a winForm control.
        /// </summary>
        private void ShowSnapshotImage()
        {
            string imgData;
            // The snapshot has the hosted control's current size; a zero width or height reaches
            // the Bitmap constructor unchanged.
            using (var bmp = new Bitmap(control.Size.Width, control.Size.Height))
            {
                control.DrawToBitmap(bmp, new Rectangle(Point.Empty, control.Size));
                using (var si = bmp.ConvertToSfImage(false))
                {
                    // It is necessary to increase the limit to 2097152 if DraggableColumnArea in Desktop panel is used.
                    const int threshold = 2097152;
                    imgData = si.ToEmbeddedImageUrl(true);

                    // The conservative count for altering javascript.
                    const int extraSize = 10000;
                    // Skips the preview when the image URL plus a 10000-character margin for the
                    // surrounding script would exceed 2097152 characters; no dragEnter script is
                    // queued, so the drag continues without a snapshot.
                    if (imgData.Length + extraSize > threshold)
                    {
                        return;
                    }
                }
            }
            // Queued only after the bitmap and image are disposed; imgData is a string, so it
            // stays valid after both using blocks end.
            EnqueueScript("dragEnter", sb =>
            {
                sb.AppendFormat("Elteno.DragDrop.onDragEnterInDroppableWithTargetArea('#{0}', '{1}', '{2}');",
                    Id, imgData, ColorTranslator.ToHtml(TransparentBrowser.TransparentColor));
            });
        }
    }
}
