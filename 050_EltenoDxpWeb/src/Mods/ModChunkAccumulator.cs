using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Mods
{
    /// <summary>
    /// <para>Used to accumulate 'in progress' chunks in ModDataRenderResult. It basically has a list of 'chunks' which can be grabbed by other threads
    /// by calling GrabCurrentChunks (when the accumulator is used by the worker thread, the thread to be called is the UI thread).</para>
    /// <para>Always use the same pattern of usage:
    /// <list type="number">
    /// <item>For each chunk, call Add, AddHierarchyNode etc until targetBatchSize elements have been added. This will automatically create a new chunks.</item>
    /// <item>When there is no more elements, call PublishChunk to create an empty chunk at the end.</item>
    /// <item>Call <see cref="Close"/> to make sure any thread waiting for chunks gets signalled that they no more chunks will come.</item>
    /// </list>
    /// </para>
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ModChunkAccumulator
    {
        private readonly int targetBatchSize;
        /// <summary>
        /// Written and read under chunkLock.
        /// </summary>
        private bool closed;

        private readonly object chunkLock = new object();
        /// <summary>
        /// Only the producer thread touches the current chunk and its size; only the swap into
        /// chunks is guarded by chunkLock.
        /// </summary>
        private ModResultChunk currentModResultChunk;
        private int currentSize;
        private List<ModResultChunk> chunks = new List<ModResultChunk>();

        public ModChunkAccumulator(int targetBatchSize)
        {
            this.targetBatchSize = targetBatchSize;
            this.currentSize = 0;
            this.currentModResultChunk = new ModResultChunk();
        }

        public Type[] ColumnTypes
        {
            set
            {
                currentModResultChunk.ColumnTypes = value;
            }
        }

        /// <summary>
        /// THIS METHODS IS NOT THREAD SAFE - MUST BE CALLED FROM THE UI THREAD (For simplicity). Adds a node to the list in the chunk. The chunk has a map where a list of arrays of items can be
        /// assoicated with a given key (the key is currently always the column name).
        /// </summary>
        /// <param name="name">The name of the column the nodes belongs to</param>
        /// <param name="hierarchyNodeTuple">The items a node consists to, or null if there is no levels.</param>
        public void AddHierarchyNode(string name, object[] hierarchyNodeTuple)
        {
            if (!currentModResultChunk.HierarchyNodes.ContainsKey(name))
            {
                currentModResultChunk.HierarchyNodes.Add(name, new List<object[]> { hierarchyNodeTuple });
            }
            else
            {
                currentModResultChunk.HierarchyNodes[name].Add(hierarchyNodeTuple);
            }

            AfterSomethingAdded();
        }

        /// <summary>
        /// THIS METHODS IS NOT THREAD SAFE - MUST BE CALLED FROM THE UI THREAD (For simplicity). Adds a row the the current chunk. <see cref="ModResultChunk"/>.
        /// </summary>
        /// <param name="rowTuple">A row (a list of column data).</param>
        public void AddRow(object[] rowTuple)
        {
            currentModResultChunk.Rows.Add(rowTuple);
            AfterSomethingAdded();
        }

        /// <summary>
        /// THIS METHODS IS NOT THREAD SAFE - MUST BE CALLED FROM THE UI THREAD (For simplicity). Marks the accumulator as completed. You must always call this so that anyone waiting
        /// for more chunks get notified.
        /// </summary>
        public void Close()
        {
            lock (chunkLock)
            {
                closed = true;

                // Always publishes a chunk, even an empty one, so a waiting reader wakes and sees
                // closed.
                PublishChunk(); // Flush the remaining data
            }
        }

        /// <summary>
        /// Get the current available chunks in the list, clears the list of current chunks, and delivers them back to the caller. If there is no chunks, the call blocks. This method
        /// is called from the worked thread.
        /// </summary>
        /// <param name="closed">Set to true if the accumulator has been completed and no more chunks will come.</param>
        /// <returns>The current list of chunks.</returns>
        public List<ModResultChunk> GrabCurrentChunks(out bool closed)
        {
            List<ModResultChunk> returnValue;
            lock (chunkLock)
            {
                if (chunks.Count == 0)
                {
                    // Waits at most 500 ms, so an empty list is possible even when the accumulator
                    // is not closed; callers must loop until closed is true.
                    Monitor.Wait(chunkLock, 500);
                }

                // The list is handed over whole and replaced, so the reader owns the returned
                // chunks with no copy.
                returnValue = chunks;
                chunks = new List<ModResultChunk>();
                closed = this.closed;
            }

            return returnValue;
        }

        /// <summary>
        /// Every row or hierarchy node counts as one toward the batch size. With a size of 200, the
        /// 200th item publishes the chunk and the count goes back to 0.
        /// </summary>
        private void AfterSomethingAdded()
        {
            this.currentSize++;
            if (this.currentSize >= this.targetBatchSize)
            {
                this.PublishChunk();
            }
        }

        private void PublishChunk()
        {
            ModResultChunk oldChunk = this.currentModResultChunk;
            lock (chunkLock)
            {
                this.currentModResultChunk = new ModResultChunk();
                // Column types are carried over because the ColumnTypes setter only sets them on
                // the chunk current at that time.
                this.currentModResultChunk.ColumnTypes = oldChunk.ColumnTypes;
                chunks.Add(oldChunk);
                currentSize = 0;
                // Wakes a reader waiting in GrabCurrentChunks before its 500 ms timeout runs out.
                Monitor.Pulse(chunkLock);
            }
        }
    }
}
