/*
 * Logs the start and end of an operation with elapsed times, writing every line through
 * Logger.Debug with the log context as a prefix. Timing works in laps: each timed line resets the
 * start time, so the next one measures from that point.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log
{
    internal class DebugLogger
    {
        private readonly string logContext;
        private readonly string operationDescription;

        private DateTime operationStartTime;

        internal DebugLogger(string logContext, string operationDescription)
        {
            this.logContext = logContext;
            this.operationDescription = operationDescription;

            // Logged without a duration, as "context: description ...", before the start time is
            // set.
            Log(operationDescription + " ...", null);
            this.operationStartTime = DateTime.Now;
        }

        public void LogSuccess()
        {
            LogWithDuration(null);
        }

        public void LogFailure(Exception ex)
        {
            var message =
                string.Format(CultureInfo.InvariantCulture,
                    "... {0} failed with exception: {1}", operationDescription, ex.Message);
            // Reads ex.Message, so a null exception throws here instead of logging.
            Log(message, operationStartTime);
        }

        public void LogWithDuration([Localizable(false)]string message)
        {
            var durationMessage =
                string.Format(CultureInfo.InvariantCulture,
                    "... {0} {1}", operationDescription, (message ?? "succeeded"));
            Log(durationMessage, this.operationStartTime);
        }

        internal void Log([Localizable(false)]string message, DateTime? startTime)
        { 
            // A start 2 seconds ago appends a duration TimeSpan of about 00:00:02, while a null
            // start appends nothing.
            var durationMessage = startTime.HasValue
                     ? string.Format(CultureInfo.InvariantCulture, " (duration: {0})", (DateTime.Now - startTime.Value))
                     : string.Empty;

            // This class does not check Logger.IsDebugEnabled.
            Logger.Debug(string.Format(CultureInfo.InvariantCulture,
                                       "{0}: {1}{2}",
                                       logContext,
                                       message,
                                       durationMessage));
            if (startTime.HasValue)
            {
                // Restarting the clock means a following LogWithDuration reports only the time
                // since this line: calls at 2 s and 5 s after the start log about 2 and 3 seconds.
                operationStartTime = DateTime.Now;
            }
        }
    }
}
