using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Components
{
        /// <summary>
        /// A color effect that leaves the color unchanged.
        /// </summary>
        internal class NoneColorEffect : ColorEffect
        {
            /// <summary>
            /// Gets the ColorInfo resulting from applying effect.
            /// </summary>
            /// <param name="color">ColorInfo to apply effect on.</param>
            /// <returns>The ColorInfo resulting from applying effect.</returns>
            public override ColorInfo ApplyEffect(ColorInfo color)
            {
                // Identity effect: the input color is returned unchanged.
                return color;
            }
        }
}
