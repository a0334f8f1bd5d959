/*
 * Holds the outcome of one cell-computation job for a miniature visualization and lets readers
 * block until that outcome arrives. The constructor enqueues the job on the given sink with
 * OnCellsComputed as its completion callback, and that callback stores the ResultContainer under
 * the object's monitor and pulses waiters. TryGetCell and Apply wait on the monitor until a
 * container is stored or the map is disposed, then look up the dictionary by leaf index. Dispose
 * marks the map dead, wakes every waiter and disposes the held container outside the lock, while
 * containers displaced by a later callback are disposed by OnCellsComputed.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Framework.Threading;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Diagnostics;

    /// <summary>
    /// Writing and Reading cell maps.
    /// </summary>
    internal sealed class MiniatureVisualizationCellMap<TModel, TCell> : IDisposable
        where TModel : MiniatureVisualization
        where TCell : MiniatureVisualizationCell<TModel>
    {
        private readonly Action<bool> cellsComputedCallback;
        /// <summary>
        /// Set only by Dispose; the wait loops check it so readers stop waiting even if no result
        /// ever arrives.
        /// </summary>
        private bool isDisposed = false;
        /// <summary>
        /// Null until the first kept callback and again after Dispose; guarded by the lock on this,
        /// and becoming non-null is what releases waiting readers.
        /// </summary>
        private ResultContainer<Dictionary<HierarchyNodeIndex, TCell>>
            resultContainer;

        public MiniatureVisualizationCellMap(
            IJobSink
                <MiniatureVisualizationRenderingContext,
                Dictionary<HierarchyNodeIndex, TCell>> jobSink,
            MiniatureVisualizationRenderingContext context,
            Action<bool> cellsComputedCallback)
        {
            this.cellsComputedCallback = cellsComputedCallback;

            // Enqueued last so the callback field is already assigned when a completion runs.
            jobSink.Enqueue(context, OnCellsComputed);
        }

        /// <summary>
        /// Non-blocking check that returns true once any container is stored, with hasResult
        /// telling whether it carries data; it returns false both before the first callback and
        /// after Dispose, since Dispose clears the container.
        /// </summary>
        public bool IsJobFinished(out bool hasResult)
        {
            lock (this)
            {
                if (this.resultContainer != null)
                {
                    hasResult = this.resultContainer.HasResult;
                    return true;
                }
            }

            hasResult = false;
            return false;
        }

        public bool TryGetCell(
            HierarchyNodeIndex leafIndex,
            out TCell cell)
        {
            lock (this)
            {
                // The loop re-checks after each wakeup; Dispose and OnCellsComputed both PulseAll,
                // so a disposed map never leaves a reader waiting.
                while (this.resultContainer == null && !this.isDisposed)
                {
                    Monitor.Wait(this);
                }

                cell = default;

                // Disposal, a cleared container or a canceled job all give false with a default
                // cell.
                if (this.isDisposed
                    || this.resultContainer == null
                    || this.resultContainer.IsCanceled)
                {
                    return false;
                }

                // A stored container without a result, such as an empty first callback, also falls
                // through to false.
                if (this.resultContainer.HasResult)
                {
                    return this.resultContainer.Result.TryGetValue(
                        leafIndex, out cell);
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same wait and failure rules as TryGetCell, but runs function while still
        /// holding the lock, so Dispose cannot dispose the container during the call; every failure
        /// returns default(TValue), for example null for a reference type.
        /// </summary>
        public TValue Apply<TValue>(
            HierarchyNodeIndex leafIndex,
            Func<TModel, TCell, TValue> function)
        {
            lock (this)
            {
                while (this.resultContainer == null && !this.isDisposed)
                {
                    Monitor.Wait(this);
                }

                if (this.isDisposed
                    || this.resultContainer == null
                    || this.resultContainer.IsCanceled)
                {
                    return default(TValue);
                }

                if (this.resultContainer.HasResult
                    && this.resultContainer.Result.TryGetValue(
                        leafIndex, out TCell cell))
                {
                    TValue result = default;
                    // The model node comes from ReadNode and function runs inside that callback;
                    // the cast to TModel throws if the node is of another type, and result is
                    // returned after ReadNode completes.
                    this.resultContainer.ReadNode(
                        node =>
                        {
                            result = function((TModel)node, cell);
                        });
                    return result;
                }

                return default;
            }
        }

        public void Dispose()
        {
            // The container is detached under the lock but disposed after it, so disposal does not
            // hold the monitor that readers wait on.
            ResultContainer<Dictionary<HierarchyNodeIndex, TCell>> oldContainer;
            lock (this)
            {
                this.isDisposed = true;
                oldContainer = this.resultContainer;
                this.resultContainer = null;
                Monitor.PulseAll(this);
            }

            oldContainer?.Dispose();
        }

        /// <summary>
        /// Job callback. A result is kept if it has data, or if no container is held yet, while the
        /// map is still alive; otherwise the incoming container itself is disposed.
        /// </summary>
        private void OnCellsComputed(
            ResultContainer<Dictionary<HierarchyNodeIndex, TCell>>
            resultcontainer)
        {
            // Counted on every callback, including those whose container ends up discarded.
            CorePerformanceCounters.Visualization
                .IncreaseGraphicalTableRenderCount();

            ResultContainer<Dictionary<HierarchyNodeIndex, TCell>>
                 oldResultContainer;
            bool hasNewResult = false;
            lock (this)
            {
                // This way an empty first result still releases readers blocked in TryGetCell or
                // Apply, and a populated earlier result is never replaced by an empty later one.
                if (!this.isDisposed
                    && (resultcontainer.HasResult || this.resultContainer == null))
                {
                    oldResultContainer = this.resultContainer;
                    this.resultContainer = resultcontainer;
                    hasNewResult = resultcontainer.HasResult;
                }
                else
                {
                    oldResultContainer = resultcontainer;
                }

                // Pulsed in both branches so waiters re-check even when the incoming container was
                // discarded.
                Monitor.PulseAll(this);
            }

            // Called on the incoming container whether it was kept or discarded, before the
            // displaced one is disposed.
            resultcontainer.EndWorkItemStatusHandler();
            oldResultContainer?.Dispose();

            // Invoked outside the lock, with true only when the newly stored container has data
            // and false for discarded or empty results.
            this.cellsComputedCallback?.Invoke(hasNewResult);
        }
    }
}
