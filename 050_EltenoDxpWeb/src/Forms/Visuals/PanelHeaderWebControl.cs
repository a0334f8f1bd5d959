/*
 * Draws a panel's header bar: the display name, plus a right-docked button group holding close,
 * undock and subclass-supplied buttons. Clicking a button changes the panel's Visible or
 * PanelState on the server. Client script is then given the header, panel and page ids.
 */
using System.Drawing;
using System.Collections.Generic;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Web.HtmlControls;
using Elteno.Dxp.Application.Layout;

namespace Elteno.Dxp.Web.Forms.Visuals {
    internal abstract class PanelHeaderWebControl : WebControlBase {
        private readonly string displayName;
        private readonly Panel panel;
        protected PanelHeaderWebControl(Panel panel, string displayName) {
            this.displayName = displayName;
            this.panel = panel;
        }

        protected virtual bool ShowCloseButton => true;

        protected virtual bool ShowUndockButton => false;

        /// <summary>
        /// Buttons are shown when the customization enables the toolbar or the client is a
        /// professional client.
        /// </summary>
        private bool ShowButtons { get {
                var webAnalysis = this.GetService<IWebAnalysis>();
                return webAnalysis.Customization.showToolBar || webAnalysis.IsProfessionalClient;
            }
        }

        internal override void AttachChildren() {
            base.AttachChildren();
            // The button group is always added, even when ShowButtons turns out false and it stays
            // empty.
            var buttonGroup = new ButtonGroupWebControl(((DocumentNode)this.panel).Context.GetAncestor<Document>());
            this.AddControl(buttonGroup, DockStyle.Right);
            if (!this.ShowButtons) {
                return;
            }

            // Hiding the panel is enough to remove it, since the panel areas rebuild when a
            // panel's Visible changes.
            if (this.ShowCloseButton) {
                var button = new PanelButtonWebControl(WebControlResources.CloseButtonText, "CloseButton", "Images/Panel/Close.svg");
                button.ClickActionServer = () => {
                    this.panel.Visible = false;
                };
                buttonGroup.AddControl(button, DockStyle.Right);
            }

            if (this.ShowUndockButton) {
                var button = new PanelButtonWebControl(WebControlResources.UndockButtonText, "UndockButton", "Images/Panel/PinDocked.svg");
                button.ClickActionServer = () => {
                    this.panel.PanelState = PanelState.Popover;
                };
                buttonGroup.AddControl(button, DockStyle.Right);
            }

            // Subclass buttons are added after the built-in ones, each docked right within the
            // group.
            foreach (var button in this.CreateAdditionalButtons()) {
                buttonGroup.AddControl(button, DockStyle.Right);
            }
        }

        internal override Size GetPreferredInnerSize(Size proposedInnerSize) {
            // The header keeps the offered width and has a fixed height of 34.
            return new Size(proposedInnerSize.Width, 34);
        }

        protected virtual IEnumerable<PanelButtonWebControl> CreateAdditionalButtons() {
            yield break;
        }

        protected override Elteno.Dxp.Application.Visuals.Styles.Box CreateBoxCore(Elteno.Dxp.Application.Visuals.Styles.Box parentBox) {
            return new WebControlBox(ContainmentModel.PanelHeader, this, parentBox);
        }

        protected override HtmlDiv GetContent() {
            var span = new HtmlSpan();
            span.Controls.Add(new TextControl { Text = this.displayName });
            span.CssClass = "sf-element sf-element-text-box";
            var result = base.GetContent();
            result.Controls.Add(span);
            return result;
        }

        protected override void GetContentInitializationScripts(ScriptChanges scripts) {
            base.GetContentInitializationScripts(scripts);
            var page = ((DocumentNode)this.panel).Context.GetAncestor<Page>();
            // Passes the header element id together with the document node ids of the panel and
            // its page.
            scripts.Add(new ScriptChange("Elteno.PanelLayout.initializePanelHeader('{0}', '{1}', '{2}');", this.Id, ((DocumentNode)this.panel).DocumentNodeId, ((DocumentNode)page).DocumentNodeId));
        }
    }
}
