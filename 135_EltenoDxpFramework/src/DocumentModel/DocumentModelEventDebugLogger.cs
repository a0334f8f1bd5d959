/*
 * Writes a semicolon-separated trace of document-model events to a file while a debug build runs.
 * StartLogging opens the file and writes the header, and StopLogging closes it. In between, each
 * event method passes its data to one of two LogImpl overloads, which capture the time and thread
 * on the caller and hand formatting and writing to a thread-pool task. The static stream and
 * writer are shared by all of these and guarded by one lock; a null writer means logging is off,
 * so events before StartLogging or after StopLogging are dropped. Every public method is
 * Conditional on DEBUG, so calls to them vanish from callers compiled without that symbol.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal static class DocumentModelEventDebugLogger
    {
        /// <summary>
        /// Serializes every access to stream and writer, whether from StartLogging, StopLogging or
        /// the background write tasks.
        /// </summary>
        private static readonly object lockObject = new object();

        /// <summary>
        /// Both are null while logging is off; writer wraps stream, and the two are set and cleared
        /// together under lockObject.
        /// </summary>
        private static Stream stream;
        private static StreamWriter writer;

        [Conditional("DEBUG")]
        public static void LogCustomMessage(string message)
        {
            // The cast selects the PropertyName overload of LogImpl; a bare null would match both
            // overloads and fail to compile.
            LogImpl(message, null, (PropertyName)null, null, null);
        }
        [Conditional("DEBUG")]
        public static void EventRelayInvalidated(IDocumentNode affectedObject, PropertyName affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
            LogImpl("EventRelay invalidated", affectedObject, affectedProperty, reasonObject, reasonProperty);
        }

        /// <summary>
        /// Empty body: in DEBUG builds the call is kept but records nothing, and the same holds for
        /// the other empty hooks below.
        /// </summary>
        [Conditional("DEBUG")]
        public static void InternalEventHandlerCreated(IDocumentNode affectedObject, Delegate affectedProperty)
        {
        }

        [Conditional("DEBUG")]
        public static void InvalidatingInvariantKeeper(IDocumentNode affectedObject, Delegate affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
        }

        [Conditional("DEBUG")]
        public static void InvariantKeeperCreated(IDocumentNode affectedObject, Delegate affectedProperty)
        {
        }

        [Conditional("DEBUG")]
        public static void NewDocumentNode(IDocumentNode affectedObject)
        {
            LogImpl("DocumentNode created", affectedObject, (PropertyName)null, null, null);
        }

        [Conditional("DEBUG")]
        public static void StartingEvaluatingRuntimeProperty(IDocumentNode affectedObject, PropertyName affectedProperty)
        {
            LogImpl("Runtime property starting evaluation.", affectedObject, affectedProperty, null, null);
        }

        [Conditional("DEBUG")]
        public static void FinishedEvaluatingRuntimeProperty(IDocumentNode affectedObject, PropertyName affectedProperty)
        {
            LogImpl("Runtime property finished evaluation.", affectedObject, affectedProperty, null, null);
        }

        [Conditional("DEBUG")]
        public static void RuntimePropertyInvalidated(IDocumentNode affectedObject, PropertyName affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
            LogImpl("RuntimeProperty invalidated", affectedObject, affectedProperty, reasonObject, reasonProperty);
        }

        [Conditional("DEBUG")]
        public static void StartLogging(string filePath)
        {
            lock (lockObject)
            {
                // FileMode.Create truncates an existing file, so each session starts a fresh log;
                // FileShare.Read lets other processes read the log while it is being written.
                stream = File.Open(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                writer = new StreamWriter(stream);
                // Nine columns; every row LogImpl writes fills all nine, leaving empty text where
                // an object, property or thread name is null.
                writer.WriteLine("TimeStamp;Operation;AffectedObject;AffectedObjectID;AffectedProperty;ReasonObject;ReasonObjectID;ReasonProperty;ThreadName");
            }
        }

        [Conditional("DEBUG")]
        public static void StartRunningInternalEventHandler(IDocumentNode affectedObject, Delegate affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
        }

        [Conditional("DEBUG")]
        public static void StartRunningInvariantKeeper(IDocumentNode affectedObject, Delegate affectedProperty)
        {
        }

        [Conditional("DEBUG")]
        public static void StopLogging()
        {
            lock (lockObject)
            {
                // Makes a second StopLogging, or one without a prior StartLogging, do nothing.
                if (writer != null)
                {
                    // The writer is disposed first so its buffered text reaches the stream before
                    // the stream closes; clearing the fields makes any queued write task skip its
                    // row.
                    writer.Dispose();
                    writer = null;
                    stream.Dispose();
                    stream = null;
                }
            }
        }

        [Conditional("DEBUG")]
        public static void StopRunningInternalEventHandler(IDocumentNode affectedObject, Delegate affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
        }

        [Conditional("DEBUG")]
        public static void StopRunningInvariantKeeper(IDocumentNode affectedObject, Delegate affectedProperty)
        {
        }

        [Conditional("DEBUG")]
        public static void FireExternalEventHandler(Delegate affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
        }

        [Conditional("DEBUG")]
        public static void FireExternalThreadSafeEventHandler(Delegate affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
        }


        [Conditional("DEBUG")]
        public static void AssignableRuntimePropertyNewValue(IDocumentNode affectedObject, PropertyName affectedProperty)
        {
            LogImpl("AssignableRuntimeProperty new value", affectedObject, affectedProperty, null, null);
        }

        [Conditional("DEBUG")]
        public static void StartStreamingPropertySubscription(IDocumentNode affectedObject, PropertyName affectedProperty)
        {
            LogImpl("Start StreamingProperty subscription", affectedObject, affectedProperty, null, null);
        }

        [Conditional("DEBUG")]
        public static void StopStreamingPropertySubscription(IDocumentNode affectedObject, PropertyName affectedProperty)
        {
            LogImpl("Stop StreamingProperty subscription", affectedObject, affectedProperty, null, null);
        }

        [Conditional("DEBUG")]
        public static void StreamingPropertyInvalidated(IDocumentNode affectedObject, PropertyName affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
            LogImpl("StreamingProperty invalidated", affectedObject, affectedProperty, reasonObject, reasonProperty);
        }

        [Conditional("DEBUG")]
        private static void LogImpl(string operation, IDocumentNode affectedObject, Delegate affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
            // A cheap unlocked check skips the lock and the task when logging is off; the re-check
            // under the lock, and again inside the task, covers StopLogging running in between.
            if (writer == null)
                return;

            lock (lockObject)
            {
                if (writer == null)
                    return;
            }

            // Taken on the calling thread so the row records when and where the event happened,
            // not when the pool thread wrote it; Thread.Name is null for unnamed threads, and the
            // last column is then empty.
            DateTime timeStamp = DateTime.Now;
            string threadName = Thread.CurrentThread.Name;

            // Writing runs on a thread-pool task, so the caller never waits on file I/O; tasks may
            // run in any order, so rows can appear out of call order and the timestamp column
            // gives the true sequence.
            Task.Factory.StartNew(() =>
            {
                lock (lockObject)
                {
                    if (writer != null)
                    {
                        string affectedObjectName = string.Empty;
                        string affectedObjectId = string.Empty;
                        if (affectedObject != null)
                        {
                            // Nodes must be DocumentNode instances; any other IDocumentNode makes
                            // this cast throw inside the task, and the row is then not written.
                            affectedObjectId = ((DocumentNode)affectedObject).DocumentNodeId.ToString();
                            affectedObjectName = affectedObject.GetType().Name;
                        }
                        string reasonObjectName = string.Empty;
                        string reasonObjectId = string.Empty;
                        if (reasonObject != null)
                        {
                            reasonObjectName = reasonObject.GetType().Name;
                            reasonObjectId = ((DocumentNode)reasonObject).DocumentNodeId.ToString();
                        }
                        // With a delegate, the property column shows the name of the method the
                        // delegate points to.
                        string affectedPropertyName = (affectedProperty == null) ? string.Empty : affectedProperty.Method.Name;
                        string reasonPropertyName = (reasonProperty == null) ? string.Empty : reasonProperty.Internals.Name;

                        // Time of day only, to the millisecond, for example 14:03:07.125; the
                        // invariant culture keeps the separators fixed whatever the machine's
                        // locale.
                        string formattedTimeStamp = timeStamp.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);

                        writer.WriteLine(formattedTimeStamp + ";" + operation + ";" + affectedObjectName + ";" + affectedObjectId + ";" + affectedPropertyName + ";" + reasonObjectName + ";" + reasonObjectId + ";" + reasonPropertyName + ";" + threadName);
                        // Flushing every row keeps the file current for readers and for a process
                        // that ends without calling StopLogging.
                        writer.Flush();
                    }
                }
            });
        }

        /// <summary>
        /// Works like the Delegate overload except that the affected property column comes from the
        /// PropertyName's Internals.Name. This is the overload the event methods above reach.
        /// Unlike the other overload, it is not Conditional and has no unlocked pre-check.
        /// </summary>
        private static void LogImpl(string operation, IDocumentNode affectedObject, PropertyName affectedProperty, IDocumentNode reasonObject, PropertyName reasonProperty)
        {
            lock (lockObject)
            {
                if (writer == null)
                    return;
            }

            // Captured before the task starts, for the same reason as in the Delegate overload:
            // the row shows the event's time and thread.
            DateTime timeStamp = DateTime.Now;
            string threadName = Thread.CurrentThread.Name;

            Task.Factory.StartNew(() =>
            {
                lock (lockObject)
                {
                    if (writer != null)
                    {
                        string affectedObjectName = string.Empty;
                        string affectedObjectId = string.Empty;
                        if (affectedObject != null)
                        {
                            // The same DocumentNode requirement applies here: another
                            // IDocumentNode type makes the cast throw and loses the row.
                            affectedObjectId = ((DocumentNode)affectedObject).DocumentNodeId.ToString();
                            affectedObjectName = affectedObject.GetType().Name;
                        }
                        string reasonObjectName = string.Empty;
                        string reasonObjectId = string.Empty;
                        if (reasonObject != null)
                        {
                            reasonObjectName = reasonObject.GetType().Name;
                            reasonObjectId = ((DocumentNode)reasonObject).DocumentNodeId.ToString();
                        }
                        string reasonPropertyName = (reasonProperty == null) ? string.Empty : reasonProperty.Internals.Name;
                        // A null PropertyName, as passed by NewDocumentNode and LogCustomMessage,
                        // leaves the property column empty.
                        string affectedPropertyName = (affectedProperty == null) ? string.Empty : affectedProperty.Internals.Name;

                        string formattedTimeStamp = timeStamp.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);

                        // For example, NewDocumentNode on a node with id 42, called from a thread
                        // named Main at 14:03:07.125, yields "14:03:07.125;DocumentNode created;"
                        // followed by the node's type name, then ";42;;;;;Main".
                        writer.WriteLine(formattedTimeStamp + ";" + operation + ";" + affectedObjectName + ";" + affectedObjectId + ";" + affectedPropertyName + ";" + reasonObjectName + ";" + reasonObjectId + ";" + reasonPropertyName + ";" + threadName);
                        writer.Flush();
                    }
                }
            });
        }
    }
}
