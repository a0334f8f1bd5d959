/*
 * Typed cell producer that owns a view job sink for one visualization plus the cell map of its
 * latest job. StartJob creates a new MiniatureVisualizationCellMap, which enqueues ComputeCells on
 * the sink, but only when no map is held or the rendering context differs from the previous one.
 * When the sink reports a model change, ModelChanged bumps the generation, drops the current map
 * and invokes the model-changed callback, so queries carrying an older generation get nothing
 * until new ones are made. The generation, current map and previous context are guarded by locking
 * this, and displaced maps are disposed outside the lock.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Application.Visuals.Styles;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Threading;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// Mediator between the visualization and it's column.
    /// </summary>
    /// <typeparam name="TModel">The type of the visualization.</typeparam>
    /// <typeparam name="TCell">The type of the cell.</typeparam>
    internal abstract class MiniatureVisualizationCellProducer<TModel, TCell>
        : MiniatureVisualizationCellProducer
        where TModel : MiniatureVisualization
        where TCell : MiniatureVisualizationCell<TModel>
    {
        private readonly Guid id;
        private readonly IJobSink<MiniatureVisualizationRenderingContext,
            Dictionary<HierarchyNodeIndex, TCell>> jobSink;

        private readonly Action modelChangedCallback;
        private readonly Action<bool> jobCompletedCallback;
        /// <summary>
        /// Incremented on each model change; callers compare the value they hold against it.
        /// </summary>
        private int currentGeneration;
        /// <summary>
        /// Null until the first StartJob and again after every model change.
        /// </summary>
        private MiniatureVisualizationCellMap<TModel, TCell> currentCellMap;

        /// <summary>
        /// Checked by StartJob, ModelChanged and TryGetCellMap; when false, they skip work or
        /// report no map.
        /// </summary>
        private readonly bool renderEnabled;

        /// <summary>
        /// The context of the current map; StartJob compares against it with Equals to avoid
        /// recomputing for the same size and margins.
        /// </summary>
        private MiniatureVisualizationRenderingContext previousContext;

        protected MiniatureVisualizationCellProducer(TModel model,
            Action modelChangedCallback,
            Action<bool> jobCompletedCallback,
            bool isStatic)
        {
            this.id = model.DocumentNodeId;
            this.currentGeneration = 0;
            this.modelChangedCallback = modelChangedCallback;
            this.jobCompletedCallback = jobCompletedCallback;
            this.currentCellMap = null;
            this.renderEnabled = true;
            // A static producer passes an empty change handler, so ModelChanged never runs and the
            // generation stays 0.
            this.jobSink = JobSinkFactory.CreateViewSink<TModel,
                MiniatureVisualizationRenderingContext,
                Dictionary<HierarchyNodeIndex, TCell>>(model, ((MiniatureVisualization)model).RealRenderTrigger,
                    this.ComputeCells,
                    isStatic ? () => { } : (ModelChangedHandler)this.ModelChanged,
                    !isStatic);
        }

        protected abstract Dictionary<HierarchyNodeIndex, TCell> ComputeCellsCore(
            TModel model,
            MiniatureVisualizationRenderingContext context);

        public override Guid Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Returns null when the generation is stale or no map exists; otherwise it delegates to
        /// GetComparisonCore, which also returns null unless overridden.
        /// </summary>
        public sealed override Comparison<HierarchyNodeIndex> GetComparison(
            int generation,
            TablePlotColumnSortMode sortMode)
        {
            MiniatureVisualizationCellMap<TModel, TCell> cellMap;
            if (this.TryGetCellMap(generation, out cellMap))
            {
                return this.GetComparisonCore(cellMap, sortMode);
            }

            return null;
        }

        public sealed override int GetCurrentGeneration()
        {
            lock (this)
            {
                return this.currentGeneration;
            }
        }

        public override string GetDetails(HierarchyNodeIndex leafIndex)
        {
            TCell cell;
            if (this.TryGetCurrentCell(leafIndex, out cell))
            {
                return cell.GetDetails();
            }

            return null;
        }

        /// <summary>
        /// TryGetCell blocks until the current map gets its first kept callback or is disposed; if
        /// there is no current map, this returns at once.
        /// </summary>
        public override void WaitForJobToFinsh()
        {
            // To wait for the job finish, call TryGetCurrentCell on the empty leaf index
            this.TryGetCurrentCell(HierarchyNodeIndex.EmptyHierarchy, out TCell _);
        }

        /// <summary>
        /// A stale generation or a missing map gives null; otherwise Apply waits for the job and
        /// renders the cell, which also gives null if the leaf has no cell.
        /// </summary>
        public sealed override byte[] GetImageBytes(int generation,
            HierarchyNodeIndex leafIndex,
            Styles.Box containerBox)
        {
            MiniatureVisualizationCellMap<TModel, TCell> cellMap;
            if (!this.TryGetCellMap(generation, out cellMap))
            {
                return null;
            }

            return cellMap.Apply(leafIndex,
                (m, cell) => cell.GetImageBytes(m, containerBox));
        }

        public override string GetToolTip(
            HierarchyNodeIndex leafIndex,
            int subColumnIndex)
        {
            TCell cell;
            if (this.TryGetCurrentCell(leafIndex, out cell))
            {
                return cell.ToolTipValue;
            }
            return null;
        }

        /// <summary>
        /// True only if the current map has a cell for the leaf, waiting for the job just as
        /// TryGetCurrentCell does.
        /// </summary>
        public override bool HasValidResult(
            HierarchyNodeIndex leafIndex,
            int subColumnIndex)
        {
            return this.TryGetCurrentCell(leafIndex, out TCell _);
        }

        public sealed override void StartJob(MiniatureVisualizationRenderingContext context)
        {
            MiniatureVisualizationCellMap<TModel, TCell> oldCellMap = null;
            lock (this)
            {
                if (!this.renderEnabled)
                {
                    return;
                }

                // Example: two StartJob calls with equal size and margins keep the first map and
                // its job, while a different size, or a map dropped by ModelChanged, starts a new
                // job.
                if (this.currentCellMap == null
                    || !context.Equals(this.previousContext))
                {
                    oldCellMap = this.currentCellMap;
                    this.currentCellMap =
                        new MiniatureVisualizationCellMap<TModel, TCell>(
                            this.jobSink,
                            context,
                            this.jobCompletedCallback);

                    this.previousContext = context;
                }
            }

            // The replaced map is disposed after the lock is released; its Dispose wakes any
            // readers still waiting on it.
            oldCellMap?.Dispose();
        }

        public bool TryGetCurrentCellMap(
            out MiniatureVisualizationCellMap<TModel, TCell> cellMap)
        {
            // The generation and the map are read under two separate locks; if a model change
            // falls between them, TryGetCellMap sees a newer generation and returns false.
            return this.TryGetCellMap(this.GetCurrentGeneration(), out cellMap);
        }

        public bool TryGetCurrentCell(HierarchyNodeIndex leafIndex, out TCell cell)
        {
            if (this.TryGetCurrentCellMap(out MiniatureVisualizationCellMap<TModel, TCell> cellMap)
                && cellMap.TryGetCell(leafIndex, out cell))
            {
                return true;
            }
            // Resets cell on every failure path, including when the map lookup fails.
            cell = null;
            return false;
        }

        public override bool TryGetCurrentCell(
            HierarchyNodeIndex leafIndex,
            out MiniatureVisualizationCell cell)
        {
            if (this.TryGetCurrentCell(leafIndex, out TCell castedCell))
            {
                cell = castedCell;
                return true;
            }
            cell = null;
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // The sink is disposed first, then the current map is read under the lock and
                // disposed outside it.
                this.jobSink.Dispose();

                MiniatureVisualizationCellMap<TModel, TCell> cellMap;
                lock (this)
                {
                    cellMap = this.currentCellMap;
                }

                cellMap?.Dispose();
            }
        }

        protected virtual Comparison<HierarchyNodeIndex> GetComparisonCore(
            MiniatureVisualizationCellMap<TModel, TCell> cellMap,
            TablePlotColumnSortMode sortMode)
        {
            return null;
        }

        private Dictionary<HierarchyNodeIndex, TCell> ComputeCells(
            TModel model,
            MiniatureVisualizationRenderingContext context)
        {
            // Each computation is timed in a block named after TModel, for example
            // "SparklineMiniatureVisualization.ComputeCells".
            using (Timing.BeginBlock(typeof(TModel).Name + ".ComputeCells"))
            {
                return this.ComputeCellsCore(model, context);
            }
        }

        /// <summary>
        /// Handler given to the sink factory for non-static producers.
        /// </summary>
        private void ModelChanged()
        {
            bool renderEnabled;
            MiniatureVisualizationCellMap<TModel, TCell> oldCellMap;
            lock (this)
            {
                renderEnabled = this.renderEnabled;
                oldCellMap = this.currentCellMap;

                // Example: generation 3 becomes 4, so callers still holding 3 get null from
                // GetImageBytes and GetComparison, and the next StartJob creates a new map because
                // none is held.
                this.currentGeneration++;
                this.currentCellMap = null;
            }

            oldCellMap?.Dispose();

            if (renderEnabled)
            {
                this.modelChangedCallback?.Invoke();
            }
        }

        private bool TryGetCellMap(int generation,
            out MiniatureVisualizationCellMap<TModel, TCell> cellMap)
        {
            lock (this)
            {
                // A mismatched generation or disabled rendering gives false; a matching generation
                // with no map yet also gives false through the null check.
                if (this.currentGeneration != generation
                    || !this.renderEnabled)
                {
                    cellMap = null;
                    return false;
                }

                cellMap = this.currentCellMap;
            }

            return cellMap != null;
        }
    }
}
