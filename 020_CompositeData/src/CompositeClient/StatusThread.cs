/*
 * Runs one background thread that wakes every ten seconds, rereads the error-logging flag, status
 * interval and trace folder from the stored settings, and appends a status section to the status
 * log once per interval when a folder and positive interval are set. Threads and connections
 * registered from other threads are kept in Hashtables guarded by their SyncRoot. Each pass drops
 * dead threads, and the connection dump drops connections whose Decoder is null. Nothing runs
 * until init starts the thread. File writes from log and from the loop share one instance lock.
 */
using System;
using System.Text;
using System.Collections;
using System.Threading;
using System.IO;
using Composite.Data.Common;

namespace Composite.Data.CompositeClient;

//
// Static class support managing status/monitoring
//
internal class StatusThread : ADONetMessageKeys
{
    /// <summary>
    /// Both files sit directly in the trace folder: status dumps go to the first, error messages
    /// and loop exceptions to the second.
    /// </summary>
    private static readonly String STATUS_FILENAME = "CisAdoNet_status.log";
    private static readonly String ERRORS_FILENAME = "CisAdoNet_errors.log";

    /// <summary>
    /// Used as sets: each object is stored as both key and value, so adding the same thread or
    /// connection twice leaves one entry.
    /// </summary>
    private readonly Hashtable threadTable;
    private readonly Hashtable connectionTable;

    private CompositeConnectionStringBuilder settings;
    private bool errorLoggingEnabled;
    private int statusInterval;
    private String traceFolder;
    /// <summary>
    /// Unix-epoch milliseconds of the last status dump; 0 means none yet, so the next enabled pass
    /// dumps at once.
    /// </summary>
    private long lastDumpTime;
    private readonly ManualResetEvent initEvent;
    private readonly Thread thisThread;

    //
    // Constructor and helpers
    //
    internal StatusThread()
    {
        this.threadTable = new Hashtable();
        this.connectionTable = new Hashtable();
        this.errorLoggingEnabled = false;
        this.statusInterval = 0;
        this.traceFolder = null;
        this.lastDumpTime = 0;
        this.initEvent = new ManualResetEvent(false);

        this.thisThread = new Thread(Run);
        this.thisThread.Name = "CIS-StatusThread";
        // Background, so the endless loop never keeps the process alive; it is created here but
        // started only by init.
        this.thisThread.IsBackground = true;
    }

    public override string ToString()
    {
        return "Thread[" + thisThread.Name + "]";
    }

