/*
 * Menu handler that shows the size of the active page's visualization area in an info popup. The
 * visual page control is reached through a null-conditional chain from the root control, so a
 * missing level at any point gives null. IsEnabled uses that result to disable the item, and
 * OnClicked checks it again because the active page may have changed by the time of the click. The
 * width and height are put into a localized message and passed, with a title and close text, to
 * the info popup script.
 */
using System;
using System.Web;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    internal sealed class VisualizationAreaSizeDropDownMenuItem
    {
        private readonly RootWebControl rootWebControl;
        private readonly Action<string> executeScriptCallback;

        public VisualizationAreaSizeDropDownMenuItem(RootWebControl rootWebControl, Action<string> executeScriptCallback)
        {
            this.rootWebControl = rootWebControl;
            this.executeScriptCallback = executeScriptCallback;
        }

        private VisualPageWebControl VisualPageWebControl
        {
            get { return rootWebControl.DocumentWebControl?.PagesWebControl?.ActivePageWebControl?.VisualPageWebControl; }
        }

        public MenuItemHandler ToMenuItemHandler()
        {
            return MenuItemHandler.CreateConsumerHandler(OnClicked, IsEnabled);
        }

        private bool IsEnabled()
        {
            return VisualPageWebControl != null;
        }

        private void OnClicked()
        {
            var control = VisualPageWebControl;
            // Returns quietly when there is no active visual page, for example when no document is
            // open.
            if (control == null)
                return;

            // The size comes from the control's bounds; for bounds of 800 by 600, the format's two
            // placeholders receive 800 and 600.
            var visualPageSize = control.Bounds.Size;

            var textForDialogContent = Localization.FormatInvariant(WebControlResources.VisualizationAreaSizeDialogFormat,
                visualPageSize.Width, visualPageSize.Height);
            // The fourth argument is not quoted, so the encoded "false" reaches the script as a
            // boolean literal rather than a string.
            var script = Localization.FormatInvariant(
                "Elteno.InfoPopup.show('{0}','{1}','{2}', {3});",
                HttpUtility.JavaScriptStringEncode(WebControlResources.VisualizationAreaSizeDialogTitle),
                HttpUtility.JavaScriptStringEncode(WebControlResources.CloseButtonText),
                HttpUtility.JavaScriptStringEncode(textForDialogContent),
                HttpUtility.JavaScriptStringEncode("false")
                );

            executeScriptCallback(script);
        }
    }
}
