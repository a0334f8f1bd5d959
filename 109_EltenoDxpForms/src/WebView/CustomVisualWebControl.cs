/*
 * Web-side wrapper around a custom visual that hosts its Windows Forms control and builds the
 * header buttons of its panel. The constructor tries to create the hosted control. When that
 * succeeds, it wires page property changes to the control's visibility, and wires focus entry on
 * the control to making this visual the active one. A registered title bar extension supplies the
 * Windows Forms buttons and menus. Those buttons are placed on a hidden ToolStrip and wrapped as
 * web buttons that forward clicks and track their visibility. Button changes are reported through
 * ButtonsUpdated, so the header can ask for the button lists again.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.WebView {
    using TitleBarExtension = global::Elteno.Dxp.Forms.Components.TitleBarExtension;
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
    internal sealed class CustomVisualWebControl : WebControlBase, IControlHostWebControl, IExtendedPanelViewHeaderButtonProvider {
        private readonly ControlHostWebControl control;
        
        private readonly CustomVisual model;
        
        private ToolStrip buttonToolStrip;
        
        private TitleBarExtension titleBarExtension;
        
        /// <summary>
        /// If the hosted control cannot be created, no handlers are attached, Visible stays false
        /// and AttachChildren adds nothing.
        /// </summary>
        public CustomVisualWebControl(CustomVisual model) {
            Robustness.ValidateArgumentNotNull("model", model);
            this.model = model;
            if (ControlHostWebControl.TryCreate(model, out this.control)) {
                ControlHostWebControl ctrl = Robustness.ValidateNotNull(this.control);
                // The page that owns this visual supplies the maximize setting and the active
                // visual reference used by both handlers below.
                Page page = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)(model)).Context.GetAncestor<Page>();
                base.EventManager.AddEventHandler(() =>  {
                    bool show = true;
                    if (page.ShowActiveVisualMaximized) {
                        // When the page shows the active visual maximized, the control is shown
                        // only if this model's visual is the active one; otherwise every such
                        // control stays visible.
                        show = object.ReferenceEquals(page.ActiveVisualReference, ((Elteno.Dxp.Application.Visuals.VisualContent)(model)).Visual);
                    }
                    ctrl.SetVisibility(show);
                }, Trigger.CreatePropertyTrigger(page, Page.PropertyNames.ShowActiveVisualMaximized, Page.PropertyNames.ActiveVisualReference));
                ctrl.ContainerControl.Enter += (object sender, EventArgs args) =>  {
                    using (this.BeginUseDocumentView()) {
                        // The active visual is changed only while the node is still in the
                        // document and the command history allows a command on the model.
                        if (((Elteno.Dxp.Framework.DocumentModel.DocumentNode)(this.model)).IsAttached && CommandHistory.CanDoCommand(this.model)) {
                            page.ActiveVisualReference = ((Elteno.Dxp.Application.Visuals.VisualContent)(this.model)).Visual;
                        }
                    }
                };
            }
        }
        
        /// <summary>
        /// Raised when a wrapped button changes visibility or the extension asks for the title bar
        /// to be repopulated, so that consumers fetch the header buttons again.
        /// </summary>
        public event System.EventHandler ButtonsUpdated;
        
        public bool IsAttached {
            get {
                return ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)(this.model)).IsAttached;
            }
        }
        
        /// <summary>
        /// Visibility depends only on whether the hosted control was created.
        /// </summary>
        public override bool Visible {
            get {
                return this.control != null;
            }
        }
        
        /// <summary>
        /// Edit properties is offered only when it is supported and this visual is the page
        /// manager's current active visual.
        /// </summary>
        private bool IsEditPropertiesEnabled {
            get {
                if ((this.IsEditPropertiesSupported == false)) {
                    return false;
                }
                return object.ReferenceEquals(this.GetService<Elteno.Dxp.Application.PageManager>().ActiveVisual, ((Elteno.Dxp.Application.Visuals.VisualContent)(this.model)).Visual);
            }
        }
        
        /// <summary>
        /// All four conditions must hold: author mode, the advanced visualization properties
        /// license feature, a registered extension, and that extension sinking edit properties.
        /// </summary>
        private bool IsEditPropertiesSupported {
            get {
                Elteno.Dxp.Framework.License.LicenseManager licManager = ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)(this.model)).Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
                return base.IsInAuthorMode 
                        && licManager.IsEnabled(Elteno.Dxp.Framework.Licenses.LicensedFeatures.AdvancedVisualizationProperties) 
                        && this.titleBarExtension != null 
                        && this.titleBarExtension.IsSinkingEditProperties;
            }
        }
        
        /// <summary>
        /// The iterator body runs only when it is enumerated, and each enumeration replaces the
        /// strip built by the previous one.
        /// </summary>
        public System.Collections.Generic.IEnumerable<WebControlBase> GetExtraPanelViewHeaderButtons() {
            TitleBarExtension extension = this.titleBarExtension;
            if ((extension == null)) {
                yield break;
            }
            this.DisposeButtonToolstrip();
            // Dock is set to None so that ButtonWrapper.OnResize can position the strip freely
            // under the web buttons.
            ToolStrip strip = new ToolStrip { Dock = System.Windows.Forms.DockStyle.None };
            // Each button needs a real owner control to have bounds and to perform clicks, so the
            // strip lives on the background host's parent control.
            this.GetService<BackgroundControlHost>().ParentControl.Controls.Add(strip);
            this.buttonToolStrip = strip;
            foreach (ToolStripButton button in extension.InvokePopulateTitleBar()) {
                strip.Items.Insert(0, button);
                // A visibility change of any underlying button raises ButtonsUpdated, because
                // ButtonWrapper.Visible reads that button directly.
                button.VisibleChanged += (object sender, EventArgs args) =>  {
                    this.OnButtonsUpdated();
                };
                yield return new ButtonWrapper(button);
            }
        }
        
        /// <summary>
        /// Builds a new list on each call; it is empty when no extension is registered.
        /// </summary>
        public System.Collections.Generic.IList<ButtonWebControl> GetPanelViewHeaderButtons() {
            System.Collections.Generic.List<ButtonWebControl> res = new System.Collections.Generic.List<ButtonWebControl>();
            // This size is used only for the edit properties button.
            Size buttonSize = new Size(24, 25);
            if (this.titleBarExtension != null) {
                if (this.IsEditPropertiesEnabled) {
                    ButtonWebControl editProperties = new ButtonWebControl(buttonSize);
                    editProperties.RenderClientSide = true;
                    editProperties.SvgImage = "Images/Buttons/Properties.svg";
                    editProperties.Click += (object sender, EventArgs<Point> args) =>  {
                        this.titleBarExtension.InvokeEditProperties(null);
                    };
                    res.Add(editProperties);
                }
                if (this.titleBarExtension.IsSinkingPopulateFeaturesMenu) {
                    // The features button is tied to this model's document node id.
                    VisualizationFeaturesButton featureButton = new VisualizationFeaturesButton(((Elteno.Dxp.Framework.DocumentModel.DocumentNode)(this.model)).DocumentNodeId, Guid.Empty);
                    featureButton.Click += (object sender, EventArgs<Point> args) =>  {
                        ContextMenuStrip menuStrip = new ContextMenuStrip();
                        menuStrip.Items.AddRange(this.titleBarExtension.InvokePopulateFeaturesMenu().Cast<ToolStripItem>().ToArray());
                        // The menu opens below the button's footprint, anchored at the click
                        // point; for example, a click at (200,5) on a 24x25 button opens it at
                        // (200,30).
                        Rectangle bounds = new Rectangle(args.Value, featureButton.AbsoluteBounds.Size);
                        menuStrip.Show(this.GetService<BackgroundControlHost>().ParentControl, new Point(bounds.Left, bounds.Bottom), ToolStripDropDownDirection.BelowRight);
                    };
                    res.Add(featureButton);
                }
            }
            return res;
        }
        
        /// <summary>
        /// Always yields a single comments button for this model.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ButtonSpecification> GetPanelViewHeaderNotificationButtons(WebControlBase invalidationTarget) {
            yield return new CommentsButtonSpecification(model, invalidationTarget);
        }
        
        /// <summary>
        /// The most recent extension replaces any earlier one for all later button queries, and the
        /// returned node id identifies this visual to the caller.
        /// </summary>
        public Guid RegisterTitleBarExtension(TitleBarExtension extension) {
            Robustness.ValidateArgumentNotNull("extension", extension);
            this.titleBarExtension = extension;
            this.titleBarExtension.PerformPopulateTitleBarRequested += this.PerformPopulateTitleBarRequested;
            return ((Elteno.Dxp.Framework.DocumentModel.DocumentNode)(this.model)).DocumentNodeId;
        }
        
        /// <summary>
        /// The hosted control, when it exists, fills the whole area of this web control.
        /// </summary>
        internal override void AttachChildren() {
            base.AttachChildren();
            if (this.control != null) {
                base.AddControl(this.control, Elteno.Dxp.Web.Forms.DockStyle.Fill);
            }
        }

        /// <summary>
        /// The base is disposed first, then the hosted control and the hidden button strip.
        /// </summary>
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if (disposing) {
                if (this.control != null) {
                    this.control.Dispose();
                }
                this.DisposeButtonToolstrip();
            }
        }
        
        private void DisposeButtonToolstrip() {
            ToolStrip strip = this.buttonToolStrip;
            // The field is cleared before disposal so that a later call finds null and does
            // nothing.
            this.buttonToolStrip = null;
            if ((strip != null)) {
                this.GetService<BackgroundControlHost>().ParentControl.Controls.Remove(strip);
                strip.Dispose();
            }
        }
        
        private void OnButtonsUpdated() {
            System.EventHandler handler = this.ButtonsUpdated;
            if ((handler != null)) {
                handler(this, EventArgs.Empty);
            }
        }
        
        private void PerformPopulateTitleBarRequested(object sender, EventArgs e) {
            this.OnButtonsUpdated();
        }
        
        /// <summary>
        /// Web button that stands in for a Windows Forms ToolStripButton in the panel header.
        /// </summary>
        private class ButtonWrapper : ButtonWebControl {
            private readonly ToolStripButton buttonImpl;

            public ButtonWrapper(ToolStripButton buttonImpl) {
                this.buttonImpl = buttonImpl;
                // The tooltip and image are copied once here, while visibility and clicks are
                // forwarded live.
                this.Tooltip = buttonImpl.ToolTipText;
                this.Click += this.ButtonClick;
                this.BackgroundPosition = "bottom";
                Image image = buttonImpl.Image;
                if ((image != null)) {
                    // The image is embedded in the URL, so the converted image is not needed after
                    // this call.
                    using (SfImage sfImage = image.ConvertToSfImage()) {
                        this.ImageUrl = sfImage.ToEmbeddedImageUrl(false);
                    }
                }
            }

            public override bool Visible { 
                get {
                    return this.buttonImpl.Visible;
                }
            }

            /// <summary>
            /// Moves the hidden strip so that the real button lies exactly under this web button,
            /// which keeps the two positions in line.
            /// </summary>
            protected override void OnResize(Rectangle availableArea) {
                base.OnResize(availableArea);
                ToolStrip strip = this.buttonImpl.Owner;
                if ((strip != null)) {
                    Point stripOffset = this.buttonImpl.Bounds.Location;
                    Point buttonLocation = this.AbsoluteLocation;
                    // Example: a web button at (100,10) whose real button sits at (24,0) in its
                    // strip moves the strip to (76,10).
                    buttonLocation.Offset(-stripOffset.X, -stripOffset.Y);
                    strip.Location = buttonLocation;
                }
            }
            
            /// <summary>
            /// Forwarding through PerformClick runs the handlers attached to the real button by the
            /// extension.
            /// </summary>
            private void ButtonClick(object sender, EventArgs e) {
                this.buttonImpl.PerformClick();
            }
        }
    }
}
