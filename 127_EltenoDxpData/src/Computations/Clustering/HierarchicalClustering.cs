/*
 * Computes a row dendrogram, a column dendrogram or both for a matrix of reals read from a
 * DataRowReader, producing merge partners, merge heights and a leaf order for each. Compute checks
 * its inputs and picks one of two paths. In-process, ComputeInNative feeds rows to a NativeMethods
 * handle in chunks, runs it with a progress callback and copies the results out through
 * GetNativeResult. Otherwise ComputeCallSubProcess starts a helper process and talks to its
 * stream-based Compute overload over two anonymous pipes, using BinaryFormatter messages in a
 * fixed order: settings, a Continue or Stop reply, row chunks ended by a short marker array, a
 * command, a progress exchange, then status and result lists. Both sides cut rows with
 * SetTransfersPerRowAndArraySize, so they agree on chunk sizes, and both turn native progress
 * states into ProgressService subtasks.
 */
using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;
using System.Security;
using System.IO.Pipes;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Computations.Clustering;
namespace Elteno.Dxp.Data.Computations.Clustering{
    /// <summary>
    /// A class that computes hierarchical clustering of a matrix of reals.
    /// </summary>
    [ApiVersion("3.0.0")]
    public static class HierarchicalClustering
    {
        /// <summary>
        /// Does the actual clustering computation.
        /// </summary>
        /// <param name="matrixOfDoublesReader">a matrix of reals, columns are variables, rows are observations.</param>
        /// <param name="rowSettings">Settings to cluster the rows. Set to <c>null</c> to skip clustering of rows.</param>
        /// <param name="columnSettings">Settings to cluster the columns. Set to <c>null</c> to skip clustering of columns.</param>
        /// <param name="clusteringOptions">Additional options for the clustering, <see cref="HierarchicalClusteringOptions"/> for default values.</param>
        /// <returns>The result of the clustering, or null if clusterOptions.Reporter.IsCanceled is true.</returns>
        [ApiVersion("3.0.0")]
        public static HierarchicalClusteringOutput Compute(DataRowReader matrixOfDoublesReader, HierarchicalClusteringSettings rowSettings, HierarchicalClusteringSettings columnSettings, HierarchicalClusteringOptions clusteringOptions)
        {
            // A null options object is replaced by the defaults, so the thread count and memory
            // hint read below always have a value.
            if (clusteringOptions == null) {
                clusteringOptions = Elteno.Dxp.Data.Computations.Clustering.HierarchicalClusteringOptions.Default;
            }
            // The thread count must be at least 1. It is later capped by the processor count, so
            // an option of 16 on a machine reporting 4 processors runs with 4 threads.
            if (clusteringOptions.MaximumThreadCount < 1) {
                throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.Argument("Invalid MaximumNumberOfThreads.");
            }
            if (clusteringOptions.PhysicalMemoryLimitHintMegabytes < 1) {
                throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.Argument("Invalid PhysicalMemoryLimitHintMegabytes.");
            }
            if (matrixOfDoublesReader == null)
            {
                throw new System.ArgumentNullException("matrixOfDoublesReader");
            }
            // One of the two settings may be null to skip that dendrogram, but with both null
            // there would be nothing to compute.
            if (rowSettings == null && columnSettings == null)
            {
                throw new System.ArgumentNullException("rowSettings", "At least one of rowSettings and columnSetting must be specified.");
            }
            if (matrixOfDoublesReader.Columns.Count == 0) {
                throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.Argument("No columns in matrixOfDoublesReader.");
            }
            // A column dendrogram joins columns, so it needs at least two of them. Row clustering
            // alone accepts a single column; its row minimum is only checked after the rows have
            // been read, and failing it yields the TooFewRows status.
            if (columnSettings != null && matrixOfDoublesReader.Columns.Count < 2) {
                throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.Argument("Needs at least 2 columns to compute column clustering.");
            }
            bool useSubprocess = false;
            // The subprocess is used only when it is requested and the service exists and reports
            // itself available. Otherwise the computation silently falls back to running
            // in-process.
            // Under Mono a started process closes the descriptors it inherits, so the subprocess
            // could not open the pipes; there the computation runs in-process.
            if (clusteringOptions.UseSubProcess && Type.GetType("Mono.Runtime") == null) {
                // A missing service is treated the same as one that reports itself unavailable, so
                // the computation stays in-process.
                SubprocessService subproc = AnalysisServices.GetServiceSafe<SubprocessService>();
                useSubprocess = subproc != null && subproc.Available;
            }
            // Gathers the origin of every input column. The combined origin is attached to the
            // height lists of both results, because merge heights are derived from all columns
            // together.
            var columnOrigins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
            foreach (DataRowReaderColumn readerColumn in matrixOfDoublesReader.Columns)
            {
                columnOrigins.Add(readerColumn.ColumnOrigin);
            }
            var heightsOrigin = ColumnOrigin.Combine(columnOrigins.Build());
            if (!useSubprocess)
            {
                int columnCount = matrixOfDoublesReader.Columns.Count;
                // MaximumThreadCount is an int and GetProcessorCount returns a uint, so both are
                // widened to long for Math.Min. The smaller value never exceeds
                // MaximumThreadCount, so the cast back to int cannot overflow.
                int threadCount = (int)Math.Min((long)clusteringOptions.MaximumThreadCount, GetProcessorCount());
                int physMemHint = clusteringOptions.PhysicalMemoryLimitHintMegabytes;
                // Disposing the reporting object closes any progress subtask still open, including
                // when ComputeInNative leaves through an exception.
                using(InProcessReporting communication = new InProcessReporting())
                {
                    // The GC handle keeps the reporting object referenced while its ProgressUpdate
                    // method is handed to native code as a callback. The finally block releases
                    // the handle on every exit path.
                    GCHandle handle = GCHandle.Alloc(communication);
                    try
                    {
                        return ComputeInNative(matrixOfDoublesReader, rowSettings, columnSettings, columnCount, threadCount, physMemHint, communication, heightsOrigin);
                    }
                    finally
                    {
                        handle.Free();
                    }
                }
            }
            // Reached only when the subprocess service exists and reports itself available.
            return ComputeCallSubProcess(matrixOfDoublesReader, rowSettings, columnSettings, clusteringOptions, heightsOrigin);
        }
        /// <summary>
        /// Runs Compute through the registered clustering queue service, after first asking the
        /// service whether a job of this size is accepted. Without such a service it calls Compute
        /// directly with the caller's options and reports QueueSuccess. When the queue refuses the
        /// job, the returned output is null and the refusal status is passed on.
        /// </summary>
        internal static HierarchicalClusteringQueueOutput QueueCompute(DataRowReader matrixOfDoublesReader, HierarchicalClusteringSettings rowSettings, HierarchicalClusteringSettings columnSettings, HierarchicalClusteringOptions clusteringOptions)
        {
            HierarchicalClusteringOutput output = null;
            var clusteringQueueService = GlobalServicesAccess.GlobalServiceProvider.GetService<IHierarchicalClusteringQueueService>();
            if (clusteringQueueService != null)
            {
                // The size sent to the queue is the largest dimension being clustered: the row
                // count for rows only, the column count for columns only, and the larger of the
                // two when both are requested.
                int size;
                if (rowSettings != null)
                {
                    //count rows
                    int rowCount = 0;
                    // Counting the rows consumes the reader, which is why Reset must follow before
                    // Compute reads the rows again. For example, 5000 rows and 300 columns with
                    // both settings give a size of 5000.
                    while (matrixOfDoublesReader.MoveNext())
                    {
                        rowCount++;
                    }
                    matrixOfDoublesReader.Reset();
                    if (columnSettings != null)
                    {
                        size = System.Math.Max(rowCount, matrixOfDoublesReader.Columns.Count);
                    }
                    else
                    {
                        size = rowCount;
                    }
                }
                else
                {
                    size = matrixOfDoublesReader.Columns.Count;
                }
   
                HierarchicalClusteringOptions serviceOptions;
                // Besides the status, TestSize supplies the options the queued job must use. Those
                // options, not the caller's clusteringOptions, are passed to Compute.
                var result = clusteringQueueService.TestSize(size, out serviceOptions);
                if (result == HierarchicalClusteringQueueStatus.QueueSuccess)
                {
                    // The status from WaitAndExecute replaces the TestSize status. The lambda
                    // stores its result in the captured output variable, so output stays null if
                    // the job never runs.
                    result = clusteringQueueService.WaitAndExecute(new HierarchicalClusteringQueueJob(() =>
                    {
                        // Reports a single step as the queued job starts, before Compute opens its
                        // own subtasks.
                        ProgressService.CurrentProgress.TryReportProgress(1);
                        output = HierarchicalClustering.Compute(matrixOfDoublesReader, rowSettings, columnSettings, serviceOptions);
                    }));
                    return new HierarchicalClusteringQueueOutput(output, result);
                }
                // For any other TestSize status the job is not queued and no clustering is
                // computed.
                return new HierarchicalClusteringQueueOutput(null, result);
            }
            else
            {
                output = HierarchicalClustering.Compute(matrixOfDoublesReader, rowSettings, columnSettings, clusteringOptions);
                return new HierarchicalClusteringQueueOutput(output, HierarchicalClusteringQueueStatus.QueueSuccess);
            }
        }
        /// <summary>
        /// Entry point on the subprocess side. It reads the settings selected by settingsFlag from
        /// inputStream, answers Stop or Continue on outputStream, then runs ComputeInNative2 with a
        /// reporting object that sends progress back over the same two streams. The flag bits match
        /// ComputeCallSubProcess: 1 for row settings and 2 for column settings, so 3 means both,
        /// sent rows first.
        /// </summary>
        internal static HierarchicalClusteringOutput2 Compute(Stream inputStream, Stream outputStream, int columnCount, int threadCount, int physicalMemoryLimitHintMegabytes, int settingsFlag)
        {
            var formatter = new BinaryFormatter();
            //check settingsFlag
            HierarchicalClusteringSettings rowSettings = null;
            HierarchicalClusteringSettings columnSettings = null;
            // Row settings are read before column settings, the same order in which the parent
            // writes them.
            if ((settingsFlag & 1) != 0)
            {
                try
                {
                    rowSettings = (HierarchicalClusteringSettings)formatter.Deserialize(inputStream);
                } catch (System.Runtime.Serialization.SerializationException) {
                    // Stop tells the parent to skip sending matrix data. The exception is then
                    // rethrown, so this side does not go on to read rows.
                    formatter.Serialize(outputStream, ProcessCommands.Stop);
                    throw;
                } catch (System.InvalidCastException) {
                    formatter.Serialize(outputStream, ProcessCommands.Stop);
                    throw;
                }
            }
            if ((settingsFlag & 2) != 0)
            {
                try
                {
                    columnSettings = (HierarchicalClusteringSettings)formatter.Deserialize(inputStream);
                } catch (System.Runtime.Serialization.SerializationException) {
                    formatter.Serialize(outputStream, ProcessCommands.Stop);
                    throw;
                } catch (System.InvalidCastException) {
                    formatter.Serialize(outputStream, ProcessCommands.Stop);
                    throw;
                }
            }
            // Continue tells the parent that all settings were read and that it may begin
            // streaming matrix rows.
            formatter.Serialize(outputStream, ProcessCommands.Continue);

            // Progress messages go out on outputStream and the parent's replies come in on
            // inputStream. The reporting object uses the same formatter as the rest of this
            // exchange.
            SubProcessReporting processReporting = new SubProcessReporting(outputStream, inputStream, formatter);
            // Keeps the reporting object referenced while native execution calls back into its
            // ProgressUpdate method. The handle is freed in finally.
            GCHandle handle = GCHandle.Alloc(processReporting);
            try
            {
                return ComputeInNative2(inputStream, rowSettings, columnSettings, columnCount, threadCount, physicalMemoryLimitHintMegabytes, processReporting);
            }
            finally
            {
                handle.Free();
            }
        }
        /// <summary>
        /// Parent side of the subprocess exchange. It starts the helper with the pipe handles and
        /// sizes as arguments, then writes the settings and waits for a command. On Continue it
        /// streams the rows and relays progress messages until the helper signals the end. Finally
        /// it reads the status and, on success, four lists per requested dendrogram. Each step
        /// blocks on the pipes, so both sides must keep exactly this message order.
        /// </summary>
        private static HierarchicalClusteringOutput ComputeCallSubProcess(DataRowReader matrixOfDoublesReader, HierarchicalClusteringSettings rowSettings, HierarchicalClusteringSettings columnSettings, HierarchicalClusteringOptions clusteringOptions, ColumnOrigin heightOrigin)
        {
            int columnCount = matrixOfDoublesReader.Columns.Count;
            int threadCount = (int)Math.Min((long)clusteringOptions.MaximumThreadCount, GetProcessorCount());
            int physMemHint = clusteringOptions.PhysicalMemoryLimitHintMegabytes;
            // Encodes which settings follow on the pipe: 1 for rows, 2 for columns, 3 for both.
            // The child reads the same bits to decide what to deserialize.
            int settingFlags = (rowSettings != null ? 1 : 0) +
                (columnSettings != null ? 2 : 0);

            // pipeServer carries data from this process to the child. pipeClient has direction In,
            // so this process reads the child's replies from it.
            using (AnonymousPipeServerStream pipeServer = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable))
            using (AnonymousPipeServerStream pipeClient = new AnonymousPipeServerStream( PipeDirection.In, HandleInheritability.Inheritable))
            {
                List<string> clusterArguments = new List<string>();
                // The arguments are, in order: the child's end of each pipe, then the column
                // count, thread count, memory hint and settings flag. The numbers use invariant
                // formatting, so parsing them does not depend on either process's culture.
                clusterArguments.Add(pipeServer.GetClientHandleAsString());
                clusterArguments.Add(pipeClient.GetClientHandleAsString());
                clusterArguments.Add(columnCount.ToString(NumberFormatInfo.InvariantInfo));
                clusterArguments.Add(threadCount.ToString(NumberFormatInfo.InvariantInfo));
                clusterArguments.Add(physMemHint.ToString(NumberFormatInfo.InvariantInfo));
                clusterArguments.Add(settingFlags.ToString(NumberFormatInfo.InvariantInfo));

                string errorMessage;
                // StartSubprocess fills errorMessage when it cannot start the helper; that text is
                // appended to the exception thrown below.
                using (Subprocess subProcess = AnalysisServices.GetServiceSafe<SubprocessService>().StartSubprocess(typeof(HierarchicalClusteringSubProcess), clusterArguments, false, out errorMessage))
                {
                    if (subProcess == null) {
                        throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.ApplicationSetup("Could not start Hierarchical Clustering Subprocess. " + errorMessage);
                    }
                    // After the child has inherited the handles, this process drops its copies of
                    // the child's pipe ends. With only the child holding them, a child that exits
                    // closes its side of the pipes for good.
                    pipeServer.DisposeLocalCopyOfClientHandle();
                    pipeClient.DisposeLocalCopyOfClientHandle();
                    BinaryFormatter bf;
                    try {
                        bf = new BinaryFormatter();
                        // The order must match the flag bits the child checks: row settings first,
                        // then column settings.
                        if (rowSettings != null) {
                            bf.Serialize(pipeServer, rowSettings);
                        }
                        if(columnSettings != null) {
                            bf.Serialize(pipeServer, columnSettings);
                        }
                        // Detects a child that exited before it could answer, instead of going on
                        // to a read that would have no writer.
                        if(subProcess.HasExited) {
                            throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.ApplicationSetup("Cannot run Hierarchical Clustering Subprocess.");
                        }
                        // Blocks until the child answers. A Stop answer skips the matrix transfer
                        // and the progress loop, and execution goes straight to reading the
                        // status.
                        if((ProcessCommands)bf.Deserialize(pipeClient) == ProcessCommands.Continue)
                        {
                            int rowCount;
                            bool progressExit;
                            // Rows are sent in chunks followed by a short marker array. After the
                            // marker the child expects exactly one command, which is written next.
                            FromDataRowReaderToStream(matrixOfDoublesReader, pipeServer, columnCount, out rowCount, out progressExit);
                            // After a cancel during the transfer the child returns without sending
                            // progress, so the progress loop is skipped and only the cancel
                            // command is sent.
                            if(progressExit) {
                                bf.Serialize(pipeServer, ProcessCommands.ProgressCancel);
                            } else {
                                bf.Serialize(pipeServer, ProcessCommands.Continue);
                                // Each ProcessStreamRead call handles one progress message and
                                // writes one reply. The loop ends on a No_Progress message, which
                                // the child sends after execution and also when it stops early for
                                // lack of memory or too few rows.
                                using (ProgressFromSubprocessProcessor progressHandler = new ProgressFromSubprocessProcessor(pipeServer, pipeClient, bf)) {
                                    while (progressHandler.ProcessStreamRead());
                                }
                            }
                        }
                        // The status comes first. Any status other than Success ends the exchange
                        // without result lists.
                        HierarchicalClusteringStatus clusteringStatus = (HierarchicalClusteringStatus)bf.Deserialize(pipeClient);
                        if(clusteringStatus != HierarchicalClusteringStatus.Success)
                        {
                            return new HierarchicalClusteringOutput(clusteringStatus);
                        }
                        HierarchicalClusteringResult rowResult = null;
                        HierarchicalClusteringResult columnResult = null;
                        if (rowSettings != null)
                        {
                            // Each dendrogram arrives as four lists in a fixed order: first
                            // partners, second partners, heights, leaf order. The row dendrogram
                            // comes before the column dendrogram, and the writer must use the same
                            // order.
                            var firstColumn = (ChunkedList<int>)bf.Deserialize(pipeClient);
                            var secondColumn = (ChunkedList<int>)bf.Deserialize(pipeClient);
                            var heightColumn = (ChunkedList<double>)bf.Deserialize(pipeClient);
                            var orderColumn = (ChunkedList<int>)bf.Deserialize(pipeClient);
                            rowResult = new HierarchicalClusteringResult(firstColumn, secondColumn, heightColumn, heightOrigin, orderColumn);
                        }
                        if (columnSettings != null)
                        {
                            var firstColumn = (ChunkedList<int>)bf.Deserialize(pipeClient);
                            var secondColumn = (ChunkedList<int>)bf.Deserialize(pipeClient);
                            var heightColumn = (ChunkedList<double>)bf.Deserialize(pipeClient);
                            var orderColumn = (ChunkedList<int>)bf.Deserialize(pipeClient);
                            columnResult = new HierarchicalClusteringResult(firstColumn, secondColumn, heightColumn, heightOrigin, orderColumn);
                        }
                        return new HierarchicalClusteringOutput(rowResult, columnResult, HierarchicalClusteringStatus.Success);
                    } catch (System.TimeoutException e) {
                        // If the child has already exited, the timeout is wrapped together with
                        // its exit code. Otherwise the original exception propagates unchanged.
                        if (subProcess.HasExited) {
                            throw new TimeoutException("Subprocess exit code: "+subProcess.ExitCode.ToString(NumberFormatInfo.InvariantInfo), e);
                        } else {
                            throw;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the whole computation on one native handle. It configures memory, threads and the
        /// requested dendrograms, loads every row through FromDataRowReaderToNative, then executes
        /// with progress callbacks and copies out the results. Cancellation, lack of memory,
        /// infinite distances and too few rows are returned as statuses. Other non-OK result codes
        /// raise InvalidOperationException.
        /// </summary>
        private static HierarchicalClusteringOutput ComputeInNative(DataRowReader matrixOfDoublesReader, HierarchicalClusteringSettings rowSettings, HierarchicalClusteringSettings columnSettings, int columnCount, int threadCount, int physicalMemoryLimitHintMegabytes, IProgressCommunication progressCommunication, ColumnOrigin heightsOrigin)
        {
            // The handle is created before the try, so every later exit path, including early
            // status returns and exceptions, reaches the finally block that disposes it.
            IntPtr nativeHandle = NativeMethods.Instance.CreateHCHandle();

            try
            {
                // The product is a double, so large hints do not overflow int. A hint of 4096
                // megabytes is passed as 4096000000.0 bytes.
                NativeMethods.Instance.SetMemoryHint(nativeHandle, physicalMemoryLimitHintMegabytes * 1000000.0);        // OK: 1000000.0 instead of 1048576.0.
                NativeMethods.Instance.SetThreadCount(nativeHandle, threadCount);
                NativeMethods.ResultCode ret;
                if (rowSettings != null)
                {
                    // The public settings enums are cast straight to the native enums, so their
                    // numeric values must stay aligned with each other.
                    ret = NativeMethods.Instance.SetClusteringConfig(nativeHandle,
                        NativeMethods.DendrogramType.RowDendrogram,
                        (NativeMethods.SimilarityDistanceMeasure)rowSettings.SimilarityDistanceMeasure,
                        (NativeMethods.ClusteringMethod)rowSettings.ClusteringMethod,
                        (NativeMethods.OrderingWeight)rowSettings.OrderingWeight);
                    if (ret != NativeMethods.ResultCode.HC_OK) {
                        throw new System.InvalidOperationException("SetClusteringConfig: internal error");
                    }
                }
                if (columnSettings != null)
                {
                    ret = NativeMethods.Instance.SetClusteringConfig(nativeHandle,
                        NativeMethods.DendrogramType.ColumnDendrogram,
                        (NativeMethods.SimilarityDistanceMeasure)columnSettings.SimilarityDistanceMeasure,
                        (NativeMethods.ClusteringMethod)columnSettings.ClusteringMethod,
                        (NativeMethods.OrderingWeight)columnSettings.OrderingWeight);
                    if (ret != NativeMethods.ResultCode.HC_OK) {
                        throw new System.InvalidOperationException("SetClusteringConfig: internal error");
                    }
                }
                // The column count has to be set before any row is added, because each
                // AddMatrixRow call names a column offset within it.
                ret = NativeMethods.Instance.SetMatrixColumnCount(nativeHandle, columnCount);
                if (ret != NativeMethods.ResultCode.HC_OK) {
                    throw new System.InvalidOperationException("SetMatrixColumnCount: internal error");
                }

                int rowCount;
                // Compute already rejects a null reader; this check covers calls that bypass
                // Compute.
                if (matrixOfDoublesReader != null)
                {
                    FromDataRowReaderToNative(matrixOfDoublesReader, nativeHandle, columnCount, out rowCount, out ret);
                } else {
                    throw new System.InvalidOperationException("Compute: internal error");
                }
                // Cancellation and lack of memory while loading become output statuses. Any other
                // non-OK code while loading is treated as an internal error.
                if (ret == NativeMethods.ResultCode.HC_PROGRESS_EXIT)
                {
                    return new HierarchicalClusteringOutput(HierarchicalClusteringStatus.ProgressCancel);
                } else if (ret == NativeMethods.ResultCode.HC_NO_FREE_MEMORY)
                {
                    return new HierarchicalClusteringOutput(HierarchicalClusteringStatus.NotEnoughFreeMemory);
                } else if (ret != NativeMethods.ResultCode.HC_OK) {
                    throw new System.InvalidOperationException("AddMatrixRow: internal error");
                }

                // The row count is known only after the reader is exhausted, so this check follows
                // loading. A column dendrogram alone is still computed on a single row.
                if (rowCount < 2 && rowSettings != null) {
                    return new HierarchicalClusteringOutput(HierarchicalClusteringStatus.TooFewRows);
                }
                // The native side calls the callback with a state and step. A return of -1 from
                // the callback asks it to stop, which surfaces here as HC_PROGRESS_EXIT.
                ret = NativeMethods.Instance.ExecuteWithProgress(nativeHandle, progressCommunication.ProgressUpdate);
                // A closing No_Progress update ends the last subtask the reporting object opened,
                // whichever result code follows.
                progressCommunication.ProgressUpdate(NativeMethods.ProgressState.No_Progress, 0, 0);
                if (ret == NativeMethods.ResultCode.HC_PROGRESS_EXIT)
                {
                    return new HierarchicalClusteringOutput(HierarchicalClusteringStatus.ProgressCancel);
                } else if (ret== NativeMethods.ResultCode.HC_NO_FREE_MEMORY)
                {
                    return new HierarchicalClusteringOutput(HierarchicalClusteringStatus.NotEnoughFreeMemory);
                } else if (ret ==NativeMethods.ResultCode.HC_INFINITE_VALUE_DETECTED)
                {
                    return new HierarchicalClusteringOutput(HierarchicalClusteringStatus.InfiniteDistance);
                } else if (ret != NativeMethods.ResultCode.HC_OK) {
                    throw new System.InvalidOperationException("Execute: native code internal error");
                }

                HierarchicalClusteringResult rowResult = null;
                HierarchicalClusteringResult columnResult = null;
                // The row dendrogram has rowCount leaves and the column dendrogram has columnCount
                // leaves, which sets how much each retrieval reads.
                if (rowSettings != null) {
                    rowResult = GetNativeResult(nativeHandle, rowCount, NativeMethods.DendrogramType.RowDendrogram, heightsOrigin);
                }
                if (columnSettings != null) {
                    columnResult = GetNativeResult(nativeHandle, columnCount, NativeMethods.DendrogramType.ColumnDendrogram, heightsOrigin);
                }
                return new HierarchicalClusteringOutput(rowResult, columnResult, HierarchicalClusteringStatus.Success);
            }
            finally
            {
                NativeMethods.Instance.DisposeHCHandle(ref nativeHandle);
            }
        }
        /// <summary>
        /// Subprocess variant of ComputeInNative. Rows come from the parent's stream instead of a
        /// reader, and the results are built as ChunkedList-based output that the parent later
        /// reads from the pipe. It also sends No_Progress updates on early exits, because the
        /// parent may be waiting for one to leave its progress loop.
        /// </summary>
        private static HierarchicalClusteringOutput2 ComputeInNative2(Stream inputStream, HierarchicalClusteringSettings rowSettings, HierarchicalClusteringSettings columnSettings, int columnCount, int threadCount, int physicalMemoryLimitHintMegabytes, IProgressCommunication progressCommunication)
        {
            IntPtr nativeHandle = NativeMethods.Instance.CreateHCHandle();
            try
            {
                NativeMethods.Instance.SetMemoryHint(nativeHandle, physicalMemoryLimitHintMegabytes * 1000000.0);        // OK: 1000000.0 instead of 1048576.0.
                NativeMethods.Instance.SetThreadCount(nativeHandle, threadCount);

                NativeMethods.ResultCode ret;
                if (rowSettings != null)
                {
                    ret = NativeMethods.Instance.SetClusteringConfig(nativeHandle,
                        NativeMethods.DendrogramType.RowDendrogram,
                        (NativeMethods.SimilarityDistanceMeasure)rowSettings.SimilarityDistanceMeasure,
                        (NativeMethods.ClusteringMethod)rowSettings.ClusteringMethod,
                        (NativeMethods.OrderingWeight)rowSettings.OrderingWeight);
                    if (ret != NativeMethods.ResultCode.HC_OK) {
                        throw new System.InvalidOperationException("SetClusteringConfig: internal error");
                    }
                }
                if (columnSettings != null)
                {
                    ret = NativeMethods.Instance.SetClusteringConfig(nativeHandle,
                        NativeMethods.DendrogramType.ColumnDendrogram,
                        (NativeMethods.SimilarityDistanceMeasure)columnSettings.SimilarityDistanceMeasure,
                        (NativeMethods.ClusteringMethod)columnSettings.ClusteringMethod,
                        (NativeMethods.OrderingWeight)columnSettings.OrderingWeight);
                    if (ret != NativeMethods.ResultCode.HC_OK) {
                        throw new System.InvalidOperationException("SetClusteringConfig: internal error");
                    }
                }
                ret = NativeMethods.Instance.SetMatrixColumnCount(nativeHandle, columnCount);
                if (ret != NativeMethods.ResultCode.HC_OK) {
                    throw new System.InvalidOperationException("SetMatrixColumnCount: internal error");
                }

                int rowCount;
                ProcessCommands returnCommand;
                // Reads chunks until the marker array, then reads the single command the parent
                // sent after it.
                FromSharedMemoryStreamToNative(inputStream, nativeHandle, columnCount, out rowCount, out ret, out returnCommand);
                // The parent sends DisposeAndExit after a failure while streaming rows. The rows
                // received are then incomplete, so nothing is computed.
                if(returnCommand == ProcessCommands.DisposeAndExit) {
                    throw new System.InvalidOperationException("Internal error, the sub-process did send a DisposeAndExit command");
                }
                // A parent cancel arrives as the command after loading finished without error.
                // Mapping it to HC_PROGRESS_EXIT reuses the cancel branch below.
                if(ret == NativeMethods.ResultCode.HC_OK && returnCommand == ProcessCommands.ProgressCancel) {
                    ret = NativeMethods.ResultCode.HC_PROGRESS_EXIT;
                }
                if (ret == NativeMethods.ResultCode.HC_PROGRESS_EXIT) {
                    return new HierarchicalClusteringOutput2(HierarchicalClusteringStatus.ProgressCancel);
                } else if (ret == NativeMethods.ResultCode.HC_NO_FREE_MEMORY)
                {
                    // With Continue the parent has entered its progress loop and waits for
                    // No_Progress to leave it. After ProgressCancel the parent skipped that loop,
                    // so nothing is sent.
                    if (returnCommand == ProcessCommands.Continue) {
                        progressCommunication.ProgressUpdate(NativeMethods.ProgressState.No_Progress, 0, 0);
                    }
                    return new HierarchicalClusteringOutput2(HierarchicalClusteringStatus.NotEnoughFreeMemory);
                } else if (ret != NativeMethods.ResultCode.HC_OK) {
                    throw new System.InvalidOperationException("AddMatrixRow: internal error");
                }

                // The parent is already in its progress loop at this point, so No_Progress is sent
                // before returning TooFewRows to release it.
                if (rowCount < 2 && rowSettings != null) {
                    progressCommunication.ProgressUpdate(NativeMethods.ProgressState.No_Progress, 0, 0);
                    return new HierarchicalClusteringOutput2(HierarchicalClusteringStatus.TooFewRows);
                }
                ret = NativeMethods.Instance.ExecuteWithProgress(nativeHandle, progressCommunication.ProgressUpdate);
                // Ends the parent's progress loop. The parent's reply to this message is consumed
                // inside ProgressUpdate.
                progressCommunication.ProgressUpdate(NativeMethods.ProgressState.No_Progress, 0, 0);
                if (ret == NativeMethods.ResultCode.HC_PROGRESS_EXIT)
                {
                    return new HierarchicalClusteringOutput2(HierarchicalClusteringStatus.ProgressCancel);
                } else if (ret == NativeMethods.ResultCode.HC_NO_FREE_MEMORY)
                {
                    return new HierarchicalClusteringOutput2(HierarchicalClusteringStatus.NotEnoughFreeMemory);
                } else if (ret == NativeMethods.ResultCode.HC_INFINITE_VALUE_DETECTED)
                {
                    return new HierarchicalClusteringOutput2(HierarchicalClusteringStatus.InfiniteDistance);
                } else if (ret !=NativeMethods.ResultCode.HC_OK) {
                    throw new System.InvalidOperationException("Execute: native code internal error");
                }

                HierarchicalClusteringResult2 rowResult = null;
                HierarchicalClusteringResult2 columnResult = null;
                if (rowSettings != null) {
                    rowResult = GetNativeResult2(nativeHandle, rowCount, NativeMethods.DendrogramType.RowDendrogram);
                }
                if (columnSettings != null) {
                    columnResult = GetNativeResult2(nativeHandle, columnCount, NativeMethods.DendrogramType.ColumnDendrogram);
                }
                return new HierarchicalClusteringOutput2(rowResult, columnResult, HierarchicalClusteringStatus.Success);
            }
            finally
            {
                NativeMethods.Instance.DisposeHCHandle(ref nativeHandle);
            }
        }
        /// <summary>
        /// Splits a row into transfersPerRow chunks of at most 999 values each, with nearly equal
        /// sizes. For example, 999 columns give one chunk of 999, 1000 columns give two chunks of
        /// 500, and 2000 columns give three chunks of 667, the last holding 666 values. Every row
        /// copier and reader uses this method, so the chunk layout stays the same on both sides of
        /// the pipe.
        /// </summary>
        private static void SetTransfersPerRowAndArraySize(int columnCount, out int transfersPerRow, out int doubleArraySize)
        {
            transfersPerRow = 1 + (columnCount - 1) / 999;
            doubleArraySize = (columnCount + transfersPerRow - 1) / transfersPerRow;
        }
        /// <summary>
        /// Copies every row of the reader into the native matrix chunk by chunk and returns the
        /// number of rows read. It also returns the first non-OK code, either from AddMatrixRow or
        /// from a cancellation found during periodic progress reporting.
        /// </summary>
        private static void FromDataRowReaderToNative(DataRowReader matrixOfDoublesReader, IntPtr handle, int columnCount, out int rowCount, out NativeMethods.ResultCode rc)
        {
            rowCount = 0;
            rc = NativeMethods.ResultCode.HC_OK;
            // One cursor per column is fetched up front. Each MoveNext on the reader then makes
            // the cursors expose the new row's values.
            DataValueCursor<double>[] valueCursors = new DataValueCursor<double>[columnCount];
            for(int column = 0; column < columnCount; column++) {
                // Column types are compared by reference with DataType.Real, and any other type is
                // rejected before a single row is read.
                if(!ReferenceEquals(matrixOfDoublesReader.Columns[column].DataType,DataType.Real)) {
                    throw new ArgumentException("matrixOfDoublesReader must have double values");
                }
                valueCursors[column] = (DataValueCursor<double>)matrixOfDoublesReader.Columns[column].Cursor;
            }
            int transferCount;
            int doubleArraySize;
            SetTransfersPerRowAndArraySize(columnCount, out transferCount, out doubleArraySize);
            // One buffer is reused for every chunk. AddMatrixRow receives the chunk's column
            // offset and length, so only the leading entries of a shorter last chunk count.
            double[] buffer = new double[doubleArraySize];
            // The subtask is opened with a total of 0, and progress is then reported as counts of
            // rows added.
            using(ProgressService.CurrentProgress.BeginSubtask(Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_CopyingMatrixData, 0, Resources.HierarchicalClustering_ProgressCountFormat_RowCount))
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // The first report is due after 500 ms and each later one 500 ms after the
                // previous due time.
                long autoProgressReportStep = stopWatch.ElapsedMilliseconds + 500;
                int previousRowCount = rowCount;

                // The loop stops at the first non-OK code, whether it comes from AddMatrixRow or
                // from a cancel. The row being copied at that moment is still counted.
                while (rc == NativeMethods.ResultCode.HC_OK && matrixOfDoublesReader.MoveNext())
                {
                    int transferIndex = 0;
                    int columnLoopStart = 0;
                    while (transferIndex < transferCount)
                    {
                        // With 2000 columns and chunks of 667, the ranges are 0 to 667, 667 to
                        // 1334, and 1334 to 2000, where the end is clamped.
                        int columnLoopEnd = columnLoopStart + doubleArraySize;
                        if(columnLoopEnd > columnCount) {
                            columnLoopEnd = columnCount;
                        }
                        int column = columnLoopStart;
                        int arrayIndex = 0;
                        while (column < columnLoopEnd)
                        {
                            // The matrix must be complete: any invalid cell aborts the whole copy
                            // with an exception.
                            if (valueCursors[column].IsCurrentValueValid)
                            {
                                buffer[arrayIndex] = valueCursors[column].CurrentValue;
                            } else {
                                throw new ArgumentException("Invalid value in input (all values must be doubles)");
                            }
                            column++;
                            arrayIndex++;
                        }
                        rc = NativeMethods.Instance.AddMatrixRow(handle, columnLoopStart, columnLoopEnd-columnLoopStart, buffer);
                        transferIndex++;
                        columnLoopStart += doubleArraySize;
                    }
                    rowCount++;
                    // Reports only the rows added since the last report, then checks for a cancel.
                    // A cancel becomes HC_PROGRESS_EXIT, which ends the loop and makes the caller
                    // return ProgressCancel.
                    if(stopWatch.ElapsedMilliseconds > autoProgressReportStep) {
                        autoProgressReportStep += 500;
                        try {
                            ProgressService.CurrentProgress.TryReportProgress(rowCount - previousRowCount);
                            previousRowCount = rowCount;
                            ProgressService.CurrentProgress.CheckCancel();
                        } catch(ProgressCanceledException) {
                            rc = NativeMethods.ResultCode.HC_PROGRESS_EXIT;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Streams every row to the child as serialized double arrays, one per chunk, and always
        /// ends with the marker array. On a cancel it stops after the current row and sets
        /// progressExit; the caller then sends the matching command. On any exception it sends the
        /// marker followed by DisposeAndExit before rethrowing, so the child's reader always finds
        /// an end.
        /// </summary>
        private static void FromDataRowReaderToStream(DataRowReader matrixOfDoublesReader, Stream sharedMemoryStream, int columnCount, out int rowCount, out bool progressExit)
        {
            rowCount = 0;
            progressExit = false;
            int transferCount;
            int doubleArraySize;
            SetTransfersPerRowAndArraySize(columnCount, out transferCount, out doubleArraySize);
            // The marker's length always differs from the chunk size: 2 when chunks hold a single
            // value, otherwise 1. The receiver stops at the first array whose length is not the
            // chunk size. For example, one column gives a marker of length 2, and 50 columns give
            // a marker of length 1.
            double[] poisen = new double[doubleArraySize == 1 ? 2 : 1];
            BinaryFormatter formatter = new BinaryFormatter();
            try
            {
                DataValueCursor<double>[] valueCursors = new DataValueCursor<double>[columnCount];
                for (int column = 0; column < columnCount; column++)
                {
                    if (!ReferenceEquals(matrixOfDoublesReader.Columns[column].DataType, DataType.Real))
                    {
                        throw new ArgumentException("matrixOfDoublesReader must have double values");
                    }
                    // Each cursor is cast to a double cursor, which relies on the type check just
                    // above.
                    valueCursors[column] = (DataValueCursor<double>)matrixOfDoublesReader.Columns[column].Cursor;
                }
                double[] buffer = new double[doubleArraySize];
                using (ProgressService.CurrentProgress.BeginSubtask(Elteno.Dxp.Data.Properties.Resources.HierarchicalClustering_Progress_CopyingMatrixData, 0, Resources.HierarchicalClustering_ProgressCountFormat_RowCount))
                {
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    long autoProgressReportStep = stopWatch.ElapsedMilliseconds + 500;
                    int previousRowCount = rowCount;
                    while (!progressExit && matrixOfDoublesReader.MoveNext())
                    {
                        int transferIndex = 0;
                        int columnLoopStart = 0;
                        while (transferIndex < transferCount)
                        {
                            int columnLoopEnd = columnLoopStart + doubleArraySize;
                            if (columnLoopEnd > columnCount)
                            {
                                columnLoopEnd = columnCount;
                            }
                            int column = columnLoopStart;
                            int arrayIndex = 0;
                            while (column < columnLoopEnd)
                            {
                                if (valueCursors[column].IsCurrentValueValid)
                                {
                                    buffer[arrayIndex] = valueCursors[column].CurrentValue;
                                }
                                else
                                {
                                    throw new ArgumentException("Invalid value in input (all values must be doubles)");
                                }
                                column++;
                                arrayIndex++;
                            }
                            // The whole buffer is serialized even for a shorter last chunk. With
                            // 2000 columns the third array still holds 667 values, of which the
                            // receiver uses 666, computed from the column count.
                            formatter.Serialize(sharedMemoryStream, buffer);
                            transferIndex++;
                            columnLoopStart += doubleArraySize;
                        }
                        rowCount++;
                        if (stopWatch.ElapsedMilliseconds > autoProgressReportStep)
                        {
                            try
                            {
                                ProgressService.CurrentProgress.TryReportProgress(rowCount - previousRowCount);
                                previousRowCount = rowCount;
                                ProgressService.CurrentProgress.CheckCancel();
                            }
                            catch (ProgressCanceledException)
                            {
                                // A cancel ends the loop after the current row, and only cleanly:
                                // the marker is still written below.
                                progressExit = true;
                            }
                            autoProgressReportStep += 500;
                        }
                    }
                }
            } catch {
                formatter.Serialize(sharedMemoryStream, poisen); // inform child process to shut down
                formatter.Serialize(sharedMemoryStream, ProcessCommands.DisposeAndExit); // inform child process to shut down
                // Rethrown only after the marker and DisposeAndExit are written, so the child's
                // read loop ends and it stops instead of waiting for more rows.
                throw;
            }
            formatter.Serialize(sharedMemoryStream, poisen); // inform child that we are done
        }
        /// <summary>
        /// Child-side counterpart of FromDataRowReaderToStream. It reads arrays until the marker,
        /// passes each chunk to AddMatrixRow at the offset given by its position in the row, and
        /// counts a row once all of its chunks have arrived. It then reads the one command that
        /// follows the marker.
        /// </summary>
        private static void FromSharedMemoryStreamToNative(Stream inputStream, IntPtr handle, int columnCount, out int rowCount, out NativeMethods.ResultCode rc, out ProcessCommands command)
        {
            rowCount = 0;
            rc = NativeMethods.ResultCode.HC_OK;
            var formatter = new BinaryFormatter();
            int transferCount;
            int doubleArraySize;
            SetTransfersPerRowAndArraySize(columnCount, out transferCount, out doubleArraySize);
            int transferIndex=0;
            double[] data;
            do {
                data = (double[])formatter.Deserialize(inputStream);
                if(data.Length == doubleArraySize) {//not the poisen array
                    // After a failed AddMatrixRow, the remaining chunks are still read and
                    // discarded, so the stream stays aligned and the marker and command can be
                    // read.
                    if (rc == NativeMethods.ResultCode.HC_OK)
                    {
                        // With 2000 columns and chunks of 667, the third chunk starts at 1334.
                        // Since 1334 + 667 = 2001 is not below 2000, its length is 2000 - 1334 =
                        // 666.
                        int columnLoopStart = transferIndex * doubleArraySize;
                        int length = columnLoopStart + doubleArraySize < columnCount ? doubleArraySize : columnCount - columnLoopStart;
                        rc = NativeMethods.Instance.AddMatrixRow(handle, columnLoopStart, length, data);
                    }
                    transferIndex++;
                    // A row counts only when its last chunk has been received, so rowCount covers
                    // whole rows.
                    if(transferIndex == transferCount) {
                        transferIndex = 0;
                        rowCount++;
                    }
                }
            } while(data.Length == doubleArraySize); //not the poisen array
            command = (ProcessCommands)formatter.Deserialize(inputStream);
        }
        /// <summary>
        /// Copies one dendrogram out of the native handle into four PageableLists. Both partner
        /// lists and the heights hold count - 1 entries, one per merge, and the order list holds
        /// count entries, one per leaf. Each list is fetched in blocks through a shared scratch
        /// array. The combined column origin is attached to the heights.
        /// </summary>
        private static HierarchicalClusteringResult GetNativeResult(IntPtr handle, int count, NativeMethods.DendrogramType dt, ColumnOrigin heightsOrigin)
        {
            var chunkSettings = new PageableListSettings();
            chunkSettings.CanReplaceValue = true;
            var mergeFirstColumn = new PageableList<int>(chunkSettings);
            var mergeSecondColumn = new PageableList<int>(chunkSettings);
            var orderCoumn = new PageableList<int>(chunkSettings);
            var heightColumn = new PageableList<double>(chunkSettings);

            // Blocks hold at most about 900 values. For count 2000 there are 3 transfers of up to
            // 667: merges are read as 667, 667 and 665 entries for 1999 in total, and the order as
            // 667, 667 and 666 for 2000. For count 500 a single block of 500 is used.
            int transferCount = 1 + count / 900;
            int arrayLength = (count + transferCount - 1) / (transferCount);
            int[] mergeArray = new int[arrayLength];
            // Pinning keeps the scratch arrays at fixed addresses while they are passed to
            // NativeMethods. Both pins are released in finally.
            GCHandle mergePinned = GCHandle.Alloc(mergeArray, GCHandleType.Pinned);
            double[] distanceArray = new double[arrayLength];
            GCHandle distancePinned = GCHandle.Alloc(distanceArray, GCHandleType.Pinned);

            try
            {
                // First merge partner
                int i = 0;
                int chunk = 0;
                // The loop stops either after transferCount blocks or once all count - 1 merges
                // have been read, whichever comes first.
                while (i < transferCount && chunk < count - 1)
                {
                    int sizeToRead = Math.Min(arrayLength, count - 1 - chunk);

                    if (NativeMethods.Instance.GetMergeData(handle, dt, NativeMethods.MergeIndex.First, chunk, sizeToRead, mergeArray) != NativeMethods.ResultCode.HC_OK) {
                        throw new InvalidOperationException("SetClusteringConfig: internal error");
                    }
                    for (int j = 0; j < sizeToRead; ++j) {
                        mergeFirstColumn.Add(mergeArray[j]);
                    }
                    ++i;
                    chunk += arrayLength;
                }

                // Second merge partner
                int k = 0;
                // The same scratch array is reused for the second partners, starting again from
                // the first merge.
                chunk = 0;
                while (k < transferCount && chunk < count - 1)
                {
                    int sizeToRead = Math.Min(arrayLength, count - 1 - chunk);

                    if (NativeMethods.Instance.GetMergeData(handle, dt, NativeMethods.MergeIndex.Second, chunk, sizeToRead, mergeArray) != NativeMethods.ResultCode.HC_OK) {
                        throw new InvalidOperationException("SetClusteringConfig: internal error");
                    }
                    for (int j = 0; j < sizeToRead; ++j) {
                        mergeSecondColumn.Add(mergeArray[j]);
                    }
                    ++k;
                    chunk += arrayLength;
                }

                // distance
                int o = 0;
                // Heights use the double scratch array and cover the same count - 1 merges.
                chunk = 0;
                while (o < transferCount && chunk < count - 1)
                {
                    int sizeToRead = Math.Min(arrayLength, count - 1 - chunk);

                    if (NativeMethods.Instance.GetHeightData(handle, dt, chunk, sizeToRead, distanceArray) != 0) {
                        throw new InvalidOperationException("SetClusteringConfig: internal error");
                    }

                    for (int j = 0; j < sizeToRead; ++j) {
                        heightColumn.Add(distanceArray[j]);
                    }
                    ++o;
                    chunk += arrayLength;
                }

                // final order
                int p = 0;
                chunk = 0;
                // The leaf order has one entry per leaf, so its bound is count rather than count -
                // 1.
                while (p < transferCount && chunk < count) {
                    int sizeToRead = Math.Min(arrayLength, count - chunk);

                    if (NativeMethods.Instance.GetOrderData(handle, dt, chunk, sizeToRead, mergeArray) != 0) {
                        throw new InvalidOperationException("SetClusteringConfig: internal error");
                    }
                    for (int j = 0; j < sizeToRead; ++j) {
                        orderCoumn.Add(mergeArray[j]);
                    }
                    ++p;
                    chunk += arrayLength;
                }

                return new HierarchicalClusteringResult(mergeFirstColumn, mergeSecondColumn, heightColumn, heightsOrigin, orderCoumn);
            }
            finally
            {
                mergePinned.Free();
                distancePinned.Free();
            }
        }
        /// <summary>
        /// Same block-wise retrieval as GetNativeResult, using the same sizes and order. The
        /// results are collected into ChunkedLists without a column origin, which is the form the
        /// parent later reads from the pipe.
        /// </summary>
        private static HierarchicalClusteringResult2 GetNativeResult2(IntPtr handle, int count, NativeMethods.DendrogramType dt)
        {
            var mergeFirstColumn = new ChunkedList<int>();
            var mergeSecondColumn = new ChunkedList<int>();
            var orderArray = new ChunkedList<int>();
            var distanceArray = new ChunkedList<double>();

            // With count 2000 this again gives 3 blocks of up to 667 values.
            int transferCount = 1 + count / 900;
            int arrayLength = (count + transferCount - 1) / (transferCount);
            int[] mergeArray = new int[arrayLength];
            GCHandle mergePinned = GCHandle.Alloc(mergeArray, GCHandleType.Pinned);
            double[] distanceArray2 = new double[arrayLength];
            GCHandle distancePinned = GCHandle.Alloc(distanceArray2, GCHandleType.Pinned);

            try
            {
                // First merge partner
                int i = 0;
                int chunk = 0;
                // Reads the first partner of each of the count - 1 merges.
                while (i < transferCount && chunk < count - 1)
                {
                    int sizeToRead = Math.Min(arrayLength, count - 1 - chunk);

                    if (NativeMethods.Instance.GetMergeData(handle, dt, NativeMethods.MergeIndex.First, chunk, sizeToRead, mergeArray) != NativeMethods.ResultCode.HC_OK) {
                        throw new InvalidOperationException("SetClusteringConfig: internal error");
                    }
                    for (int j = 0; j < sizeToRead; ++j) {
                        mergeFirstColumn.Add(mergeArray[j]);
                    }
                    ++i;
                    chunk += arrayLength;
                }

                // Second merge partner
                int k = 0;
                chunk = 0;
                while (k < transferCount && chunk < count - 1)
                {
                    int sizeToRead = Math.Min(arrayLength, count - 1 - chunk);

                    if (NativeMethods.Instance.GetMergeData(handle, dt, NativeMethods.MergeIndex.Second, chunk, sizeToRead, mergeArray) != NativeMethods.ResultCode.HC_OK) {
                        throw new InvalidOperationException("SetClusteringConfig: internal error");
                    }
                    for (int j = 0; j < sizeToRead; ++j) {
                        mergeSecondColumn.Add(mergeArray[j]);
                    }
                    ++k;
                    chunk += arrayLength;
                }

                // distance
                int o = 0;
                chunk = 0;
                while (o < transferCount && chunk < count - 1)
                {
                    int sizeToRead = Math.Min(arrayLength, count - 1 - chunk);

                    if (NativeMethods.Instance.GetHeightData(handle, dt, chunk, sizeToRead, distanceArray2) != 0) {
                        throw new InvalidOperationException("SetClusteringConfig: internal error");
                    }

                    for (int j = 0; j < sizeToRead; ++j) {
                        distanceArray.Add(distanceArray2[j]);
                    }
                    ++o;
                    chunk += arrayLength;
                }

                // final order
                int p = 0;
                chunk = 0;
                // The order list has count entries, one per leaf.
                while (p < transferCount && chunk < count) {
                    int sizeToRead = Math.Min(arrayLength, count - chunk);

                    if (NativeMethods.Instance.GetOrderData(handle, dt, chunk, sizeToRead, mergeArray) != 0) {
                        throw new InvalidOperationException("SetClusteringConfig: internal error");
                    }
                    for (int j = 0; j < sizeToRead; ++j) {
                        orderArray.Add(mergeArray[j]);
                    }
                    ++p;
                    chunk += arrayLength;
                }

                return new HierarchicalClusteringResult2(mergeFirstColumn, mergeSecondColumn, distanceArray, orderArray);
            }
            finally
            {
                mergePinned.Free();
                distancePinned.Free();
            }
        }
        /// <summary>
        /// Returns the number of processors, never less than 1. If reading
        /// Environment.ProcessorCount throws one of the two caught exceptions, the initial value of
        /// 1 is kept.
        /// </summary>
        private static uint GetProcessorCount()
        {
            uint maxThreadCount = 1;
            try
            {
                maxThreadCount = unchecked((uint)Environment.ProcessorCount);
            } catch (System.InvalidOperationException) {
            } catch (System.Security.SecurityException) {}
            // For a uint only 0 satisfies this test, and it is replaced by 1 so the thread count
            // is never zero.
            if (maxThreadCount <= 0) {
                return 1;
            }
            return maxThreadCount;
        }
        /// <summary>
        /// One progress message sent from the child to the parent. It is marked serializable so
        /// BinaryFormatter can write it to the pipe.
        /// </summary>
        [Serializable]
        private struct ProgressStruct
        {
            public readonly NativeMethods.ProgressState State;
            public readonly int Step;
            public readonly int TotalSteps;
            public ProgressStruct(NativeMethods.ProgressState state, int step, int totalSteps)
            {
                State = state;
                Step = step;
                TotalSteps = totalSteps;
            }
        }
        /// <summary>
        /// Child-side progress callback. Each reported update is a round trip: it writes a
        /// ProgressStruct, then blocks until the parent replies with a command. A ProgressCancel
        /// reply is returned as -1 to the native caller.
        /// </summary>
        private sealed class SubProcessReporting : IProgressCommunication
        {
            private readonly Stream outputStream;
            private readonly Stream inputStream;
            private readonly BinaryFormatter formatter;
            public SubProcessReporting(Stream outputStream, Stream inputStream, BinaryFormatter formatter)
            {
                this.outputStream = outputStream;
                this.inputStream = inputStream;
                this.formatter = formatter;
            }

            public int ProgressUpdate(NativeMethods.ProgressState progressState, int step, int stateTotalSteps)
            {
                // PCA states and negative steps are dropped before anything is written. Since no
                // message is sent, no reply is awaited, and the two sides stay one message for one
                // reply.
                if (progressState == NativeMethods.ProgressState.PROGRESS_PCA) {
                    return 0; // ignore
                }
                if (step < 0) {
                    return 0; // ignore
                }
                ProgressStruct ps = new ProgressStruct(progressState, step, stateTotalSteps);
                formatter.Serialize(outputStream, ps);
                // The reply is read even when it is Continue, because the parent answers every
                // message it receives.
                if((ProcessCommands)formatter.Deserialize(inputStream) == ProcessCommands.ProgressCancel)
                {
                    return -1;
                }
                return 0;
            }
        }
        /// <summary>
        /// In-process progress callback. It maps each native progress state to a ProgressService
        /// subtask and checks for cancellation on every reported update.
        /// </summary>
        private sealed class InProcessReporting : IProgressCommunication, IDisposable
        {
            private int lastReportedStep;
            private IDisposable subtaskHandle;
            private NativeMethods.ProgressState activeState;
            public int ProgressUpdate(NativeMethods.ProgressState progressState, int step, int stateTotalSteps)
            {
                if (progressState == NativeMethods.ProgressState.PROGRESS_PCA) {
                    return 0; // ignore
                }
                if (step < 0) {
                    return 0; // ignore
                }

                // When the state changes, the previous subtask is closed and a new one is opened
                // with that state's total steps. For example, moving from one state to another at
                // step 0 of 300 opens a 300-step subtask and reports 0.
                if(progressState != activeState) {// new progress step
                    DisposeSubtaskHandle();
                    activeState = progressState;
                    lastReportedStep = 0;
                    // No_Progress closes the current subtask without opening another. This is how
                    // the final update from ComputeInNative ends progress.
                    if(progressState != NativeMethods.ProgressState.No_Progress) {
                        subtaskHandle = ProgressService.CurrentProgress.BeginSubtask(NativeMethods.ProgressStateText[(int)progressState], stateTotalSteps, NativeMethods.ProgressCountFormat[(int)progressState]);
                        ProgressService.CurrentProgress.TryReportProgress(0);
                    }
                }
                else {
                    // TryReportProgress takes an increment, so the step is turned into a
                    // difference. A step of 40 after 25 reports 15.
                    ProgressService.CurrentProgress.TryReportProgress(step - lastReportedStep);
                    lastReportedStep = step;
                }

                // Returns -1 when the user has cancelled, which asks the native code to stop.
                // Otherwise it returns 0.
                int cancel = 0;
                try {
                    ProgressService.CurrentProgress.CheckCancel();
                } catch(ProgressCanceledException) {
                    cancel = -1;
                }
                return cancel;
            }
            public void Dispose()
            {
                DisposeSubtaskHandle();
            }
            private void DisposeSubtaskHandle()
            {
                if(subtaskHandle != null) {
                    subtaskHandle.Dispose();
                    subtaskHandle = null;
                }
            }
        }
        /// <summary>
        /// Parent-side relay of the child's progress. Each ProcessStreamRead reads one
        /// ProgressStruct, updates the local subtasks the same way InProcessReporting does, and
        /// writes exactly one command back.
        /// </summary>
        private class ProgressFromSubprocessProcessor : IDisposable
        {
            private readonly Stream outputStream;
            private readonly Stream inputStream;
            private readonly BinaryFormatter formatter;
            private NativeMethods.ProgressState activeState;
            private int lastReportedStep;
            private IDisposable subtaskHandle;
            public ProgressFromSubprocessProcessor(Stream outputStream, Stream inputStream, BinaryFormatter formatter) {
                this.outputStream = outputStream;
                this.inputStream = inputStream;
                this.formatter = formatter;
            }
            public void Dispose() {
                DisposeSubtaskHandle();
            }
            private void DisposeSubtaskHandle() {
                if(subtaskHandle != null) {
                    subtaskHandle.Dispose();
                    subtaskHandle = null;
                }
            }
            internal bool ProcessStreamRead()
            {
                bool keepGoing = true;
                ProcessCommands cmd = ProcessCommands.Continue;
                // Blocks until the child sends its next progress message.
                ProgressStruct progressStruct = (ProgressStruct)formatter.Deserialize(inputStream);
                // No_Progress ends the loop, but a reply is still written below because the
                // child's ProgressUpdate waits for one. The open subtask is closed when the
                // processor is disposed.
                if(progressStruct.State == NativeMethods.ProgressState.No_Progress) {
                    keepGoing = false;
                }
                else {
                    if(progressStruct.State != activeState) {
                        DisposeSubtaskHandle();
                        subtaskHandle = ProgressService.CurrentProgress.BeginSubtask(NativeMethods.ProgressStateText[(int)progressStruct.State], progressStruct.TotalSteps, NativeMethods.ProgressCountFormat[(int)progressStruct.State]);
                        activeState = progressStruct.State;
                        lastReportedStep = 0;
                        ProgressService.CurrentProgress.TryReportProgress(0);
                    }
                    else {
                        // The step is turned into an increment relative to the last reported step
                        // of the same state.
                        ProgressService.CurrentProgress.TryReportProgress(progressStruct.Step - lastReportedStep);
                        lastReportedStep = progressStruct.Step;
                    }
                    try {
                        ProgressService.CurrentProgress.CheckCancel();
                    } catch(ProgressCanceledException) {
                        cmd = ProcessCommands.ProgressCancel;
                    }
                }
                // Exactly one reply per message: Continue, or ProgressCancel when the user
                // cancelled.
                formatter.Serialize(outputStream, cmd);
                return keepGoing;
            }
        }
        /// <summary>
        /// Shape of the progress callback given to the native execution. Implementations return 0
        /// to continue and -1 to request cancellation.
        /// </summary>
        private interface IProgressCommunication
        {
            int ProgressUpdate(NativeMethods.ProgressState progressState, int step, int stateTotalSteps);
        }
        /// <summary>
        /// Commands exchanged over the pipes. Continue and Stop answer the settings, Continue and
        /// ProgressCancel follow the matrix transfer and answer progress messages, and
        /// DisposeAndExit follows a failed transfer.
        /// </summary>
        private enum ProcessCommands
        {
            NoCommand = 0,
            Continue = 1,
            ProgressCancel = 2,
            Stop = 3,
            /// <summary>
            /// Sent only by FromDataRowReaderToStream after an exception. The receiving side then
            /// throws instead of computing.
            /// </summary>
            DisposeAndExit = -1
        }
    }
}
