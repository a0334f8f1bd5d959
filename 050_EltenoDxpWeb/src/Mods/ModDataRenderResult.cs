/*
 * Streams a mod visualization's data to a web client as JSON chunks. ProduceResultsAsync starts
 * two tasks on cloned snapshots that share one ModChunkAccumulator. The builder task reads rows
 * through the ModDataViewRowReader into the accumulator and adds hierarchy node trees. The
 * serializer task drains the accumulator, serializes each chunk and queues the strings under
 * chunksLock, pulsing any waiting reader. Callers take metadata from GetMetadata and poll
 * GetSerializedChunks, which hands out at most 20 chunks per call, until Finished is true.
 * Cancellation goes through the MonitorableProgress each task registers, and Dispose cancels them,
 * empties the queue and waits for the builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using log4net;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Mods
{
    [DoNotUseOutsideAssembly]
    internal sealed class ModDataRenderResult : RenderResultBase<ModVisualization>
    {
        /// <summary>
        /// Capacity given to the ModChunkAccumulator, and also the total below which GetMetadata
        /// reports a single-chunk result.
        /// </summary>
        private const int ItemsPerChunk = 25000;
        /// <summary>
        /// Upper bound on chunks returned by one GetSerializedChunks call; the rest stays queued
        /// for the next call.
        /// </summary>
        private const int MaxChunksPerBatch = 20;


        private readonly ApplicationThread applicationThread;
        private readonly Plot2dViewContext viewContext;
        private readonly ApplicationThreadSettings threadSettings;
        private readonly ProgressService progressService;

        /// <summary>
        /// Set by the serializer task when its loop ends and again by its continuation; Finished
        /// reads it under progressLock.
        /// </summary>
        private bool finished;
        private JsonBundle metadata;

        private ModDataViewRowReader modDataViewRowReader;

        /// <summary>
        /// Progress objects of the tasks now running, guarded by progressLock, so
        /// AbortResultProducer can cancel them.
        /// </summary>
        private readonly List<MonitorableProgress> taskProgresses;
        private Task resultBuilderTask;
        private Task serializerTask;
        /// <summary>
        /// Guards serializedChunks and is also the monitor used to signal new chunks to a caller
        /// blocked in GetSerializedChunks.
        /// </summary>
        private readonly object chunksLock;

        private readonly object progressLock;
        private bool singleChunkResult;
        private bool producerTasksStarted;

        /// <summary>
        /// Serialized chunks waiting to be fetched; a fetched batch is removed by replacing the
        /// list with the remainder.
        /// </summary>
        private List<string> serializedChunks = new List<string>();

        /// <summary>
        /// Tooltip details cached per row index, filled lazily by GetRowTooltip under a lock on
        /// this instance.
        /// </summary>
        private Dictionary<int, IPlotDetail[]> plotDetails = new Dictionary<int, IPlotDetail[]>();



        public ModDataRenderResult(Snapshot<ModVisualization> snapshot, long token, ModDataViewRowReader rowReader, ProgressService progressService, ApplicationThread applicationThread, Plot2dViewContext viewContext) : base(snapshot, token)
        {
            this.modDataViewRowReader = rowReader;
            this.progressService = progressService;
            this.applicationThread = applicationThread;
            this.viewContext = viewContext;
            threadSettings = applicationThread.ApplicationThreadSettings;
            taskProgresses = new List<MonitorableProgress>();
            chunksLock = new object();
            progressLock = new object();
        }

        /// <summary>
        /// True only when production has ended and every queued chunk has been handed out; an ended
        /// producer with chunks still queued reads as not finished.
        /// </summary>
        public bool Finished
        {
            get
            {
                bool taskFinished;
                lock (progressLock)
                {
                    taskFinished = finished;
                }

                lock (chunksLock)
                {
                    return taskFinished && serializedChunks != null && serializedChunks.Count == 0;
                }
            }
        }

        /// <summary>
        /// Cancelling first lets the tasks stop at their next CheckCancel, clearing and pulsing
        /// wakes a caller waiting in GetSerializedChunks, and waiting for the builder comes before
        /// the reader is disposed here.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                AbortResultProducer();

                lock (chunksLock)
                {
                    serializedChunks.Clear();
                    Monitor.Pulse(chunksLock);
                }

                resultBuilderTask?.Wait();
                modDataViewRowReader?.Dispose();
                modDataViewRowReader = null;
            }
        }

        /// <summary>
        /// Metadata is built once from the row reader and cached together with the single-chunk
        /// flag; later calls return the cached bundle and flag. Once the reader is gone and nothing
        /// was cached, the result is null with the stored flag.
        /// </summary>
        public JsonBundle GetMetadata(out bool singleChunkResult)
        {
            if (metadata == null && modDataViewRowReader != null)
            {
                metadata = modDataViewRowReader.GetMetadata();
                metadata?.Add("token", Token);

                // Example: rowCount 20000 plus hierarchies with nodeCount 3000 and 1000 gives
                // 24000, below 25000, so the flag is true. When the bundle has no hierarchies, the
                // nullable sum is null, the pattern fails and the flag is false.
                singleChunkResult = metadata != null &&
                                    metadata.GetInt("rowCount", 0) + metadata.GetBundles("hierarchies")?.Sum(h => h.GetInt("nodeCount", 0)) is int t &&
                                    t < ItemsPerChunk;
                this.singleChunkResult = singleChunkResult;
            }
            else
            {
                singleChunkResult = this.singleChunkResult;
            }
            return metadata;
        }

        /// <summary>
        /// Returns HTML tooltip text for one row. On a cache miss it walks the plot data view from
        /// its first row until the row-index cursor matches, then caches that row's plot details.
        /// If the visualization has no details or the row is never found, nothing is cached, the
        /// next call searches again, and the result is an empty string.
        /// </summary>
        public string GetRowTooltip(int rowIndex)
        {
            lock (this)
            {
                if (!plotDetails.ContainsKey(rowIndex))
                {
                    Snapshot.Read(modVisualization =>
                    {
                        if (modVisualization.Details != null)
                        {
                            var dataRowCursorBuilder = new DataRowCursorBuilder(modVisualization.PlotDataModel.View);
                            var details = new DetailsCursor(modVisualization.Details.GetDetailGenerators(dataRowCursorBuilder));
                            using (viewContext)
                            {
                                details.ViewContext = viewContext;
                                var rowIndexCursor = dataRowCursorBuilder.CreateRowIndex();
                                using (var rowCursor = dataRowCursorBuilder.Build())
                                {
                                    while (rowCursor.MoveNext())
                                    {
                                        if (rowIndexCursor.CurrentValue == rowIndex)
                                        {
                                            var detailsArray = details.GetCurrentPlotDetails().ToArray();
                                            plotDetails.Add(rowIndex, detailsArray);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
                if (!plotDetails.ContainsKey(rowIndex))
                {
                    return string.Empty;
                }

                var stringBuilder = new StringBuilder();
                // Asynchronous details append themselves with an empty callback. Other details are
                // HTML-encoded and each is followed by a line break, and empty texts are skipped.
                foreach (var plotDetail in plotDetails[rowIndex])
                {
                    if (plotDetail is AsyncResultPlotDetail asyncResultPlotDetail)
                    {
                        asyncResultPlotDetail.AppendToTooltip(stringBuilder, () => { });
                    }
                    else
                    {
                        string valueStr = plotDetail.FormatForDisplay();
                        if (!string.IsNullOrEmpty(valueStr))
                        {
                            stringBuilder.AppendFormat("{0}<br/>", HttpUtility.HtmlEncode(valueStr));
                        }
                    }
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Waits only when nothing is queued and production has not finished. Monitor.Wait releases
        /// chunksLock so the serializer can add chunks, and returns early on a pulse or after
        /// maxWaitTime ms. Example: 45 queued chunks come out as 20, 20 and 5 over three calls, and
        /// an empty array means a timeout or nothing left.
        /// </summary>
        public string[] GetSerializedChunks(int maxWaitTime)
        {
            lock (chunksLock)
            {
                if (serializedChunks.Count == 0 && !Finished)
                {
                    Monitor.Wait(chunksLock, maxWaitTime);
                }

                var returnArray = serializedChunks.Take(MaxChunksPerBatch).ToArray();

                // The remainder is copied into a new list, so the returned chunks leave the queue.
                serializedChunks = new List<string>(serializedChunks.Skip(MaxChunksPerBatch));

                return returnArray;
            }
        }

        /// <summary>
        /// The tasks observe the cancel at their CheckCancel calls and end through
        /// ProgressCanceledException, which StartTask catches.
        /// </summary>
        public void AbortResultProducer()
        {
            lock (progressLock)
            {
                taskProgresses.ForEach(p =>
                {
                    p.Cancel();
                });
            }
        }

        /// <summary>
        /// Runs once per instance: producerTasksStarted, checked under progressLock, makes later
        /// calls return at once. The builder writes into the shared accumulator and closes it, and
        /// the serializer reads from it until GrabCurrentChunks reports completion.
        /// </summary>
        public void ProduceResultsAsync()
        {
            lock (progressLock)
            {
                if (producerTasksStarted)
                {
                    return;
                }

                producerTasksStarted = true;
            }

            var chunkAccumulator = new ModChunkAccumulator(ItemsPerChunk);

            resultBuilderTask = StartTask(mod =>
            {
                modDataViewRowReader.MaterializeRows(chunkAccumulator);
                // Hierarchy node trees are added only after all rows are materialized, and Close
                // is what lets the serializer's loop end.
                ProgressService.CurrentProgress.CheckCancel();

                foreach (var axis in ModHierarchyBuilder.GetValidHierarchyAxes(mod))
                {
                    ModHierarchyBuilder.BuildNodeTree(axis, chunkAccumulator);
                }

                chunkAccumulator.Close();
                // The reader is released once consumed, so from then on GetMetadata can only
                // return what it cached.
                DisposeConsumedBatchReader();
            });

            serializerTask = StartTask(_ =>
            {
                bool readerComplete;
                do
                {
                    // The loop repeats until GrabCurrentChunks reports the reader complete. Each
                    // chunk is serialized outside the lock, and only the add and pulse are locked.
                    ProgressService.CurrentProgress.CheckCancel();

                    foreach (var chunk in chunkAccumulator.GrabCurrentChunks(out readerComplete))
                    {
                        ProgressService.CurrentProgress.CheckCancel();

                        var serialized = JsonSerializer.Serialize(chunk);

                        lock (chunksLock)
                        {
                            serializedChunks.Add(serialized);

                            // Wakes one caller blocked in GetSerializedChunks.
                            Monitor.Pulse(chunksLock);
                        }
                    }
                } while (!readerComplete);

                finished = true;
            });

            // Marks the result finished however the serializer task ends, including cancellation,
            // when the loop's own assignment is skipped.
            serializerTask.ContinueWith(_ =>
            {
                finished = true;
            });
        }

        private void DisposeConsumedBatchReader()
        {
            modDataViewRowReader?.Dispose();
            modDataViewRowReader = null;
        }

        /// <summary>
        /// Runs the action on its own clone of the snapshot, impersonated with the application
        /// thread settings, inside an asynchronous progress scope. The clone is disposed when the
        /// action ends. A cancelled run is caught and still returns true.
        /// </summary>
        private Task StartTask(Action<ModVisualization> action)
        {
            var clone = Snapshot.Clone();
            var task = new Task<bool>(() =>
            {
                return threadSettings.Impersonate(() =>
                {
                    using (clone)
                    {
                        MonitorableProgress progress = null;
                        try
                        {
                            // The progress is read inside the callback so that the registered
                            // object is the one ExecuteWithAsynchronousProgress set up for this
                            // run.
                            void MyAction()
                            {
                                lock (progressLock)
                                {
                                    progress = (MonitorableProgress)ProgressService.CurrentProgress;
                                    taskProgresses.Add(progress);
                                }

                                clone.Read(action);
                            }

                            progressService.ExecuteWithAsynchronousProgress(string.Empty, string.Empty, null, MyAction);
                        }
                        catch (ProgressCanceledException)
                        {
                        }
                        finally
                        {
                            // Removing the progress in finally stops a later AbortResultProducer
                            // from cancelling a task that has already ended.
                            lock (progressLock)
                            {
                                taskProgresses.Remove(progress);
                            }
                        }
                        return true;
                    }
                });
            });

            // The continuation passes the completed task to the application thread's execution
            // handle.
            task.ContinueWith(applicationThread.ExecutionHandle<bool>());
            task.Start();

            return task;
        }
    }
}
