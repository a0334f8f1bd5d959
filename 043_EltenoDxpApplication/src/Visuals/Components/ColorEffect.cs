using System.Drawing;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Components
{
    using System = global::System;

    /// <summary>
    /// An effect that can be applied to a ColorInfo.
    /// </summary>
    internal abstract class ColorEffect
    {
        /// <summary>An effect that makes no change on a color.</summary>
        public static readonly ColorEffect None = new NoneColorEffect();

        /// <summary>Applies the effect on a color.</summary>
        /// <param name="color">The color to apply the effect on.</param>
        /// <remarks>This method is implemented by deriving classes.</remarks>
        /// <returns>The adjusted color.</returns>
        public abstract ColorInfo ApplyEffect(ColorInfo color);

        /// <summary>Applies the effect on a color.</summary>
        /// <param name="color">The color to apply the effect on.</param>
        /// <returns>The adjusted color.</returns>
        public Color ApplyEffect(System.Drawing.Color color)
        {
            // Converts to ColorInfo, applies the derived effect, and converts back.
            return ApplyEffect(ColorInfo.FromColor(color)).ToColor();
        }

    }

}
