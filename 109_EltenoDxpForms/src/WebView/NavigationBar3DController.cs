/*
 * Answers the 3D navigation bar's context-menu topic with a one-item menu that turns off the
 * plot's navigation controls. The menu is built on the first request, reused on later ones, and
 * disposed together with the controller; every other topic goes to the base handler.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.WebView
{
    internal class NavigationBar3DController : WebViewController
    {
        private ContextMenuStrip contextMenu;
        private readonly ScatterPlot3D plot;

        public NavigationBar3DController(NavigationBar3DWebView view) : base(view)
        {
            // The as cast yields null when the view's model is not a ScatterPlot3D.
            this.plot = view.Model as ScatterPlot3D;
        }

        protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
        {
            // The subject is matched ignoring case.
            if ("elteno.navigationbar3d.showcontextmenu".Equals(topic.Subject, StringComparison.OrdinalIgnoreCase))
            {
                if (this.contextMenu == null)
                {
                    this.contextMenu = new ContextMenuStrip();

                    var item = new ToolStripMenuItem(Resources.Hide3DNavigation);
                    item.Click += (sender, args) => this.plot.ShowNavigationControls = false;
                    this.contextMenu.Items.Add(item);
                }

                // Shown at the current cursor position in screen coordinates.
                this.contextMenu.Show(Control.MousePosition);

                return true;
            }

            return base.HandleTopicPublished(topic, message);
        }

        protected override void Dispose(bool disposing)
        {
            // Cleared after disposal so that a later Dispose call skips the menu.
            if (disposing && this.contextMenu != null)
            {
                this.contextMenu.Dispose();
                this.contextMenu = null;
            }
            base.Dispose(disposing);
        }
    }
}
