/*
 * A notification message that carries job monitoring counters as long values. The constructor
 * stores them as the text data of a message typed eJobMonitoringUpdated. MonitoringInfo turns them
 * back into numbers. When the object came from parsing a string, MonitoringInfo first parses the
 * data attribute into longs.
 */
using System;
using Tibco.SplusServer.Api.Domain.Monitor;

namespace Tibco.SplusServer.Api.Domain
{
    public class MonitoringNotificationMessage : NotificationMessage
    {
        private long[] longData;

        public MonitoringNotificationMessage()
            : base()
        {
        }

        public MonitoringNotificationMessage(DateTime time, string serverId, NotificationType notificationType, String jobId, long[] longData)
            : base(time, serverId, eNotificationMessageType.eJobMonitoringUpdated, notificationType,
            jobId, ConvertToStringArray(longData))
        {
            // Keeps the original numbers so MonitoringInfo does not need to parse the text back.
            this.longData = longData;
        }

        protected static string[] ConvertToStringArray(long[] longData)
        {
            String[] result = new String[longData.Length];
            for (int i = 0; i < longData.Length; i++)
            {
                result[i] = "" + longData[i];
            }
            return result;
        }

        public EngineMonitoringInfo MonitoringInfo
        {
            get
            {
                // For parsed messages longData starts null, so the data strings are parsed once
                // and cached; an entry that is not a valid integer throws FormatException.
                if (this.longData == null)
                {
                    this.longData = ConvertToLongArray(Data);
                }
                // Builds a new EngineMonitoringInfo on every access from the cached array.
                return new EngineMonitoringInfo(longData);
            }
        }

        protected static long[] ConvertToLongArray(string[] data)
        {
            long[] result = new long[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = Int64.Parse(data[i]);
            }
            return result;
        }
    }
}
