/*
 * A button, created with the "close-button" key and an annotations icon, that toggles the
 * ShowAnnotations setting of its visual on each click.
 */
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    [DoNotUseOutsideAssembly]
    internal class ShowAnnotationsButtonWebControl : ButtonWebControl
    {
        private readonly Visual visual;

        public ShowAnnotationsButtonWebControl(Visual visual) : base("close-button")
        {
            this.visual = visual;
            Click += CloseVisualWebControlClick;
            Tooltip = WebControlResources.ShowAnnotationsButtonWebControlTooltip;
        }

        protected override string GetSvgUrl()
        {
            return "Images/Buttons/Annotations.svg";
        }

        private void CloseVisualWebControlClick(object sender, EventArgs<Point> e)
        {
            // Each click flips the current value, so two clicks restore the original state.
            visual.ShowAnnotations = !visual.ShowAnnotations;
        }
    }
}
