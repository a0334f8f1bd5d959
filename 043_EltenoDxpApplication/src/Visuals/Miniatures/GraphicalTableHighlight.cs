/*
 * Bundles two highlight values: an IndexSet for the plot and a dictionary of IndexSets keyed by
 * int, both set only by the constructor.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    [DoNotUseOutsideAssembly]
    internal class GraphicalTableHighlight
    {
        public GraphicalTableHighlight(IndexSet plotHighlight, Dictionary<int, IndexSet> miniVisHighlight)
        {
            // Both arguments are stored as given, without a null check or copy.
            this.PlotHighlight = plotHighlight;
            this.MiniVisHighlight = miniVisHighlight;
        }

        public IndexSet PlotHighlight { get; private set; }
        public Dictionary<int, IndexSet> MiniVisHighlight { get; private set; } 
    }
}
