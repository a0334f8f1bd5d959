/*
 * Lays out a page as nested splitters, with docked panels in left, bottom and right regions around
 * the sheet in the middle. Region sizes follow the page's span properties in both directions: a
 * splitter drag writes a span back to the page, and a span change on the page resizes the matching
 * splitter. A client "MovePanel" callback reorders docked panels. Each resize queues a script that
 * sends the client JSON describing the docked panels and the spans of the visible regions.
 */
using System;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals {
    /// <summary>
    /// Holds the page's splitter tree. The fields are created in AttachChildren and stay null until
    /// then, so the event handlers and GetPanelLayoutScript need the children to be attached first.
    /// </summary>
    internal class PageWebControl : WebControlBase {
        private readonly Page page;
        private PanelAreaWebControl bottomRegion;
        private SplitterModelWebControl bottomRegionContainer;
        private PanelAreaWebControl leftRegion;
        private SplitterModelWebControl leftRegionContainer;
        private PanelAreaWebControl rightRegion;
        private SplitterModelWebControl rightRegionContainer;
        private VisualPageWebControl visualPageWebControl;

        /// <summary>
        /// Creates an instance of <see cref="PageWebControl" />.
        /// </summary>
        public PageWebControl(Page page) {
            this.page = page;
            // Adding or removing a panel, or changing a panel's state, visibility or docking
            // placement, invalidates the layout. PanelAreaWebControl rebuilds its panels on the
            // same kinds of change.
            EventManager.AddEventHandler(this.InvalidateLayout, Trigger.CreatePropertyTrigger( page.Panels, PanelCollection.PropertyNames.Items), Trigger.CreateSubTreeTrigger(page.Panels, typeof(Panel), Panel.PropertyNames.PanelState, Panel.PropertyNames.Visible, Panel.PropertyNames.DockingPlacement));
            // Span changes on the page, including those written by the splitter callbacks below,
            // are pushed into the splitters' preferred sizes by UpdatePanelRegionSpans.
            EventManager.AddEventHandler(this.UpdatePanelRegionSpans, Trigger.CreatePropertyTrigger(page, Page.PropertyNames.PanelRegionSpanLeft, Page.PropertyNames.PanelRegionSpanBottom, Page.PropertyNames.PanelRegionSpanRight));
        }

        /// <summary>
        /// Gets <see cref="VisualPageWebControl" /> shown on the page within <see cref="PageWebControl" />.
        /// </summary>
        public VisualPageWebControl VisualPageWebControl => this.visualPageWebControl;

        protected override bool TriggerClientResize => true;

        internal override void AttachChildren() {
            base.AttachChildren();
            this.leftRegion = new PanelAreaWebControl(this.page, Elteno.Dxp.Application.Layout.Orientation.Vertical, PanelRegion.Left);
            this.bottomRegion = new PanelAreaWebControl(this.page, Elteno.Dxp.Application.Layout.Orientation.Horizontal, PanelRegion.Bottom);
            this.rightRegion = new PanelAreaWebControl(this.page, Elteno.Dxp.Application.Layout.Orientation.Vertical, PanelRegion.Right);
            // Each callback stores the span of the pane that holds its region. The left region is
            // stacked first, so it takes nearSpan. The bottom and right regions are stacked
            // second, so they take farSpan.
            this.leftRegionContainer = new SplitterModelWebControl(Elteno.Dxp.Application.Layout.Orientation.Horizontal, (nearSpan, farSpan) => { this.page.PanelRegionSpanLeft = nearSpan; });
            this.bottomRegionContainer = new SplitterModelWebControl(Elteno.Dxp.Application.Layout.Orientation.Vertical, (nearSpan, farSpan) => { this.page.PanelRegionSpanBottom = farSpan; });
            this.rightRegionContainer = new SplitterModelWebControl(Elteno.Dxp.Application.Layout.Orientation.Horizontal, (nearSpan, farSpan) => { this.page.PanelRegionSpanRight = farSpan; });
            this.visualPageWebControl = new VisualPageWebControl(this.page);

            // The sheet is built around the visual page control, so that control must exist before
            // this call.
            var sheetWebControl = SheetWebControl.Create(this.visualPageWebControl);

            // Resulting tree: leftRegionContainer holds leftRegion and bottomRegionContainer.
            // bottomRegionContainer holds rightRegionContainer and bottomRegion.
            // rightRegionContainer holds the sheet and rightRegion. The left region therefore
            // borders the whole of the rest, and the bottom region sits under the sheet and the
            // right region.
            this.AddControl(this.leftRegionContainer, DockStyle.Fill);
            // Only the three region panes are stacked with a span taken from the page.
            this.leftRegionContainer.Stack(this.leftRegion, this.page.PanelRegionSpanLeft);
            this.leftRegionContainer.Stack(this.bottomRegionContainer);

            this.bottomRegionContainer.Stack(this.rightRegionContainer);
            this.bottomRegionContainer.Stack(this.bottomRegion, this.page.PanelRegionSpanBottom);
            this.rightRegionContainer.Stack(sheetWebControl);
            this.rightRegionContainer.Stack(this.rightRegion, this.page.PanelRegionSpanRight);
        }

        protected override bool ApplyActionCore(string callbackIdentifier, string arguments) {
            // Returning false reports that this control did not handle the callback.
            if (!"MovePanel".Equals(callbackIdentifier, StringComparison.Ordinal)) {
                return false;
            }

            var args = JsonBundle.Deserialize(arguments);

            // A missing or unknown panel id ends the callback as handled, with nothing moved.
            if (!args.TryGetGuid("panelId", out var panelId) || (!this.page.Panels.TryGetPanel(panelId, out var panel))) {
                return true;
            }

            var targetRegionString = args.GetString("targetRegion");
            // Any value other than "bottom" or "right", including a missing one, means the left
            // region.
            PanelRegion targetRegion = PanelRegion.Left;
            if ("bottom".Equals(targetRegionString, StringComparison.Ordinal)) {
                targetRegion = PanelRegion.Bottom;
            } else if ("right".Equals(targetRegionString, StringComparison.Ordinal)) {
                targetRegion = PanelRegion.Right;
            }
            // Without a valid target panel, the panel is moved to index 0 of the target region.
            var index = 0;
            if (args.TryGetGuid("targetPanelId", out var targetPanelId) && this.page.Panels.TryGetPanel(targetPanelId, out var targetPanel)) {
                var insertBefore = args.GetBool("insertBefore");
                index = insertBefore ? targetPanel.DockingPlacement.Index : targetPanel.DockingPlacement.Index + 1;
                // The index is counted as if the moved panel were already out of its region. For
                // example, with the panel at index 1 and the target at 3 in the same region,
                // inserting after gives 4, which becomes 3.
                if (targetPanel.DockingPlacement.Region == panel.DockingPlacement.Region &&
                    index > panel.DockingPlacement.Index) {
                    index--;
                }
            }

            this.page.Panels.Move(panel, targetRegion, index);
            return true;
        }

        protected override Box CreateBoxCore(Box parentBox) => new WebControlBox(ContainmentModel.Page, this, parentBox);

        protected override void Dispose(bool disposing) {
            // Each field is disposed and then set to null, so a second Dispose call skips it.
            if (disposing) {
                if (this.bottomRegion != null) {
                    this.bottomRegion.Dispose();
                    this.bottomRegion = null;
                }

                if (this.bottomRegionContainer != null) {
                    this.bottomRegionContainer.Dispose();
                    this.bottomRegionContainer = null;
                }

                if (this.leftRegion != null) {
                    this.leftRegion.Dispose();
                    this.leftRegion = null;
                }

                if (this.leftRegionContainer != null) {
                    this.leftRegionContainer.Dispose();
                    this.leftRegionContainer = null;
                }

                if (this.rightRegion != null) {
                    this.rightRegion.Dispose();
                    this.rightRegion = null;
                }

                if (this.rightRegionContainer != null) {
                    this.rightRegionContainer.Dispose();
                    this.rightRegionContainer = null;
                }

                if (this.visualPageWebControl != null) {
                    this.visualPageWebControl.Dispose();
                    this.visualPageWebControl = null;
                }
            }

            base.Dispose(disposing);
        }

        protected override void GetContentInitializationScripts(System.Text.StringBuilder scriptBuilder) {
            base.GetContentInitializationScripts(scriptBuilder);
            // Raises a client event on the document body whenever the page content is initialized.
            scriptBuilder.Append(@"$(document.body).trigger('sf-page-changed');");
        }

        protected override void OnResize(Rectangle availableArea) {
            base.OnResize(availableArea);
            // The layout script is queued under the name "UpdatePanelLayout" and is built when the
            // queue runs, so it reads the spans and panels current at that time.
            this.EnqueueScript("UpdatePanelLayout", sb => {
                sb.Append(this.GetPanelLayoutScript());
            });
        }

        private string GetPanelLayoutScript() {
            var bundle = new JsonBundle();
            bundle["pageControlId"] = this.Id; // the id of the page element
            bundle["pageId"] = ((DocumentNode)this.page).DocumentNodeId;
            var panels = new System.Collections.Generic.List<JsonBundle>();
            // Panels are listed left region first, then bottom, then right, each in its control
            // order.
            foreach (var child in this.leftRegion.PanelWebControls.Concat(this.bottomRegion.PanelWebControls).Concat(this.rightRegion.PanelWebControls)) {
                var panel = child.Panel;
                // Panels that are not docked are left out of the client layout.
                if (panel.PanelState == PanelState.Docked) {
                    var element = new JsonBundle();
                    element["panelId"] = ((DocumentNode)panel).DocumentNodeId;
                    element["controlId"] = child.Id;
                    switch (panel.DockingPlacement.Region) {
                        case PanelRegion.Bottom:
                            element["region"] = "bottom"; // the placement of the panel
                            break;
                        case PanelRegion.Left:
                            element["region"] = "left"; // the placement of the panel
                            break;
                        case PanelRegion.Right:
                            element["region"] = "right"; // the placement of the panel
                            break;
                        // A region outside these three leaves the "region" key unset for that
                        // panel.
                        default:
                            break;
                    }
                    panels.Add(element);
                }
            }
            bundle["panels"] = panels;
            bundle["visualPageControlId"] = this.visualPageWebControl.Id; // id of the visual page element
            // A span is sent only for a region that is visible.
            if (this.leftRegion.Visible) {
                bundle["leftAreaSpan"] = this.page.PanelRegionSpanLeft;
            }
            if (this.bottomRegion.Visible) {
                bundle["bottomAreaSpan"] = this.page.PanelRegionSpanBottom;
            }
            if (this.rightRegion.Visible) {
                bundle["rightAreaSpan"] = this.page.PanelRegionSpanRight;
            }
            // Formats with invariant culture, so numbers in the JSON do not depend on the server
            // locale.
            return Internal.Utilities.Localization.FormatInvariant("Elteno.PanelLayout.init({0});", bundle.ToJson());
        }

        /// <summary>
        /// Applies the page's stored spans to the matching region pane in each splitter.
        /// </summary>
        private void UpdatePanelRegionSpans() {
            this.leftRegionContainer.UpdatePreferredSize(this.leftRegion, this.page.PanelRegionSpanLeft);
            this.bottomRegionContainer.UpdatePreferredSize(this.bottomRegion, this.page.PanelRegionSpanBottom);
            this.rightRegionContainer.UpdatePreferredSize(this.rightRegion, this.page.PanelRegionSpanRight);
        }
    }
}
