/*
 * Writes client trace output to a log file in a trace folder. LogManager.GetLogger creates a new
 * ClientLogger on each call and subscribes its LogPrinted event to a LogWriter shared per trace
 * level and folder pair. ClientLogger uses its trace level to decide which severities pass,
 * formats each message into a line and raises the event. LogWriter.Write only queues the line and
 * signals a semaphore, and a single long-running task drains the queue and appends the lines to
 * the file. Logging threads therefore never touch the file themselves.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Composite.Data.Common;


namespace Composite.Data.CompositeClient
{
    // Thread-Safe Log Writing
    // ***********************
    // Use only once instance per log file. That means create only one LogWriter instance
    // per log file. There aren't any locking mechanisms to serialize writing access to the
    // log file. This will cause errors!


    /// <summary>
    /// This class serves the purpose of one Logger instance per trace level and logging folder.
    /// This is necessary due to the use of a single worker thread per logger
    /// The worker thread performs the writes to the given file path
    /// </summary>
    internal class LogManager
    {
        /// <summary>
        /// Writers are keyed by "level|folder"; loggers created with the same pair share one writer
        /// and one worker task.
        /// </summary>
        private static readonly ConcurrentDictionary<string, LogWriter> LogWriters = new ConcurrentDictionary<string, LogWriter>();

        public static Logger GetLogger(string traceLevel, string traceFolder)
        {
            var key = string.Format("{0}|{1}", traceLevel, traceFolder);
            // A new logger is made on every call; only the writer behind it is shared.
            var logindex = new ClientLogger(traceLevel);

            LogWriter logWriter = null;
            // A writer is created only when the key is absent. GetOrAdd then returns whichever
            // writer is stored under the key, so two GetLogger("DEBUG", folder) calls give two
            // loggers feeding one writer.
            if (!LogWriters.ContainsKey(key))
            {
                logWriter = new LogWriter(traceLevel, traceFolder);
            }
            logWriter = LogWriters.GetOrAdd(key, logWriter);
            // Subscribing the writer's Write to the logger's event is what routes formatted lines
            // into the file queue.
            logindex.LogPrinted += logWriter.Write;

            return logindex;
        }
    }


    internal class LogWriter
    {
        private readonly Task writeToFileWorker;
        private readonly TextWriter writer;
        private const string LogFileName = "CsAdoNETDebug.log";
        /// <summary>
        /// Starts at zero so the worker blocks until the first Write releases a permit.
        /// </summary>
        private readonly SemaphoreSlim signal = new SemaphoreSlim(0);
        private readonly ConcurrentQueue<string> logQueue = new ConcurrentQueue<string>();

        public LogWriter(string traceLevel, string traceFolder)
        {
            // With a level of OFF, the writer opens no file and starts no worker.
            if (string.Compare(LoggerFields.OFF, traceLevel, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }
            // The folder is checked only when logging is on.
            if (string.IsNullOrEmpty(traceFolder))
            {
                throw new ArgumentException("Trace folder cannot be empty.");
            }
            string traceFilePath = Path.Combine(traceFolder, LogFileName);
            try
            {
                // CreateDirectory does nothing if the folder already exists. The stream then opens
                // in Append mode, which keeps earlier content, with ReadWrite sharing so others
                // can open the file meanwhile.
                Directory.CreateDirectory(traceFolder);

                // Define a stream. it is an abstract base class and provides a generic
                // view of a sequence of bytes.
                FileStream traceFileStream = new FileStream(traceFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);

                // set up StreamWriter as a Wrapper around the stream - this Writer is a
                // wrapper around the file stream.
                this.writer = new StreamWriter(traceFileStream);

                // LongRunning asks the scheduler for a dedicated thread, because WriteToFile loops
                // for as long as the writer exists.
                this.writeToFileWorker = Task.Factory.StartNew(WriteToFile, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
            catch (Exception e)
            {
                // Any failure is rethrown with the file path added to the message and the original
                // error as the inner exception.
                throw new Exception(string.Format("There is a problem while opening the file stream {0}. ", traceFilePath) + e.Message, e);
            }
        }

        /// <summary>
        /// this method can be called by all threads in parallel. _logQueue is thread-safe and prefomrs all necessary serializations.
        /// the serialization of the queued log messages will be performed by tah WriteToFile() method as a single thread. 
        /// </summary>
        public void Write(object sender, string log)
        {
            logQueue.Enqueue(log);
            // Each line adds one permit, but the worker may drain several lines per permit.
            signal.Release();
        }

        /// <summary>
        /// this method runs in its own thread. no two threads will execute this simultanuously. therefore it will execute everything serialized. 
        /// </summary>
        private void WriteToFile()
        {
            try
            {
                while (true)
                {
                    try
                    {
                        string l = "";
                        // The worker blocks only when the queue looks empty. Left-over permits
                        // from lines already drained just cause extra passes that find the queue
                        // empty and wait again.
                        if (!logQueue.TryPeek(out l))
                        {
                            signal.Wait();
                        }
                        else
                        {
                            // All lines queued so far are joined into one string, each ending with
                            // a newline, and written with a single Write and Flush.
                            var sb = new StringBuilder();
                            // get all log lines that have been queued until now
                            while (logQueue.TryDequeue(out l))
                            {
                                sb.AppendLine(l);
                            }
                            l = sb.ToString();
                            writer.Write(l);
                            writer.Flush();
                        }
                    }
                    catch (Exception e)
                    {
                        // Releasing here makes the next pass retry instead of blocking; the error
                        // is printed to the console, not to the log.
                        signal.Release();
                        Console.Out.WriteLine(e);
                    }
                }
            }
            finally
            {
                // Reached only if an exception escapes the inner handler and ends the loop; the
                // writer is then flushed and disposed.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Dispose();
                }
            }
        }
    }


    /// <summary>
    /// Logger implementation
    /// </summary>
    internal class ClientLogger : Logger
    {
        /// <summary>
        /// These flags are fixed at construction from the trace level. For example, WARN enables
        /// fatal, error and warn but not info or debug, ALL enables all five, and OFF enables none.
        /// </summary>
        private readonly bool isFatalEnabled;
        private readonly bool isErrorEnabled;
        private readonly bool isWarnEnabled;
        private readonly bool isInfoEnabled;
        private readonly bool isDebugEnabled;
        /// <summary>
        /// Optional; when set to non-blank text, it is added to every formatted line.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// Raised with each formatted line; GetLogger subscribes the shared writer's Write to it.
        /// </summary>
        public event EventHandler<string> LogPrinted;


        [Obsolete("Use LogManager.GetLogger method instead")]
        public ClientLogger(string traceLevel)
        {
            // Validation runs first, so an unknown level throws before any flag is set. A null
            // level fails with NullReferenceException on the first Equals call.
            ValidateTraceLevel(traceLevel);

            isFatalEnabled = !traceLevel.Equals(LoggerFields.OFF, StringComparison.OrdinalIgnoreCase);
            isErrorEnabled = !traceLevel.Equals(LoggerFields.OFF, StringComparison.OrdinalIgnoreCase)
                && !traceLevel.Equals(LoggerFields.FATAL, StringComparison.OrdinalIgnoreCase);
            isWarnEnabled = !traceLevel.Equals(LoggerFields.OFF, StringComparison.OrdinalIgnoreCase)
                && !traceLevel.Equals(LoggerFields.FATAL, StringComparison.OrdinalIgnoreCase)
                && !traceLevel.Equals(LoggerFields.ERROR, StringComparison.OrdinalIgnoreCase);
            isInfoEnabled = traceLevel.Equals(LoggerFields.INFO, StringComparison.OrdinalIgnoreCase)
                || traceLevel.Equals(LoggerFields.DEBUG, StringComparison.OrdinalIgnoreCase)
                || traceLevel.Equals(LoggerFields.ALL, StringComparison.OrdinalIgnoreCase);
            isDebugEnabled = traceLevel.Equals(LoggerFields.DEBUG, StringComparison.OrdinalIgnoreCase)
                || traceLevel.Equals(LoggerFields.ALL, StringComparison.OrdinalIgnoreCase);
        }


        public void setSessionID(string sid)
        {
            this.sessionId = sid;
        }

        public bool IsInfoEnabled
        {
            get { return isInfoEnabled; }
        }

        public bool IsDebugEnabled
        {
            get { return isDebugEnabled; }
        }

        private static void ValidateTraceLevel(string traceLevel)
        {
            // Comparison ignores case, so "debug" and "DEBUG" are both accepted.
            if (!traceLevel.Equals(LoggerFields.OFF, StringComparison.OrdinalIgnoreCase) &&
                !traceLevel.Equals(LoggerFields.FATAL, StringComparison.OrdinalIgnoreCase) &&
                !traceLevel.Equals(LoggerFields.ERROR, StringComparison.OrdinalIgnoreCase) &&
                !traceLevel.Equals(LoggerFields.WARN, StringComparison.OrdinalIgnoreCase) &&
                !traceLevel.Equals(LoggerFields.INFO, StringComparison.OrdinalIgnoreCase) &&
                !traceLevel.Equals(LoggerFields.DEBUG, StringComparison.OrdinalIgnoreCase) &&
                !traceLevel.Equals(LoggerFields.ALL, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Trace Level is invalid: " + traceLevel);
            }
        }

        public void debug(object message)
        {
            if (isDebugEnabled)
                Print(LoggerFields.DEBUG, message);
        }

        public void debug(object message, Exception t)
        {
            if (!isDebugEnabled)
                return;

            // The message and the exception go out as two separate lines, each with its own
            // timestamp and level.
            Print(LoggerFields.DEBUG, message);
            Print(LoggerFields.DEBUG, t);
        }

        public void info(object message)
        {
            if (isInfoEnabled)
                Print(LoggerFields.INFO, message);
        }

        public void info(object message, Exception t)
        {
            if (!isInfoEnabled)
                return;

            Print(LoggerFields.INFO, message);
            Print(LoggerFields.INFO, t);
        }

        public void warn(object message)
        {
            if (isWarnEnabled)
                Print(LoggerFields.WARN, message);
        }

        public void warn(object message, Exception t)
        {
            if (!isWarnEnabled)
                return;

            Print(LoggerFields.WARN, message);
            Print(LoggerFields.WARN, t);
        }

        public void error(object message)
        {
            if (isErrorEnabled)
                Print(LoggerFields.ERROR, message);
        }

        public void error(object message, Exception t)
        {
            if (!isErrorEnabled)
                return;

            Print(LoggerFields.ERROR, message);
            Print(LoggerFields.ERROR, t);
        }

        public void fatal(object message)
        {
            if (isFatalEnabled)
                Print(LoggerFields.FATAL, message);
        }

        public void fatal(object message, Exception t)
        {
            if (!isFatalEnabled)
                return;

            Print(LoggerFields.FATAL, message);
            Print(LoggerFields.FATAL, t);
        }

        private void Print(string logLevel, object message)
        {
            // Nothing is formatted when no handler is attached or the message is null, which also
            // skips a null exception in the two-argument overloads.
            if (LogPrinted == null || message == null)
            {
                return;
            }

            StringBuilder output = new StringBuilder();
            // The timestamp uses the invariant "G" format, so its layout does not change with the
            // machine's culture.
            output.Append(DateTime.Now.ToString("G", System.Globalization.DateTimeFormatInfo.InvariantInfo));
            output.AppendFormat("\t[{0}]", logLevel.ToUpper());
            if (!string.IsNullOrWhiteSpace(this.sessionId))
            {
                output.AppendFormat(" [session id={0}]", this.sessionId);
            }
            // For an exception, only its stack trace is appended, not its message or type.
            if (message is Exception)
            {
                Exception e = (Exception)message;
                output.Append(e.StackTrace);
            }
            else
            {
                output.Append(message);
            }
            // Handlers run synchronously on the calling thread; for LogWriter this only means
            // queueing the line.
            LogPrinted.Invoke(this, output.ToString());
        }
    }
}
