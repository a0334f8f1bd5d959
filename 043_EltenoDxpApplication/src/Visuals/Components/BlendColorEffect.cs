using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Applies a color effect that "blends" the color towards a given color.
    /// </summary>
    internal class BlendColorEffect : ColorEffect
    {
        private readonly double colorWeight;
        private readonly ColorInfo targetColor;

        /// <summary>
        /// Instantiate an effect that "blends" the color towards a given color.
        /// </summary>
        /// <param name="targetColor">Color to move towards by the effect.</param>
        /// <param name="colorWeight">How much do we favor the target color relative to the input color. 0.0 is input color, 1.0 only target color.</param>
        public BlendColorEffect(ColorInfo targetColor, double colorWeight)
        {
            this.targetColor = targetColor;
            this.colorWeight = colorWeight;
        }

        /// <summary>
        /// Applies the color effect to a specific color.
        /// </summary>
        /// <param name="color">The color to apply the color effect on.</param>
        /// <returns>The resulting color.</returns>
        public override ColorInfo ApplyEffect(ColorInfo color)
        {
            // A weight of 0.25 on black toward white gives 0.75*0 + 0.25*255 + 0.5 = 64.25,
            // truncated to 64; the added 0.5 rounds to the nearest value.
            var colorWeightInv = 1.0 - this.colorWeight;

            var r = (int)(color.R * colorWeightInv + this.targetColor.R * this.colorWeight + 0.5);
            var g = (int)(color.G * colorWeightInv + this.targetColor.G * this.colorWeight + 0.5);
            var b = (int)(color.B * colorWeightInv + this.targetColor.B * this.colorWeight + 0.5);
            // Alpha is kept from the input, rescaled from 0..255 to 0..1 for the constructor.
            var a = (float)color.A / 255;

            return new ColorInfo(r, g, b, a);
        }
    }
}
