/*
 * Keeps one cell producer per table column, keyed by the column visualization's DocumentNodeId,
 * and keeps that set in step with the current column list. UpdateContentProviders disposes
 * producers whose columns are gone and creates producers for new columns through each
 * visualization's CreateCellProducer, passing along the callbacks and static flag stored at
 * construction; producers already present are kept. Every access to the dictionary locks it.
 * Dispose disposes all producers and empties the dictionary.
 */
namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal sealed class MiniatureVisualizationCellProducerCollection : IDisposable
    {
        private readonly Action modelChangedCallback;
        private readonly Action<bool> jobCompletedCallback;
        private readonly bool isStatic;

        private readonly Dictionary<Guid, MiniatureVisualizationCellProducer> cellProducers =
            new Dictionary<Guid, MiniatureVisualizationCellProducer>();

        public MiniatureVisualizationCellProducerCollection(
            IEnumerable<GraphicalTableColumn> columns,
            Action modelChangedCallback,
            Action<bool> jobCompletedCallback,
            bool isStatic)
        {
            this.modelChangedCallback = modelChangedCallback;
            this.jobCompletedCallback = jobCompletedCallback;
            this.isStatic = isStatic;

            this.UpdateContentProviders(columns);
        }

        /// <summary>
        /// Builds a collection with null callbacks and isStatic false.
        /// </summary>
        public MiniatureVisualizationCellProducerCollection(IEnumerable<GraphicalTableColumn> columns)
            : this(columns, null, null, false)
        {
        }

        public bool TryGetProvider(Guid columnId, out MiniatureVisualizationCellProducer cellProducer)
        {
            lock (this.cellProducers)
            {
                return this.cellProducers.TryGetValue(columnId, out cellProducer);
            }
        }

        public void UpdateContentProviders(IEnumerable<GraphicalTableColumn> columns)
        {
            lock (this.cellProducers)
            {
                // Starts as the full desired set; ids already held are removed from it below, so
                // what remains are only new columns. Add throws if two columns share a
                // DocumentNodeId.
                Dictionary<Guid, MiniatureVisualization> renderInfos = new Dictionary<Guid, MiniatureVisualization>();
                foreach (GraphicalTableColumn column in columns)
                {
                    MiniatureVisualization renderInfo = column.Visualization;
                    renderInfos.Add(renderInfo.DocumentNodeId, renderInfo);
                }

                // Removals are collected first because the dictionary cannot change while its keys
                // are enumerated. Example: with producers held for A and B and columns B and C, A
                // is disposed, B is kept and C is created.
                List<Guid> removedIds = new List<Guid>();
                foreach (Guid id in cellProducers.Keys)
                {
                    if (!renderInfos.Remove(id))
                    {
                        removedIds.Add(id);
                    }
                }

                foreach (Guid id in removedIds)
                {
                    MiniatureVisualizationCellProducer contentProvider = cellProducers[id];
                    cellProducers.Remove(id);
                    contentProvider.Dispose();
                }

                foreach (KeyValuePair<Guid, MiniatureVisualization> pair in renderInfos)
                {
                    Guid id = pair.Key;
                    MiniatureVisualization renderInfo = pair.Value;
                    cellProducers.Add(id,
                        renderInfo.CreateCellProducer(
                            this.modelChangedCallback,
                            this.jobCompletedCallback,
                            this.isStatic));
                }
            }
        }

        /// <summary>
        /// Copies the producers under the lock and then waits on each outside it, so TryGetProvider
        /// and UpdateContentProviders are not held up for the length of the waits.
        /// </summary>
        public void WaitForCurrentJobsToFinish()
        {
            List<MiniatureVisualizationCellProducer> cellProducersTmp = new List<MiniatureVisualizationCellProducer>();
            lock (cellProducers)
            {
                foreach (MiniatureVisualizationCellProducer cellProducer in cellProducers.Values)
                {
                    cellProducersTmp.Add(cellProducer);
                }
            }

            foreach (MiniatureVisualizationCellProducer cellProducer in cellProducersTmp)
            {
                cellProducer.WaitForJobToFinsh();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Only Dispose() calls this, always with true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (cellProducers)
                {
                    foreach (MiniatureVisualizationCellProducer cellProducer in cellProducers.Values)
                    {
                        cellProducer.Dispose();
                    }
                    cellProducers.Clear();
                }
            }
        }
    }
}
