/*
 * Wraps the native column manager of one session: table and column lookups, weak and strong table
 * changes, cloning and copying, memory estimates, column sorting and reindexing, pipe imports, and
 * zip reads and writes. Most members turn a managed table or column id into its low-level
 * representation and pass it, with the session handle, to NativeMethods.Instance. The Load*
 * methods run the native import on a long-running task while the caller's streamWriter feeds the
 * pipe on the current thread. The zip methods run the native read or write on a task and poll the
 * file position every 100 ms to report progress. When query or trace logging is on, the methods
 * fill a CxxLogContext with timings and hand it to the logger service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
    internal sealed class CxxColumnManager
    {
        /// <summary>
        /// This is a trace logger separate from the class logger below. SortColumnValues and
        /// ReindexColumn build a log context when it is enabled at Trace level, even with query
        /// logging off. They then write the formatted log string to it.
        /// </summary>
        private static readonly ILog dotLogger = LogManager.GetLogger(Assembly.GetCallingAssembly(), "Elteno.Dxp.Data.Cxx.CxxQueryExecutor.Timings");
        /// <summary>
        /// This session's Handle goes with every native call, and the table collection is built
        /// from the same session in the constructor.
        /// </summary>
        private readonly CxxSession session;
        private readonly CxxTableCollection tables;
        private static readonly ILog log = LogManager.GetLogger(typeof(CxxColumnManager));

        public CxxColumnManager(CxxSession session)
        {
            this.session = session;
            this.tables = new CxxTableCollection(session);
        }

        public CxxTableCollection Tables { get { return this.tables; } }

        /// <summary>
        /// Asks the native side for a new system table and wraps the returned value in a
        /// CxxTableId; no lookup or existence check is made.
        /// </summary>
        public CxxTableId GenerateSystemTable()
        {
            return new CxxTableId(NativeMethods.Instance.ColumnManagerGenerateSystemTable(this.session.Handle));
        }

        public void MakeWeakTable(CxxTable table)
        {
            this.MakeWeakTable(table.Id);
        }

        /// <summary>
        /// The id is first resolved to a native table handle, so an unknown id fails here with
        /// InvalidOperationException instead of a null table reaching the native call.
        /// </summary>
        public void MakeWeakTable(CxxTableId tableId)
        {
            var table = NativeMethods.Instance.ColumnManagerGetTableFromId(this.session.Handle, tableId.LowLevelRepresentation);
            if (table.Pointer == IntPtr.Zero)
            {
                throw new InvalidOperationException("Trying to make non-existing tableId weak.");
            }

            NativeMethods.Instance.ColumnManagerMakeWeakTable(this.session.Handle, table);
        }

        /// <summary>
        /// Returns true when the native call gives back a non-null result and false otherwise; the
        /// id is not resolved beforehand.
        /// </summary>
        public bool TryMakeStrongTable(CxxTableId tableId)
        {
            var result = NativeMethods.Instance.ColumnManagerMakeStrongTable(this.session.Handle, tableId.LowLevelRepresentation);
            return null != result;
        }

        /// <summary>
        /// Uses the same lookup-then-throw check as MakeWeakTable; filePath is passed through to
        /// the native writer unchanged.
        /// </summary>
        public void WriteBlockInfo(CxxTableId tableId, string filePath)
        {
            var table = NativeMethods.Instance.ColumnManagerGetTableFromId(this.session.Handle, tableId.LowLevelRepresentation);
            if (table.Pointer == IntPtr.Zero)
            {
                throw new InvalidOperationException("Trying to write block info for non existing table id.");
            }

            NativeMethods.Instance.DataTableWriteBlockInfo(this.session.Handle, table, filePath);
        }

        /// <summary>
        /// Returns the native boolean as is; unlike MakeWeakTable there is no prior lookup, so an
        /// unknown id does not throw here.
        /// </summary>
        public bool RemoveWeakTable(CxxTableId tableId)
        {
            var result = NativeMethods.Instance.ColumnManagerRemoveWeakTable(this.session.Handle, tableId.LowLevelRepresentation);
            return result;
        }

        /// <summary>
        /// The native clone is called only for its effect, and the method returns the same id it
        /// was given.
        /// </summary>
        public CxxTableId CloneTable(CxxTableId tableId)
        {
            NativeMethods.Instance.ColumnManagerCloneTable(this.session.Handle, tableId.LowLevelRepresentation);
            return tableId;
        }

        /// <summary>
        /// The source column is checked before the destination table, so a missing column is
        /// reported even when the table is also missing. The returned id is the one the native call
        /// gives the copy.
        /// </summary>
        public CxxColumnId AddColumnCopy(CxxTableId toTableId, CxxColumnId columnId)
        {
            if (!NativeMethods.Instance.ColumnManagerColumnExists(this.session.Handle, columnId))
            {
                throw new InvalidOperationException("Trying to add copy from non-existing column.");
            }

            var dataTable = NativeMethods.Instance.ColumnManagerGetTableFromId(this.session.Handle, toTableId.LowLevelRepresentation);
            if (dataTable.Pointer == IntPtr.Zero)
            {
                throw new InvalidOperationException("Trying to add copy to non-existing table.");
            }

            return NativeMethods.Instance.ColumnManagerAddColumnCopyToTable(this.session.Handle, columnId, dataTable);
        }

        /// <summary>
        /// Calls the id overload and returns the same CxxTable instance that was passed in.
        /// </summary>
        public CxxTable CloneTable(CxxTable table)
        {
            this.CloneTable(table.Id);
            return table;
        }

        public void CloneColumn(CxxColumnId columnId)
        {
            NativeMethods.Instance.ColumnManagerCloneColumn(this.session.Handle, columnId.LowLevelRepresentation);
        }

        /// <summary>
        /// Opens a reader on an anonymous pipe handle and passes it to the FileHandle overload,
        /// which closes it on every exit.
        /// </summary>
        public CxxTable LoadSBDF(SafeHandle pipeHandle, Action streamWriter, Action abortAction, PartialTableCallback partialTableCallback, bool useFasterWipImplementation)
        {
            return LoadSBDF(NativeMethods.Instance.FileOpenAnonymousPipeReader(pipeHandle), streamWriter, abortAction, partialTableCallback, useFasterWipImplementation);
        }

        /// <summary>
        /// Opens the named pipe and passes the result to the FileHandle overload, which closes it
        /// on every exit.
        /// </summary>
        public CxxTable LoadSBDF(string pipeName, Action streamWriter, Action abortAction, PartialTableCallback partialTableCallback, bool useFasterWipImplementation)
        {
            return LoadSBDF(NativeMethods.Instance.FileOpenPipe(pipeName), streamWriter, abortAction, partialTableCallback, useFasterWipImplementation);
        }

        /// <param name="fh">The file handle. Needs to be owned by caller (or one of the Load*).</param>
        /// <returns> error table on failure</returns>
        public CxxTable LoadSBDF(FileHandle fh, Action streamWriter, Action abortAction, PartialTableCallback partialTableCallback, bool useFasterWipImplementation)
        {
            // The outer finally closes fh on every path: an fh in error state, a throwing writer,
            // a faulted import and a normal return.
            try
            {
                CxxLogContext logcontext = null;
                // A log context is created only while query logging is on; its StartTime is later
                // used to work out the total execution time.
                if (CxxQueryLoggerService.Instance.IsLogging)
                {
                    logcontext = new CxxLogContext(() => "LoadSbdf");
                }

                // An fh that failed to open is rejected before any task starts, and the native
                // error code goes into the message.
                if (NativeMethods.Instance.FileIsError(fh))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unable to create a shared memory stream. Error code {0}", NativeMethods.Instance.FileGetError(fh)));
                }

                CxxTable table = null;
                // The native import reads from fh on a dedicated long-running task. It has to run
                // at the same time as streamWriter on this thread, because it consumes what the
                // writer puts into the pipe.
                var task = Task.Factory.StartNew(() =>
                {
                    var dtHandle = NativeMethods.Instance.ImportSbdf(this.session, fh, partialTableCallback, useFasterWipImplementation);
                    // A null table handle means the import failed. abortAction is invoked and an
                    // error table is returned instead of throwing, as the doc comment's return
                    // states.
                    if (dtHandle.Pointer == IntPtr.Zero)
                    {
                        abortAction();
                        table = CxxTable.CreateErrorTable();
                        return;
                    }

                    table = CxxTable.WithAllCurrentColumns(dtHandle);
                }, TaskCreationOptions.LongRunning);

                // If streamWriter throws, FileCancel runs before the rethrow, and the finally
                // still waits for the import task, so no import outlives this call.
                try
                {
                    streamWriter();
                }
                catch (Exception)
                {
                    NativeMethods.Instance.FileCancel(fh);
                    throw;
                }
                finally
                {
                    // If the import task itself faulted, Wait throws an AggregateException, and
                    // that exception leaves the method in place of any writer exception.
                    task.Wait();
                }

                // Timing is wall-clock DateTime measured against the context's StartTime.
                // OverheadTime is fixed at 0, and DotTiming is cleared only when the context's
                // field settings ask for it.
                if (logcontext != null)
                {
                    DateTime end = DateTime.Now;
                    logcontext.EndTime = end;
                    logcontext.TotalExecutionTime = (end - logcontext.StartTime).TotalMilliseconds;
                    logcontext.OverheadTime = 0;
                    if (logcontext.FieldSettings.DotTiming)
                    {
                        logcontext.DotTiming = string.Empty;
                    }

                    // IsLogging is read again, so a context created while logging was on is
                    // dropped if logging has been turned off since.
                    if (CxxQueryLoggerService.Instance.IsLogging)
                    {
                        CxxQueryLoggerService.Instance.Log(logcontext);
                    }
                }

                // On every path where the task does not fault, table holds either the imported
                // table or an error table.
                return table;
            }
            finally
            {
                if (fh != null)
                    NativeMethods.Instance.FileClose(fh);
            }
        }

        /// <summary>
        /// An id that resolves to no table gives 0 instead of an exception.
        /// </summary>
        public ulong GuessMemorySize(CxxTableId tableId)
        {
            var table = NativeMethods.Instance.ColumnManagerGetTableFromId(this.session.Handle,
                                                                           tableId.LowLevelRepresentation);
            if (table.Pointer == IntPtr.Zero)
            {
                return 0;
            }

            return NativeMethods.Instance.DataTableGuessMemorySize(table);
        }

        /// <summary>
        /// There is no existence check; the column id goes straight to the native estimate.
        /// </summary>
        public ulong GuessMemorySize(CxxColumnId columnId)
        {
            return NativeMethods.Instance.ColumnGuessMemorySize(this.session.Handle, columnId.LowLevelRepresentation);
        }

        /// <summary>
        /// An id that resolves to no table is reported as corrupt (true).
        /// </summary>
        public bool IsTableCorrupt(CxxTableId tableId)
        {
            var table = NativeMethods.Instance.ColumnManagerGetTableFromId(this.session.Handle,
                                                                           tableId.LowLevelRepresentation);
            if (table.Pointer == IntPtr.Zero)
            {
                return true;
            }

            return NativeMethods.Instance.DataTableIsCorrupt(this.session.Handle, table);
        }

        /// <summary>
        /// Opens a reader on an anonymous pipe handle and passes it to the FileHandle overload,
        /// which closes it.
        /// </summary>
        public CxxTable LoadSTDF(SafeHandle pipeHandle, Action streamWriter, Action<string> abortAction, PartialTableCallback partialTableCallback)
        {
            return LoadSTDF(NativeMethods.Instance.FileOpenAnonymousPipeReader(pipeHandle), streamWriter, abortAction, partialTableCallback);
        }

        /// <summary>
        /// Opens the named pipe and passes it to the FileHandle overload, which closes it.
        /// </summary>
        public CxxTable LoadSTDF(string pipeName, Action streamWriter, Action<string> abortAction, PartialTableCallback partialTableCallback)
        {
            return LoadSTDF(NativeMethods.Instance.FileOpenPipe(pipeName), streamWriter, abortAction, partialTableCallback);
        }

        /// <param name="fh">The file handle. Needs to be owned by caller (or one of the Load*).</param>
        /// <returns> error table on failure</returns>
        public CxxTable LoadSTDF(FileHandle fh, Action streamWriter, Action<string> abortAction, PartialTableCallback partialTableCallback)
        {
            // Follows the same flow as LoadSBDF, except that the native import also returns an
            // error string, which reaches abortAction when no table is produced.
            try
            {
                CxxLogContext logcontext = null;
                if (CxxQueryLoggerService.Instance.IsLogging)
                {
                    logcontext = new CxxLogContext(() => "LoadStdf");
                }

                if (NativeMethods.Instance.FileIsError(fh))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unable to create a shared memory stream. Error code {0}", NativeMethods.Instance.FileGetError(fh)));
                }

                CxxTable table = null;
                var task = Task.Factory.StartNew(() =>
                {
                    // errString is read only on the failure path, where it goes to abortAction
                    // before the error table is created.
                    string errString;
                    var dtHandle = NativeMethods.Instance.ImportStdf(this.session, fh, partialTableCallback, out errString);
                    if (dtHandle.Pointer == IntPtr.Zero)
                    {
                        abortAction(errString);
                        table = CxxTable.CreateErrorTable();
                        return;
                    }

                    table = CxxTable.WithAllCurrentColumns(dtHandle);
                }, TaskCreationOptions.LongRunning);

                // On a writer exception the file is cancelled so that task.Wait does not depend on
                // the import ending by itself.
                try
                {
                    streamWriter();
                }
                catch (Exception)
                {
                    NativeMethods.Instance.FileCancel(fh);
                    throw;
                }
                finally
                {
                    task.Wait();
                }

                if (logcontext != null)
                {
                    DateTime end = DateTime.Now;
                    logcontext.EndTime = end;
                    logcontext.TotalExecutionTime = (end - logcontext.StartTime).TotalMilliseconds;
                    logcontext.OverheadTime = 0;
                    if (logcontext.FieldSettings.DotTiming)
                    {
                        logcontext.DotTiming = string.Empty;
                    }

                    if (CxxQueryLoggerService.Instance.IsLogging)
                    {
                        CxxQueryLoggerService.Instance.Log(logcontext);
                    }
                }

                return table;
            }
            finally
            {
                if (fh != null)
                    NativeMethods.Instance.FileClose(fh);
            }
        }

        /// <summary>
        /// Passes the column id itself, not its low-level representation, to the native check;
        /// AddColumnCopy uses the same call.
        /// </summary>
        public bool ColumnExists(CxxColumnId columnId)
        {
            return NativeMethods.Instance.ColumnManagerColumnExists(this.session.Handle, columnId);
        }

        public bool RemoveColumn(CxxColumnId columnId)
        {
            return NativeMethods.Instance.ColumnManagerRemoveColumn(this.session.Handle, columnId.LowLevelRepresentation);
        }

        /// <summary>
        /// The log context is built when query logging is on or the trace logger is enabled at
        /// Trace level. A Stopwatch then times only the native sort, unlike the DateTime timing in
        /// the Load* methods.
        /// </summary>
        public void SortColumnValues(CxxColumnId columnId, CxxComparer comparer, CxxFormatter formatter)
        {
            CxxLogContext logcontext = null;
            Stopwatch sw = null;

            if (CxxQueryLoggerService.Instance.IsLogging || dotLogger.Logger.IsEnabledFor(log4net.Core.Level.Trace))
            {
                // The query text names the column's low-level id and the comparer's native pointer
                // in lowercase hex. For example, column 7 with pointer 0x1A2B gives "SORTCOL [7]
                // 1a2b".
                string query = string.Format(CultureInfo.InvariantCulture, "SORTCOL [{0}] {1}", columnId.LowLevelRepresentation, comparer.Handle.Pointer.ToString("x"));
                logcontext = new CxxLogContext(() => query);
                sw = new Stopwatch();
                sw.Start();
            }

            NativeMethods.Instance.ColumnManagerSortColumnValues(this.session.Handle, columnId.LowLevelRepresentation, comparer.Handle, formatter.Handle, false);

            if (logcontext != null)
            {
                sw.Stop();

                // The context goes to the query logger if that is still on, and separately to the
                // trace logger as a formatted string if Trace is enabled.
                logcontext.EndTime = DateTime.Now;
                logcontext.TotalExecutionTime = sw.ElapsedMilliseconds;
                logcontext.OverheadTime = 0;
                logcontext.DotTiming = string.Empty;

                if (CxxQueryLoggerService.Instance.IsLogging)
                {
                    CxxQueryLoggerService.Instance.Log(logcontext);
                }

                if (Internal.TraceLogger.IsTraceEnabled(dotLogger))
                    Internal.TraceLogger.Trace(dotLogger, CxxQueryLoggerService.GetLogString(logcontext));
            }
        }

        /// <summary>
        /// Follows the same logging and timing pattern as SortColumnValues; for column 7 the query
        /// text is "REINDEX [7]".
        /// </summary>
        public void ReindexColumn(CxxColumnId columnId)
        {
            CxxLogContext logcontext = null;
            Stopwatch sw = null;

            if (CxxQueryLoggerService.Instance.IsLogging || dotLogger.Logger.IsEnabledFor(log4net.Core.Level.Trace))
            {
                string query = string.Format(CultureInfo.InvariantCulture, "REINDEX [{0}]", columnId.LowLevelRepresentation);
                logcontext = new CxxLogContext(() => query);
                sw = new Stopwatch();
                sw.Start();
            }

            NativeMethods.Instance.ColumnManagerReindexColumn(this.session.Handle, columnId.LowLevelRepresentation, false);

            if (logcontext != null)
            {
                sw.Stop();

                logcontext.EndTime = DateTime.Now;
                logcontext.TotalExecutionTime = sw.ElapsedMilliseconds;
                logcontext.OverheadTime = 0;
                logcontext.DotTiming = string.Empty;

                if (CxxQueryLoggerService.Instance.IsLogging)
                {
                    CxxQueryLoggerService.Instance.Log(logcontext);
                }

                if (Internal.TraceLogger.IsTraceEnabled(dotLogger))
                    Internal.TraceLogger.Trace(dotLogger, CxxQueryLoggerService.GetLogString(logcontext));
            }
        }

        /// <summary>
        /// The value passed is the increase in file position since the previous report, not the
        /// absolute position.
        /// </summary>
        public delegate void UpdateProgress(long filepos);

        /// <summary>
        /// Opens filePath, runs the native zip read on a task and polls for progress until it ends.
        /// It returns an id wrapping the returned table handle. Open errors, task exceptions and
        /// errors left on the file after the read all surface as exceptions, and fh is closed in
        /// every case.
        /// </summary>
        public CxxTableId ReadTableFromZip(string filePath, CxxReadTableSettings settings, string entry, UpdateProgress updateProgress, HashSet<CxxColumnId> columnsToIgnore)
        {
            FileHandle fh = null;
            try
            {
                fh = NativeMethods.Instance.FileOpenRead(filePath);
                if (NativeMethods.Instance.FileIsError(fh))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Failed to open file {0} for reading. Error code {1}", filePath, NativeMethods.Instance.FileGetError(fh)));
                }

                TableHandle table = null;
                try
                {
                    // The first poll starts from position 0. If the file is at 4096 by then,
                    // updateProgress(4096) is called and pos becomes 4096. A later poll that still
                    // reads 4096 gives delta 0 and no call.
                    long pos = 0;
                    Action worker = () =>
                    {
                        if (updateProgress != null)
                        {
                            long newPos = NativeMethods.Instance.FileGetPos(fh);
                            long delta = newPos - pos;
                            pos += delta;
                            if (delta > 0)
                            {
                                updateProgress(delta);
                            }
                        }
                    };

                    // Select is lazy; the ToArray inside the task builds the array of low-level
                    // ids. columnsToIgnore must not be null, because Select throws
                    // ArgumentNullException on a null source.
                    var columnsToIgnoreList = columnsToIgnore.Select(column => column.LowLevelRepresentation);

                    // The task stores the native result in table through the closure, and table is
                    // read only after the task has finished.
                    var task = Task.Factory.StartNew(() => table = NativeMethods.Instance.ColumnManagerReadTableFromZip(this.session.Handle, fh, settings, entry, columnsToIgnoreList.ToArray()));
                    try
                    {
                        // Wait(100) returns false after each 100 ms the read is still running, and
                        // every such timeout triggers one progress poll.
                        while (!task.Wait(100))
                        {
                            worker();
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while waiting cancels the file and waits for the task
                        // before the rethrow. That covers a faulted task and a throwing progress
                        // callback.
                        NativeMethods.Instance.FileCancel(fh);

                        // If the task faulted, this Wait throws its AggregateException again, and
                        // the outer catch picks it up.
                        task.Wait();
                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Cancelled read of data table entry {0} in file {1}", entry, filePath);
                        }

                        throw;
                    }
                }
                catch (AggregateException ex)
                {
                    // Unwraps the AggregateException from Task.Wait, so callers see the inner
                    // exception whether it came from the polling loop or from the wait inside the
                    // catch above.
                    throw ex.InnerException;
                }

                // The read can finish without throwing yet leave an error on the file. That code
                // is turned into text and thrown with the entry and path; an unlisted code such as
                // 5 appears as "Error code 5".
                if (NativeMethods.Instance.FileIsError(fh))
                {
                    string errorMessage = ErrorMessageFromCxxFileErrorCode(NativeMethods.Instance.FileGetError(fh));
                    // An extra note is appended when a non-null table handle came back even though
                    // the file reports an error.
                    if (table.Pointer != IntPtr.Zero)
                    {
                        errorMessage += "\r\n\r\nA TableHandle should not have been returned.";
                    }

                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                                                                      "Unable to read data table entry {0} from file {1}:\r\n\r\n{2}",
                                                                      entry, filePath, errorMessage));
                }

                return new CxxTableId(table);
            }
            finally
            {
                if (fh != null)
                    NativeMethods.Instance.FileClose(fh);
            }
        }

        /// <summary>
        /// Mirrors ReadTableFromZip for writing. The table to save comes from tableSettings, and
        /// nothing is returned on success.
        /// </summary>
        public void WriteTableToZip(string filePath, CxxWriteTableSettings tableSettings, string entry, UpdateProgress updateProgress)
        {
            FileHandle fh = null;
            try
            {
                fh = NativeMethods.Instance.FileOpenWrite(filePath);
                if (NativeMethods.Instance.FileIsError(fh))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unable to open file {0} for writing. Error code {1}", filePath, NativeMethods.Instance.FileGetError(fh)));
                }

                try
                {
                    // pos starts at the current file position instead of 0, so the deltas count
                    // only bytes moved during this write.
                    long pos = NativeMethods.Instance.FileGetPos(fh);
                    Action worker = () =>
                        {
                            if (updateProgress != null)
                            {
                                long newPos = NativeMethods.Instance.FileGetPos(fh);
                                long delta = newPos - pos;
                                pos += delta;
                                if (delta > 0)
                                {
                                    updateProgress(delta);
                                }
                            }
                        };

                    var task = Task.Factory.StartNew(() => NativeMethods.Instance.WriteTableSettingsWriteToZip(this.session.Handle, tableSettings.Handle, fh, entry));
                    try
                    {
                        while (!task.Wait(100))
                        {
                            worker();
                        }
                    }
                    catch (Exception)
                    {
                        // Here the file is cancelled and the cancellation logged before the task
                        // is waited on. In both zip methods the task is finished before the
                        // exception is rethrown.
                        NativeMethods.Instance.FileCancel(fh);
                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Cancelled save of data table {0} to entry {1} in file {2}", tableSettings.TableId, entry, filePath);
                        }

                        task.Wait();
                        throw;
                    }
                }
                catch (AggregateException ex)
                {
                    throw ex.InnerException;
                }

                // Post-write check for an error left on the file, using the same code-to-text
                // mapping as the read.
                if (NativeMethods.Instance.FileIsError(fh))
                {
                    string errorMessage = CxxColumnManager.ErrorMessageFromCxxFileErrorCode(NativeMethods.Instance.FileGetError(fh));
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unable to save data table {0} to entry {1} in file {2}:\r\n\r\n{3}", tableSettings.TableId, entry, filePath, errorMessage));
                }
            }
            finally
            {
                if (fh != null)
                    NativeMethods.Instance.FileClose(fh);
            }
        }

        /// <summary>
        /// Maps four named native file error codes to readable messages for the zip methods. Any
        /// other value falls back to "Error code " followed by the number, so 17 gives "Error code
        /// 17".
        /// </summary>
        private static string ErrorMessageFromCxxFileErrorCode(int errorCode)
        {
            const int eocdrError = 0x5A4950;
            const int invalidOffset = 0x4F4653;
            const int improperCompressionMode = 0x434D50;
            const int crcError = 0x435243;

            string result;
            switch (errorCode)
            {
                case eocdrError:
                    result = "Error while trying to read the ZIP central directory in the DXP archive.";
                    break;

                case invalidOffset:
                    result = "Invalid offset 0 in the DXP archive, possibly due to I/O error.";
                    break;

                case improperCompressionMode:
                    result = "Invalid compression mode used for DataTables/ entry; most likely caused by using a third-party tool to manipulate the DXP archive.";
                    break;

                case crcError:
                    result = "Failed CRC check. The file content is corrupt. Possible causes could range from a hardware error (in RAM, disk, network, etc.) to some third-party software having manipulated the DXP archive.";
                    break;

                default:
                    result = "Error code " + errorCode;
                    break;
            }

            return result;
        }

        public override string ToString()
        {
            // For a collection holding three tables this gives "ColumnManager [ table count = 3
            // ]".
            return string.Format(CultureInfo.InvariantCulture, "ColumnManager [ table count = {0} ]", this.Tables.Count);
        }
    }
}
