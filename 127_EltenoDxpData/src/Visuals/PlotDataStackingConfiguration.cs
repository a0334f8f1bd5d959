/*
 * Holds the stacking settings for plot data: whether stacking columns are generated, which axes to
 * leave out of stacking, and a StackingModifier, all fixed at construction.
 */
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Visuals
{
    internal class PlotDataStackingConfiguration
    {
        private readonly bool generateStackingColumns;
        private readonly ImmutableSet<string> axesToIgnoreForStacking;
        private readonly StackingModifier stackingModifier;
        public PlotDataStackingConfiguration(bool generateStackingColumns, ImmutableSet<string> axisToIgnoreForStacking, StackingModifier stackingModifier)
        {
            this.generateStackingColumns = generateStackingColumns;
            // A null argument becomes an empty set, so AxesToIgnoreForStacking never returns null
            // and callers can test membership directly.
            this.axesToIgnoreForStacking = axisToIgnoreForStacking ?? new ImmutableSet<string>();
            this.stackingModifier = stackingModifier;
        }

        public StackingModifier StackingModifier
        {
            get { return stackingModifier; }
        }

        public ImmutableSet<string> AxesToIgnoreForStacking
        {
            get { return this.axesToIgnoreForStacking; }
        }

        public bool GenerateStackingColumns
        {
            get { return this.generateStackingColumns; }
        }
    }
}
