/*
 * Base for the monitoring events, stamping each one at construction with the local time and its
 * UTC equivalent. Both times live only as formatted strings that get serialized, and the DateTime
 * views parse them back. Contents defaults to the runtime type name.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Monitoring
{
    [DataContract]
    internal abstract class LifeCycleEvent
    {
        /// <summary>
        /// Backslashes make the colons literal instead of the culture's time separator. Z is a
        /// literal letter, so this pattern suits only UTC values, while the zzz variant below
        /// writes the local offset, such as +02:00.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-ddTHH\\:mm\\:ss.fffZ";
        private const string DateTimeFormatWithTimezone = "yyyy-MM-ddTHH\\:mm\\:ss.fffzzz";

        protected LifeCycleEvent()
        {
            // Reading the clock once makes both stamps describe the same instant.
            DateTime dateTime = DateTime.Now; 
            Timestamp = dateTime;
            TimestampUtc = dateTime.ToUniversalTime();
        }

        [DataMember(Name = "TimestampUtc")]
        private string FormattedTimestampUtc { get; set; }

        [IgnoreDataMember]
        private DateTime TimestampUtc
        {
            get { return DateTime.ParseExact(FormattedTimestampUtc, DateTimeFormat, CultureInfo.InvariantCulture); }
            set { FormattedTimestampUtc = value.ToString(DateTimeFormat); }
        }

        [DataMember(Name = "Timestamp")]
        private string FormattedTimestamp { get; set; }

        [IgnoreDataMember]
        private DateTime Timestamp
        {
            get { return DateTime.ParseExact(FormattedTimestamp, DateTimeFormatWithTimezone, CultureInfo.InvariantCulture); }
            set { FormattedTimestamp = value.ToString(DateTimeFormatWithTimezone); }
        }

        internal virtual string Contents => GetType().ToString();
    }
}
