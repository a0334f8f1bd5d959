/*
 * Reads, resets and disposes a wrapped row reader on one thread: either a dedicated worker thread
 * or, when the application thread is STA, the application thread through STAInvoke. The
 * constructor creates the wrapped reader through the creator delegate on that thread. It then
 * picks a batch size and, if a batch holds more than one row, builds one typed buffer per column.
 * MoveNextCore fetches a whole batch in a single Invoke by storing each column cursor's value
 * after every inner MoveNext, then replays the stored rows into the same cursors one at a time on
 * the caller's thread. Invoke passes a delegate to the worker through currentWork and blocks until
 * workDone is signalled. Dispose disposes the wrapped reader on that thread, then sets workExit
 * and posts an empty delegate so the worker's loop ends.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import;

[DoNotUseOutsideAssembly]
internal class SingleThreadedDataRowReader : DataRowReader
{
    /// <summary>
    /// Called inside Invoke, so the wrapped reader is created on the same thread that later moves
    /// and resets it.
    /// </summary>
    internal delegate DataRowReader DataRowReaderCreator();

    /// <summary>
    /// Stores and replays one column without the caller knowing its type. Store appends the
    /// cursor's current value, Retrieve writes the next stored value back into the same cursor, and
    /// Rewind empties the buffer for a new batch.
    /// </summary>
    private abstract class Buffer
    {
        public abstract void Store();

        public abstract bool Retrieve();

        public abstract void Rewind();

        /// <summary>
        /// Tests the supported MutableValueCursor&lt;T&gt; types one by one and returns the
        /// matching Buffer&lt;T&gt;. For any other cursor it returns null, which makes the
        /// constructor drop buffering for every column.
        /// </summary>
        public static Buffer Create(DataValueCursor cursor)
        {
            if (cursor is MutableValueCursor<double>)
            {
                return new Buffer<double>(cursor);
            }
            if (cursor is MutableValueCursor<string>)
            {
                return new Buffer<string>(cursor);
            }
            if (cursor is MutableValueCursor<int>)
            {
                return new Buffer<int>(cursor);
            }
            if (cursor is MutableValueCursor<DateTime>)
            {
                return new Buffer<DateTime>(cursor);
            }
            if (cursor is MutableValueCursor<decimal>)
            {
                return new Buffer<decimal>(cursor);
            }
            if (cursor is MutableValueCursor<BinaryLargeObject>)
            {
                return new Buffer<BinaryLargeObject>(cursor);
            }
            if (cursor is MutableValueCursor<bool>)
            {
                return new Buffer<bool>(cursor);
            }
            if (cursor is MutableValueCursor<long>)
            {
                return new Buffer<long>(cursor);
            }
            if (cursor is MutableValueCursor<TimeSpan>)
            {
                return new Buffer<TimeSpan>(cursor);
            }
            if (cursor is MutableValueCursor<float>)
            {
                return new Buffer<float>(cursor);
            }
            return null;
        }
    }

    private class Buffer<T> : Buffer
    {
        private MutableValueCursor<T> cursor;

        /// <summary>
        /// Index of the next stored row that Retrieve hands out; it equals values.Count once the
        /// batch is used up.
        /// </summary>
        private int bufferOffset;

        private List<T> values = new List<T>();

        /// <summary>
        /// Kept parallel to values; a false entry marks a null row, which Retrieve turns back into
        /// SetNullValue.
        /// </summary>
        private List<bool> valid = new List<bool>();

        public Buffer(DataValueCursor cursor)
        {
            this.cursor = (MutableValueCursor<T>)cursor;
        }

        public override void Store()
        {
            DataValue<T> dataValue = cursor.MutableDataValue;
            // ValidValue is appended even for null rows so that values and valid always grow
            // together and share indices.
            values.Add(dataValue.ValidValue);
            valid.Add(dataValue.HasValidValue);
        }

        public override bool Retrieve()
        {
            if (bufferOffset == values.Count)
            {
                return false;
            }
            // Example: after three Stores, successive calls use indices 0, 1 and 2, and the fourth
            // call returns false.
            int index = bufferOffset++;
            DataValue<T> dataValue = cursor.MutableDataValue;
            if (valid[index])
            {
                dataValue.ValidValue = values[index];
            }
            else
            {
                dataValue.SetNullValue();
            }
            return true;
        }

        public override void Rewind()
        {
            // Clearing both lists together with the offset makes the next batch store and replay
            // from index 0.
            bufferOffset = 0;
            values.Clear();
            valid.Clear();
        }
    }

    /// <summary>
    /// MoveNext, Reset and Dispose on this reader run only inside Invoke, while Columns and
    /// ResultProperties are read directly on the caller's thread.
    /// </summary>
    private DataRowReader inputReader;

    /// <summary>
    /// Null when the application thread is STA, in which case Invoke uses STAInvoke instead;
    /// Dispose sets it to null again.
    /// </summary>
    private Thread workerThread;

    private readonly ApplicationThread applicationThread;

    private object currentWorkSync = new object();

    /// <summary>
    /// Pending delegate for the worker, guarded by currentWorkSync; Invoke or Dispose sets it and
    /// the worker clears it when taking it.
    /// </summary>
    private ApplicationInvocation currentWork;

    private object workDoneSync = new object();

    /// <summary>
    /// Set by the worker when a delegate finishes and reset by the waiting Invoke, so the single
    /// flag serves each call in turn.
    /// </summary>
    private bool workDone;

    private object workExitSync = new object();

    private bool workExit;

    /// <summary>
    /// Rows read per Invoke when buffering, or 0 when the reader has no columns.
    /// </summary>
    private int batchRows;

    /// <summary>
    /// Hold all all buffered value columns of the current batch. Empty if there are no buffered columns
    /// or exactly one row in a batch.
    /// </summary>
    private List<Buffer> buffers = new List<Buffer>();

    public SingleThreadedDataRowReader(DataRowReaderCreator inputReader, ApplicationThread applicationThread)
    {
        this.applicationThread = applicationThread;
        // The worker copies the application thread's apartment state and runs its loop inside that
        // thread's impersonation settings.
        if (applicationThread.GetApartmentState() != ApartmentState.STA)
        {
            workerThread = new Thread(delegate()
            {
                applicationThread.ApplicationThreadSettings.ImpersonateWithNoCheck(delegate
                {
                    bool exitRequested;
                    while (true)
                    {
                        lock (workExitSync)
                        {
                            // The exit flag is checked only before waiting, so Dispose must also
                            // post a delegate to wake a worker already blocked in Monitor.Wait.
                            exitRequested = workExit;
                        }
                        if (exitRequested)
                        {
                            break;
                        }
                        ApplicationInvocation applicationInvocation = null;
                        lock (currentWorkSync)
                        {
                            while (currentWork == null)
                            {
                                Monitor.Wait(currentWorkSync);
                            }
                            applicationInvocation = currentWork;
                            // Cleared under the lock so that the same delegate is never taken
                            // twice.
                            currentWork = null;
                        }
                        if (applicationInvocation != null)
                        {
                            applicationInvocation();
                        }
                    }
                });
            });
            BackgroundThread.SetupBackgroundThread("SingleThreadedDataRowReader", workerThread, applicationThread.GetApartmentState(), true);
        }
        // Runs on the worker or on the STA thread, so the wrapped reader lives on the thread that
        // will read from it.
        Invoke(delegate
        {
            this.inputReader = inputReader();
        });
        // Spreads about 10000 values per batch across the columns. For example, 4 columns give
        // 2500 rows, 20000 columns give Math.Max(1, 0) = 1, and no columns give 0.
        batchRows = ((this.inputReader.Columns.Count > 0) ? Math.Max(1, 10000 / this.inputReader.Columns.Count) : 0);
        // With one row or fewer per batch no buffers are built, and MoveNextCore calls the inner
        // MoveNext once per row.
        if (batchRows <= 1)
        {
            return;
        }
        foreach (DataRowReaderColumn column in this.inputReader.Columns)
        {
            Buffer buffer = Buffer.Create(column.Cursor);
            if (buffer == null)
            {
                // One column without a buffer type turns buffering off for all columns, and rows
                // then go through the unbuffered path.
                buffers.Clear();
                break;
            }
            buffers.Add(buffer);
        }
    }

    /// <summary>
    /// Runs work synchronously on the reader's thread and blocks the caller until it ends. On the
    /// worker path, an exception thrown by work is captured there and rethrown here wrapped by
    /// ExceptionHelper.TargetInvocation.
    /// </summary>
    private void Invoke(ApplicationInvocation work)
    {
        if (workerThread == null)
        {
            applicationThread.STAInvoke(delegate
            {
                work();
            });
            return;
        }
        // Written on the worker and read only after workDone has been observed under workDoneSync.
        Exception threadException = null;
        lock (currentWorkSync)
        {
            currentWork = delegate
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    threadException = ex;
                }
                finally
                {
                    // Done in finally so the waiting caller is released even when work throws;
                    // without it Invoke would wait forever.
                    lock (workDoneSync)
                    {
                        workDone = true;
                        Monitor.PulseAll(workDoneSync);
                    }
                }
            };
            Monitor.PulseAll(currentWorkSync);
        }
        lock (workDoneSync)
        {
            while (!workDone)
            {
                Monitor.Wait(workDoneSync);
            }
            workDone = false;
        }
        if (threadException != null)
        {
            throw ExceptionHelper.TargetInvocation(threadException);
        }
    }

    protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
    {
        return inputReader.Columns;
    }

    protected override ResultProperties GetResultPropertiesCore()
    {
        return inputReader.ResultProperties;
    }

    /// <summary>
    /// Hands out the next buffered row if any buffer still has one. Only when all buffers are
    /// exhausted does it read a new batch on the worker and then retrieve that batch's first row.
    /// Without buffers, each call performs one inner MoveNext.
    /// </summary>
    protected override bool MoveNextCore()
    {
        bool hasRow = false;
        if (buffers.Count != 0)
        {
            foreach (Buffer buffer in buffers)
            {
                if (buffer.Retrieve())
                {
                    hasRow = true;
                }
            }
        }
        int storedRowCount = 0;
        if (!hasRow)
        {
            // Empties every buffer before the new batch is stored, so Store appends from index 0.
            foreach (Buffer buffer2 in buffers)
            {
                buffer2.Rewind();
            }
            Invoke(delegate
            {
                if (buffers.Count != 0)
                {
                    // Stores up to batchRows rows and stops early when the input ends. Example:
                    // with batchRows 2500 and 1000 rows left, 1000 rows are stored, and the next
                    // batch stores 0.
                    for (; storedRowCount < batchRows && inputReader.MoveNext(); storedRowCount++)
                    {
                        foreach (Buffer buffer3 in buffers)
                        {
                            buffer3.Store();
                        }
                    }
                }
                else
                {
                    // In the unbuffered case the inner cursors already hold the row, so hasRow is
                    // just MoveNext's result.
                    hasRow = inputReader.MoveNext();
                }
            });
        }
        // storedRowCount counts rows stored in this batch; zero means the input is used up and
        // hasRow stays false.
        if (storedRowCount > 0)
        {
            foreach (Buffer buffer4 in buffers)
            {
                if (buffer4.Retrieve())
                {
                    hasRow = true;
                }
            }
        }
        return hasRow;
    }

    /// <summary>
    /// Drops buffered rows before resetting the wrapped reader on its thread, so the next
    /// MoveNextCore starts a fresh batch.
    /// </summary>
    protected override void ResetCore()
    {
        foreach (Buffer buffer in buffers)
        {
            buffer.Rewind();
        }
        Invoke(delegate
        {
            inputReader.Reset();
        });
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing)
            {
                if (inputReader != null)
                {
                    Invoke(delegate
                    {
                        inputReader.Dispose();
                    });
                    inputReader = null;
                }
                if (workerThread != null)
                {
                    lock (workExitSync)
                    {
                        // The flag is set before the empty delegate is posted, so after running
                        // that delegate the worker sees it and leaves its loop.
                        workExit = true;
                    }
                    lock (currentWorkSync)
                    {
                        currentWork = delegate
                        {
                        };
                        Monitor.PulseAll(currentWorkSync);
                    }
                    workerThread = null;
                }
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }
}
