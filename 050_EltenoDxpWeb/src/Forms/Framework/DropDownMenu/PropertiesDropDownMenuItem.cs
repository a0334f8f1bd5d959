/*
 * Edit-mode menu item that opens the properties popout for a visual through its properties web
 * control.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class PropertiesDropDownMenuItem<T> : DropDownMenuItem where T : VisualContent
    {
        private readonly VisualPropertiesWebControl<T> control;

        public PropertiesDropDownMenuItem(VisualPropertiesWebControl<T> control)
            : base("Properties", WebControlResources.PropertiesMenuItemTitle)
        {
            this.control = control;
            // Hidden outside edit mode, because it changes the visual's configuration.
            this.EditOnly = true;
            this.ImageUrl = "Images/Visualizations/Properties.png";
        }

        public override bool OnClicked()
        {
            // The control decides which properties section to show from the current context.
            control.ShowPropertiesPopoutContextSensitive();
            return true;
        }
    }
}
