/*
 * Untyped contract for a per-column object that runs a cell-computation job and answers queries
 * about its results by leaf index. The image and comparison queries take a generation number, as
 * returned by GetCurrentGeneration, so that an implementation can refuse answers tied to an older
 * model state. Dispose follows the standard pattern by calling Dispose(true) and suppressing
 * finalization; the base Dispose(bool) does nothing.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal abstract class MiniatureVisualizationCellProducer : IDisposable
    {
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        public abstract Guid Id { get; }
        public abstract Comparison<HierarchyNodeIndex> GetComparison(
            int generation,
            TablePlotColumnSortMode sortMode);

        public abstract int GetCurrentGeneration();
        public abstract string GetDetails(HierarchyNodeIndex leafIndex);
        public abstract byte[] GetImageBytes(
            int generation,
            HierarchyNodeIndex leafIndex,
            Styles.Box containerBox);

        public abstract string GetToolTip(
            HierarchyNodeIndex leafIndex,
            int subColumnIndex);

        public abstract bool HasValidResult(
            HierarchyNodeIndex leafIndex,
            int subColumnIndex);

        public abstract void StartJob(MiniatureVisualizationRenderingContext context);
        public abstract void WaitForJobToFinsh();

        public abstract bool TryGetCurrentCell(
            HierarchyNodeIndex leafIndex,
            out MiniatureVisualizationCell cell);

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
