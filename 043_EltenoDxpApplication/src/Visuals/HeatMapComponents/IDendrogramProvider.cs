/*
 * Supplies the row and column dendrogram settings, namely log scale use, prune line visibility and
 * prune level, and builds a DendrogramLayout for a requested Orientation.
 */
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
    /// <summary>
    /// Provides dendrogram layout and presentation information.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IDendrogramProvider
    {
        bool UseRowLogScale { get; }
        bool UseColumnLogScale { get; }
        bool ShowRowPruneLine { get; }
        bool ShowColumnPruneLine { get; }
        int RowPruneLevel { get; }
        int ColumnPruneLevel { get; }
        DendrogramLayout GetDendrogramLayout(Orientation orientation);
    }
}
