using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Forms.Visuals {
    /// <summary>
    /// Related to page layout where <see cref="PanelWebControl" />
    /// and <see cref="SheetWebControl" /> are laid out.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PanelAreaWebControl : SplitterModelWebControl {
        /// <summary>
        /// Holds the docked panels of one page region, stacked along the splitter orientation in
        /// docking index order.
        /// </summary>
        private readonly Page page;
        private readonly PanelRegion panelRegion;

        internal PanelAreaWebControl(Page page, Orientation orientation, PanelRegion panelRegion) : base(orientation) {
            this.page = page;
            this.panelRegion = panelRegion;
            // Rebuilds its children on the same panel changes that invalidate the page layout.
            EventManager.AddEventHandler(this.RebuildChildControls, Trigger.CreatePropertyTrigger(page.Panels, PanelCollection.PropertyNames.Items), Trigger.CreateSubTreeTrigger(page.Panels, typeof(Panel), Panel.PropertyNames.Visible, Panel.PropertyNames.DockingPlacement, Panel.PropertyNames.PanelState));
        }

        /// <summary>
        /// Gets sequence of panels contained in the viewing area.
        /// </summary>
        public IEnumerable<PanelWebControl> PanelWebControls => this.Controls.Where(c => c is PanelWebControl).Cast<PanelWebControl>();

        internal override void AttachChildren() {
            base.AttachChildren();
            this.RebuildChildControls();
        }

        protected override Box CreateBoxCore(Box parentBox) {
            string pseudoClass;
            switch (this.panelRegion) {
                case PanelRegion.Bottom:
                    pseudoClass = "bottom";
                    break;
                case PanelRegion.Right:
                    pseudoClass = "right";
                    break;
                case PanelRegion.Left:
                    pseudoClass = "left";
                    break;
                default:
                    // Only left, bottom and right regions are supported; any other value throws
                    // while the box is created.
                    throw new EnumNotImplementedException<PanelRegion>(this.panelRegion);
            }

            var box = new WebControlBox(ContainmentModel.PanelArea, this, parentBox);
            box.AddPseudoClass(pseudoClass);
            return box;
        }

        /// <summary>
        /// Overridden empty so the region pseudo class added in CreateBoxCore is kept.
        /// </summary>
        protected override void UpdatePseudoClasses() {
            // No pseudo classes should ever be updated.
        }

        private void RebuildChildControls() {
            var viewRegistry = this.GetService<ViewRegistry>();

            // A child counts as unchanged only if visibility and document node id both match the
            // panel at the same position.
            bool AreEqual(PanelWebControl first, Panel second) => first.Visible == second.Visible && first.Panel.DocumentNodeId == second.DocumentNodeId;

            // Data panels are never placed in a region, even when docked there and visible.
            var newPanels = this.page.Panels.Where(p => p.DockingPlacement.Region == this.panelRegion &&
                                 p.Visible && !(p is DataPanel)).OrderBy(p => p.DockingPlacement.Index).ToList();
            // Zip stops at the shorter sequence, so the count check that follows is needed to
            // catch added or removed panels.
            bool equal = this.PanelWebControls.Zip(newPanels, AreEqual).All(val => val);

            // Compares against all Controls, not only panel controls, so any non-panel child
            // forces a rebuild.
            if (newPanels.Count == this.Controls.Count && equal) {
                return;
            }

            // Old layouts and children are dropped before new ones are stacked so no stale child
            // survives.
            this.ClearLayouts();
            this.DisposeChildren();
            this.InvalidateContent();

            WebControlBase CreateChild(Panel panel) {
                // Try to create the regular a panel view, created through the view registry with the WebControlBase as view id.
                if (viewRegistry.CreateView<WebControlBase>(panel) is PanelWebControl panelWebControl) {
                    return panelWebControl;
                }

                // Try to create the panel view with typeof(Panel) as the default IUiEnvironment.
                if (viewRegistry.CreateView<IControlHostWebControl>(panel, typeof(Panel)) is PanelWebControl defaultPanelWebControl) {
                    // A default view that comes back hidden is disposed and the custom panel path
                    // is tried instead.
                    if  (defaultPanelWebControl.Visible) {
                        return defaultPanelWebControl;
                    }

                    defaultPanelWebControl.Dispose();
                }

                // If this is a CustomPanel, we check to see if the user has registered a unique CustomPanelView for it. If this is the case,
                // the CustomPanelView will have been registered with the actual type of the CustomPanel in the view registry. This allows
                // us to differentiate between internal panels, which do not expose a concrete class to their view type, and CustomPanel
                // implementations registered by the API user. It also allows us to differentiate between custom panels in the same assembly
                // (like analytic views). This avoids clashing the IUiEnvironment ids.
                if (panel is Dxp.Application.Extension.CustomPanel customPanel) {
                    var customPanelView = viewRegistry.CreateView<Dxp.Application.Extension.CustomPanelView>(customPanel);
                    if (!(customPanelView is null)) {
                        return new CustomPanelWebControl(customPanelView, customPanel);
                    }
                }

                return null;
            }

            void Stack(Panel panel) {
                // Without a web analysis service the control behaves as in author mode and shows
                // every visible panel.
                var showInViewing = this.GetService<IWebAnalysis>()?.IsInAuthorMode ?? true;
                // Outside author mode only panels marked visible in viewing are shown.
                if (panel.Visible && (showInViewing || panel.IsVisibleInViewing)) {
                    var child = CreateChild(panel);
                    // Null may be returned for unsupported panel types.
                    if (child != null) {
                        this.Stack(child);
                    }
                }
            }

            foreach (var panel in newPanels) {
                Stack(panel);
            }

            // We must update panel pseudo classes here, after the panels are guaranteed to be on a webpage.
            UpdatePanelsWithPseudoClasses();
        }

        /// <summary>
        /// Marks each panel with its position in the sequence; runs after stacking so every panel
        /// has its box.
        /// </summary>
        private void UpdatePanelsWithPseudoClasses() {
            var allPanels = this.PanelWebControls.ToArray();
            for (var i = 0; i < allPanels.Length; i++) {
                var box = allPanels[i].Box;
                // A panel whose box does not exist yet is skipped without pseudo classes.
                box?.AddPseudoClasses(PseudoClasses.ForSequenceElement(i, allPanels.Length));
            }
        }
    }
}
