using Elteno.Dxp.Forms.SharedComponents;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// The progress window's custom painted button with rounded corners; the window sets its
    /// colours for each state.
    /// </summary>
    internal sealed class RoundedButton : CustomPaintButton
    {
        public RoundedButton()
        {
            CornerRadius = 4;
        }
    }
}
