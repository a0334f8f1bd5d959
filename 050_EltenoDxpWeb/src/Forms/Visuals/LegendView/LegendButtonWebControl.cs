/*
 * A right-docked button tied to one legend that flips the legend's visibility on each click, using
 * the handler wired in the constructor.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.LegendView
{
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Web.Forms.Framework;

    /// <summary>
    /// The <see cref="Legend"/> controller button control.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class LegendButtonWebControl : ButtonWebControl
    {
        private readonly Legend legend;

        public LegendButtonWebControl(Legend legend)
            : base("legend-button")
        {
            this.legend = legend;
            Tooltip = WebControlResources.LegendButtonTooltipText;
            Click += this.ButtonClick;
        }

        public override DockStyle DockStyle
        {
            // Fixed docking: this button always sits on the right edge, whatever the host layout.
            get { return Forms.DockStyle.Right; }
        }

        protected override string GetSvgUrl()
        {
            return "Images/Buttons/Txt.svg";
        }

        private void ButtonClick(object sender, System.EventArgs e)
        {
            // Toggles rather than sets, so two clicks restore the original state.
            this.legend.Visible = !this.legend.Visible;
        }
    }
}
