using Elteno.Dxp.Framework.Styles;
using System.Linq;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Represents an color effect consisting of a series of color effects to apply.
    /// </summary>
    internal class CompositeColorEffect : ColorEffect
    {
        // Has value semantics, and is thus immutable.  I.e. everyone has its own "copy".
        private readonly List<ColorEffect> effects;

        /// <summary>
        /// Constructs a color effect consisting of a series of color effects to apply.
        /// </summary>
        /// <param name="effects">A number of effects to apply. An empty set will result
        /// in this effect behaving like the None effect.</param>
        public CompositeColorEffect(params ColorEffect[] effects)
        {
            // The array is copied so that later changes to the caller's array do not alter this
            // effect.
            this.effects = new List<ColorEffect>(effects);
        }

        /// <inheritdoc/>
        public override ColorInfo ApplyEffect(ColorInfo color)
        {
            // Effects are applied in the order given, each on the previous result; with no effects
            // the colour comes back unchanged.
            return effects.Aggregate(color, (current, effect) => effect.ApplyEffect(current));
        }
    }
}
