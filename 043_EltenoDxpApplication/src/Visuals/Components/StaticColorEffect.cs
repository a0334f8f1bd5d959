/*
 * Replaces any input color with the single color given at construction, so every color the effect
 * is applied to becomes that target.
 */
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Components
{
    internal class StaticColorEffect : ColorEffect
    {
        private readonly ColorInfo targetColor;

        public StaticColorEffect(ColorInfo targetColor)
        {
            this.targetColor = targetColor;
        }

        public override ColorInfo ApplyEffect(ColorInfo color)
        {
            return this.targetColor;
        }
    }
}
