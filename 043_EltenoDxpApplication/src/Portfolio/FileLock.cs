using log4net;

using Elteno.Dxp.Application.Portfolio.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;

using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Elteno.Dxp.Application.Portfolio
{
    /// <summary>
    /// Interprocess lock of a given file that can be transfered to another thread.
    /// The lock file is locked (actually the file is opened) and regurlarily updated using a timer.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FileLock : IDisposable, IFileLock
    {
        private DisposeTracker disposeTracker = DisposeTrackerLog<FileLock>.CreateDisposeTracker(DisposeTrackerLogOverhead.None);
        private const int PollIntervallMillis = 1000; //Polling inetrval time for lock time

        private readonly IFileWrapper file;
        private Stream fileStream;
        private static readonly ILog log = LogManager.GetLogger(typeof(FileLock));

        //File lock maintainance thread stuff
        private Thread fileThread;
        private ManualResetEvent exitEvent;

        /// <summary>
        /// Creates a new FileLock instance
        /// </summary>
        /// <param name="file">file to lock</param>
        public FileLock(IFileWrapper file)
        {
            this.file = file;
        }

        /// <summary>Returns True if it looks likely to succeed in implementing HasLock by taking a lock. 
        /// It may still fail if the lock is acquired by another process between the call to CanGetLock and the call to HasLock.</summary>
        /// <returns>True if acquiring the lock is likely to succeed.</returns>
        public bool CanGetLock
        {
            get
            {
                if (!file.GetLockFileExists())
                {
                    // No lock file, we can claim ownership
                    return true;
                }
                // The lock file exists, but we may be arbitrarily many times past the file lock time-out.
                try
                {
                    string lockFileTimestampString;
                    using (TextReader lockFile = file.OpenLockFileForReading())
                    {
                        lockFileTimestampString = lockFile.ReadLine();
                    }
                    DateTime lastTimestamp;
                    // An empty, truncated or unreadable timestamp counts as abandoned, so a
                    // crashed writer cannot block others forever.
                    if (!DateTime.TryParse(lockFileTimestampString, out lastTimestamp))
                    {
                        // Unable to parse the timestamp, assume the lock is invalid and we can claim ownership
                        return true;
                    }

                    // The lock file time is within the threshold from the last known timestamp, so let the other owner retain his claim
                    TimeSpan timeSpan = DateTime.Now - lastTimestamp;

                    // Three seconds is three update intervals of 1000 ms, so a live owner has had
                    // about three chances to refresh before its lock is treated as expired.
                    if (timeSpan.TotalMilliseconds > 3000)
                    {
                        // File lock time-out, we can claim ownership
                        return true;
                    }
                }
                catch (IOException)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true if this FileLock instance has acquired a lock on the file.
        /// </summary>
        public bool HasLock
        {
            get { return fileStream != null; }
        }

        /// <summary>
        /// Releases the lock
        /// </summary>
        public void Dispose()
        {
            // The tracker is cleared before release so that Dispose counts as done even if
            // releasing throws.
            DisposeTracker.DisposeAndClear(ref disposeTracker);
            ReleaseLock();
        }

        /// <summary>
        /// Releases the lock that was acquired earlier
        /// </summary>
        public void ReleaseLock()
        {
            // The update thread is stopped first so it cannot write to the stream after it is
            // disposed.
            TerminateThread();
            CloseAndDeleteFile();
        }

        /// <summary>
        /// Tries to open the lock file for writing, returns true if successful.
        /// </summary>
        /// <returns>True if got the lock</returns>
        public bool TryGetLock()
        {
            // Calling this again while the lock is held changes nothing and starts no second
            // thread.
            if (fileStream != null)
            {
                // Already in possession of the lock.
                return true;
            }

            try
            {
                // Opening the file for writing is the lock itself; an IOException here usually
                // means another process holds it, and false is returned.
                fileStream = file.OpenLockFileForWriting();

                exitEvent = new ManualResetEvent(false);
                fileThread = new Thread(UpdateTimeStampAndLoop) { Priority = ThreadPriority.BelowNormal };
                BackgroundThread.SetupBackgroundThread("FileLockThread", fileThread, ApartmentState.Unknown, true);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        internal void UpdateTimeStamp()
        {
            if (fileStream != null)
            {
                // Overwrites from the start so readers see only the newest timestamp on the first
                // line. The round-trip "o" format is parsed by CanGetLock.
                fileStream.Seek(0, SeekOrigin.Begin);
                // The writer is not disposed, since that would close the shared lock stream.
                StreamWriter writer = new StreamWriter(fileStream, Encoding.UTF8);
                writer.WriteLine(DateTime.Now.ToString("o", Localization.InvariantCulture));
                writer.Flush();
            }
        }

        /// <summary>
        /// Closes the lock file if open and deletes it
        /// </summary>
        private void CloseAndDeleteFile()
        {
            if (fileStream != null)
            {
                fileStream.Dispose();
                fileStream = null;
                // Deleted only when this instance had opened the file, so another owner's lock
                // file is never removed.
                file.TryDeleteLockFile();
            }
        }

        private void TerminateThread()
        {
            if (fileThread != null && fileThread.IsAlive)
            {
                exitEvent.Set();
                // If the thread does not stop within 2000 ms, only a warning is logged and release
                // goes on.
                if (!fileThread.Join(2000))
                {
                    log.Warn(string.Format("FileLock update thread failed to terminate within {0}ms", 2000));
                }
                fileThread = null;
            }
        }

        /// <summary>
        /// Writes a timestamp right away, then once per PollIntervallMillis until exitEvent is set.
        /// The thread closes the event itself once the loop ends.
        /// </summary>
        private void UpdateTimeStampAndLoop()
        {
            do
            {
                UpdateTimeStamp();
            } while (exitEvent.WaitOne(PollIntervallMillis) == false);

            exitEvent.Close();
        }
    }

}