    // more control (but redundant?) Used for testing now
    public void init(CompositeConnectionStringBuilder settings)
    {
        // Only the first call, while settings is still null, stores the builder and starts the
        // thread. It then waits up to 2.5 seconds for Run's first settings load, and a timeout is
        // ignored.
        lock (this)
        {
            if (this.settings == null)
            {

                this.settings = settings;
                thisThread.Start();
                try
                {
                    initEvent.WaitOne(2500, false);
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }
    }

    public void addThread(Thread t)
    {
        lock (threadTable.SyncRoot) { threadTable[t] = t; }
    }

    public void addConnection(ClientChannelConnection connection)
    {
        lock (connectionTable.SyncRoot) { connectionTable[connection] = connection; }
    }

    public void removeConnection(ClientChannelConnection connection)
    {
        lock (connectionTable.SyncRoot) { connectionTable.Remove(connection); }
    }

    // guard logging
    public bool isLoggingEnabled()
    {
        // Both fields are set only by Run, so this is false before the thread's first pass and
        // whenever settings disable error logging.
        return traceFolder != null && errorLoggingEnabled;
    }

    // log to traceFolder
    public void log(string msg)
    {
        if (traceFolder != null && errorLoggingEnabled)
        {
            appendToFile(traceFolder, ERRORS_FILENAME, null, msg);
        }
    }

    //
    // Periodicaly inspect the service
    //
    public void Run()
    {
        while (true)
        {
            try
            {
                //
                // Maybe re-init parameters
                //
                try
                {
                    // Settings are reread on every pass, so changes to the stored builder's
                    // properties take effect after at most about one 10-second sleep.
                    if (settings != null)
                    {
                        errorLoggingEnabled = settings.ErrorLoggingEnabled;
                        statusInterval = settings.StatusInterval;
                        traceFolder = settings.TraceFolder;
                    }
                    else
                    {
                        errorLoggingEnabled = false;
                        statusInterval = 0;
                        traceFolder = null;
                    }
                }
                catch (System.Security.SecurityException)
                {
                }
                //
                // Signal init
                //
                initEvent.Set();
                //
                // Maybe prepare to write
                //
                if (traceFolder == null || traceFolder.Equals("") || statusInterval <= 0)
                {

                    // Disabling status output resets the timer, so re-enabling it dumps on the
                    // next pass instead of waiting a full interval.
                    lastDumpTime = 0;
                }
                else
                {

                    //
                    // Maybe dump
                    //
                    long now = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                    // statusInterval is in seconds. With 60, a dump happens on the first pass
                    // after more than 60000 ms, checked only as often as the 10-second sleep
                    // allows.
                    if (lastDumpTime == 0 || now - lastDumpTime > statusInterval * 1000)
                    {
                        lastDumpTime = now;
                        appendToFile(traceFolder, STATUS_FILENAME,
                            "THREADS",
                            threadDump(threadTable));

                        appendToFile(traceFolder, STATUS_FILENAME,
                            "CONNECTIONS",
                            decoderDump(connectionTable));
                    }
                }
                //
                // Eliminate inactive threads
                //
                pruneDeadThreads(threadTable);
            }
            catch (Exception e)
            {
                //
                // Report unexpected failures
                //
                if (traceFolder != null)
                {
                    try
                    {
                        // Loop failures go to both files, and a failure while reporting is
                        // swallowed so the loop keeps running.
                        appendToFile(traceFolder, STATUS_FILENAME, "EXCEPTION", e.ToString());
                        appendToFile(traceFolder, ERRORS_FILENAME, "EXCEPTION", e.ToString());
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            //
            // Sleep
            //
            try
            {
                Thread.Sleep(10 * 1000);
            }
            catch (ThreadInterruptedException)
            {
            }
        }
    }

    // log to folder, appending to filename
    //
    private void appendToFile(String traceFolder, String filename,
        String header,
        String msg)
    {
        if (traceFolder == null)
        {
            return;
        }
        // One instance lock serializes all writers, so lines from log callers and from the status
        // thread never mix within a file.
        lock (this)
        {

            try
            {
                String dateStamp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                dateStamp = dateStamp + "_" + Thread.CurrentThread.ManagedThreadId.ToString();

                // The file is opened in append mode and closed after each message, and the path
                // joins folder and file name with a backslash.
                StreamWriter out1 = new StreamWriter(traceFolder + "\\" + filename, true, Encoding.Default);
                // A header starts a block with a separator line, then the header, timestamp and a
                // blank line. Without one, the message follows a timestamp and " -- " on the same
                // line.
                if (header != null)
                {
                    out1.WriteLine("===============================================================");
                    out1.WriteLine(header + " " + dateStamp);
                    out1.WriteLine("");
                }
                else
                {
                    out1.Write(dateStamp);
                    out1.Write(" -- ");
                }
                out1.Write(msg);
                // A line break is added only when the message lacks one, so dumps that already end
                // in a newline get no blank line.
                if (!msg.EndsWith(Environment.NewLine))
                {
                    out1.WriteLine("");
                }
                out1.Close();
            }
            catch (Exception e)
            {
                // Write errors are printed to the console and never reach the caller.
                Console.WriteLine(e.ToString());
            }
        }
    }

    // eliminate inactive threads
    private static void pruneDeadThreads(Hashtable threadTable)
    {
        Thread[] threads;
        // Keys are copied under the lock and IsAlive is checked outside it, so adders are not
        // blocked during inspection; each removal takes the lock again.
        lock (threadTable.SyncRoot)
        {
            threads = new Thread[threadTable.Keys.Count];
            threadTable.Keys.CopyTo(threads, 0);
        }
        for (int i = 0; i < threads.Length; i++)
        {
            Thread t = threads[i];
            if (!t.IsAlive)
            {
                lock (threadTable.SyncRoot) { threadTable.Remove(t); }
            }
        }
    }

    // display thread state for all threads
    private static String threadDump(Hashtable threadTable)
    {
        return "Thread dump functionality not implemented...";
    }

    private static String decoderDump(Hashtable connectionTable)
    {
        StringBuilder sb = new StringBuilder();

        ClientChannelConnection[] connections;
        lock (connectionTable.SyncRoot)
        {
            connections = new ClientChannelConnection[connectionTable.Keys.Count];
            connectionTable.Keys.CopyTo(connections, 0);
        }

        for (int i = 0; i < connections.Length; i++)
        {
            ClientChannelConnection connection = connections[i];
            WireDecoder decoder = connection.Decoder;
            // A connection without a decoder is removed from the table and left out of the dump.
            if (decoder == null)
            {
                lock (connectionTable.SyncRoot) { connectionTable.Remove(connection); }
                continue;
            }

            sb.AppendLine("CONNECTION: sessionId=" + connection.SessionId);
            sb.AppendLine(decoder.ToString());
            sb.AppendLine("");
        }
        return sb.ToString();
    }
}
