using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Represents an update schedule, such as for DataAccessSource objects.
    /// </summary>
    [ImmutableObject(true)]
    [Serializable]
    internal sealed class UpdateScheduleForDataAccessSource : XmlSerializableObject, ISerializable
    {
        /// <summary>
        /// Gets the name for the XML element that stores the UpdateSchedule.
        /// </summary>
        public const string XmlLocalName = "UpdateSchedule";

        private const int DefaultUpdateInterval = 60;

        private readonly DateTime firstUpdate;
        private readonly TimeSpan updateInterval;

        /// <summary>
        /// Initializes a new instance of the UpdateScheduleForDataAccessSource class.
        /// </summary>
        public UpdateScheduleForDataAccessSource()
        {
            // With the default DateTime, interval schedules are aligned to multiples of the
            // interval counted from midnight of year 1.
            this.firstUpdate = new DateTime();
            this.updateInterval = TimeSpan.FromSeconds(DefaultUpdateInterval);
        }

        /// <summary>
        /// Initializes a new instance of the UpdateScheduleForDataAccessSource class.
        /// </summary>
        /// <param name="firstUpdate">The time and date when the normalized sequence of version timestamps
        /// starts. The normalized timestamps are given by the firstUpdate plus or minus interger
        /// multiples of updateInterval.</param>
        /// <param name="updateInterval">The update interval.</param>
        public UpdateScheduleForDataAccessSource(DateTime firstUpdate, TimeSpan updateInterval)
        {
            this.firstUpdate = firstUpdate;
            this.updateInterval = updateInterval;
        }

        /// <summary>
        /// Initializes a new instance of the UpdateScheduleForDataAccessSource class.
        /// </summary>
        /// <param name="element">An XmlElement to initialize from.</param>
        public UpdateScheduleForDataAccessSource(XmlElement element)
        {
            PopulateFromXml(element, out this.firstUpdate, out this.updateInterval);
        }

        private UpdateScheduleForDataAccessSource(SerializationInfo info, StreamingContext context)
        {
            // The "XML" key must match the one written in GetObjectData. The object travels as its
            // own XML text, so binary serialization and XML persistence share one format.
            var savedUpdateScheduleXml = info.GetString("XML");
            var document = ReadXmlFromString(savedUpdateScheduleXml);
            var element = document.SelectRequiredElement(XmlLocalName);
            PopulateFromXml(element, out this.firstUpdate, out this.updateInterval);
        }

        /// <summary>
        /// Gets the <see cref="DayOfWeek"/> for the update schedule.
        /// Is used only with weekly updates.
        /// </summary>
        public DayOfWeek DayOfWeek
        {
            get
            {
                return this.firstUpdate.DayOfWeek;
            }
        }

        /// <summary>
        /// Gets the hour of the day for the update schedule.
        /// Is used only with weekly and daily updates.
        /// </summary>
        public int UpdateHour
        {
            get
            {
                return this.firstUpdate.Hour;
            }
        }

        /// <summary>
        /// Determines if daily updates are used.
        /// </summary>
        public bool HasDailyUpdates
        {
            get
            {
                // Only the whole-day component is checked, so any interval with Days == 1 takes
                // the daily branch, whatever its hours and minutes are. Previous and next versions
                // still add or subtract the full interval.
                return this.updateInterval.Days == 1;
            }
        }

        /// <summary>
        /// Determines if weekly updates are used.
        /// </summary>
        public bool HasWeeklyUpdates
        {
            get
            {
                return this.updateInterval.Days == 7;
            }
        }

        /// <summary>
        /// Gets the update interval.
        /// </summary>
        public TimeSpan UpdateInterval
        {
            get
            {
                return this.updateInterval;
            }
        }

        /// <summary>
        /// Creates an instance of the UpdateScheduleForDataAccessSource class given an update interval.
        /// </summary>
        /// <param name="interval">Frequency of the updates.</param>
        /// <returns>An instance of the UpdateSchedule class.</returns>
        public static UpdateScheduleForDataAccessSource CreateUpdateSchedule(TimeSpan interval)
        {
            // The default DateTime anchors the grid. For daily or weekly intervals this gives an
            // update hour of 0, with Monday as the weekly day.
            return new UpdateScheduleForDataAccessSource(new DateTime(), interval);
        }

        /// <summary>
        /// Creates an instance of the UpdateScheduleForDataAccessSource class given an update time of the day.
        /// </summary>
        /// <param name="updateHour">The hour of the day when the first daily update take place.</param>
        /// <returns>An instance of the UpdateSchedule class.</returns>
        public static UpdateScheduleForDataAccessSource CreateUpdateScheduleForDailyUpdates(int updateHour)
        {
            // This keeps non-negative hours in 0..23. A negative hour stays negative, and the
            // DateTime constructor then throws.
            updateHour %= 24;
            // The date only carries the hour. Daily normalization reads firstUpdate.Hour and
            // ignores the date.
            return new UpdateScheduleForDataAccessSource(new DateTime(2007, 4, 11, updateHour, 0, 0), new TimeSpan(1, 0, 0, 0));
        }

        /// <summary>
        /// Creates an instance of the UpdateScheduleForDataAccessSource class given a day of the week and the hour of the day.
        /// </summary>
        /// <param name="updateDay">The day of the week which the first weekly update take place.</param>
        /// <param name="updateHour">The hour of the day when the first weekly update take place.</param>
        /// <returns>An instance of the UpdateSchedule class.</returns>
        public static UpdateScheduleForDataAccessSource CreateUpdateScheduleForWeeklyUpdates(DayOfWeek updateDay, int updateHour)
        {
            // Casting an out-of-range value to DayOfWeek is allowed, so the modulo maps
            // non-negative values back into Sunday..Saturday before they are used as a day offset.
            updateDay = (DayOfWeek)((int)updateDay % 7);
            updateHour %= 24;
            // The base date is a Sunday. Adding the 0..6 weekday value lands on the requested day,
            // and DayOfWeek reads it back from firstUpdate.
            var updateTime = new DateTime(2007, 4, 15, updateHour, 0, 0);
            // 15th April 2007 is a Sunday
            updateTime = updateTime.AddDays((int)updateDay);

            return new UpdateScheduleForDataAccessSource(updateTime, new TimeSpan(7, 0, 0, 0));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The XML is produced by WriteToXmlCore, so it has an UpdateSchedule root that the
            // deserializing constructor selects.
            info.AddValue("XML", WriteToXmlString());
        }

        /// <summary>
        /// Gets the latest version available given this update schedule.
        /// </summary>
        /// <returns>An instance of DateTime that represent the time and date of latest update</returns>
        public DateTime GetLatestVersion()
        {
            // DateTime.Now is local time, so the daily and weekly hours are interpreted as local
            // hours.
            return GetNormalizedVersion(DateTime.Now);
        }

        /// <summary>
        /// Calculates the normalized version of a timestamp given this update schedule.
        /// </summary>
        /// <param name="timestamp">A timestamp of type <see cref="System.DateTime"/> to normalize.</param>
        /// <returns>An instance of DateTime that represent the normalized timestamp.</returns>
        public DateTime GetNormalizedVersion(DateTime timestamp)
        {
            DateTime latestNormalizedTimestamp;
            var updateHour = 0;

            if (HasDailyUpdates)
            {
                updateHour = firstUpdate.Hour;
                // Before the update hour, the latest daily update was yesterday. For example, with
                // an hour of 6, 05:30 on the 12th gives 06:00 on the 11th.
                if (timestamp.Hour >= updateHour)
                {
                    latestNormalizedTimestamp = new DateTime(timestamp.Year, timestamp.Month, timestamp.Day, updateHour, 0, 0);
                }
                else
                {
                    var yesterday = timestamp.AddDays(-1);
                    latestNormalizedTimestamp = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, updateHour, 0, 0);
                }
            }
            else if (HasWeeklyUpdates)
            {
                var updateDay = (int)firstUpdate.DayOfWeek;
                updateHour = firstUpdate.Hour;
                // DayOfWeek runs from Sunday = 0 to Saturday = 6, so the week is counted from
                // Sunday. For example, with an update on Wednesday (3) at 06:00, a Friday (5)
                // 10:00 timestamp goes back 2 days to Wednesday 06:00. A Monday (1) timestamp
                // falls in the else branch and goes back 1 - 3 - 7 = -9 days, to the previous
                // Wednesday.
                if (((int)timestamp.DayOfWeek == updateDay && timestamp.Hour >= updateHour) || ((int)timestamp.DayOfWeek > updateDay))
                {
                    var today = new DateTime(timestamp.Year, timestamp.Month, timestamp.Day, updateHour, 0, 0);
                    latestNormalizedTimestamp = today.AddDays(updateDay - (int)timestamp.DayOfWeek);
                }
                else
                {
                    var today = new DateTime(timestamp.Year, timestamp.Month, timestamp.Day, updateHour, 0, 0);
                    // The extra -7 days handles the case where this week's update day has not been
                    // reached yet, or is today but before the update hour.
                    latestNormalizedTimestamp = today.AddDays(updateDay - (int)timestamp.DayOfWeek - 7);
                }
            }
            else
            {
                // Interval schedules count whole intervals from firstUpdate in seconds. Math.Floor
                // rounds down, so a timestamp before firstUpdate still maps to an earlier grid
                // point. For example, with the default firstUpdate and a 60-second interval,
                // 10:00:30 normalizes to 10:00:00.
                var checkTime = (timestamp - firstUpdate).TotalSeconds / updateInterval.TotalSeconds;
                latestNormalizedTimestamp = firstUpdate.AddSeconds(Math.Floor(checkTime) * updateInterval.TotalSeconds);
            }

            return latestNormalizedTimestamp;
        }

        /// <summary>
        /// Gets the version before a certain timestamp given this update schedule.
        /// </summary>
        /// <param name="timestamp">A timestamp of type <see cref="System.DateTime"/> to normalize.</param>
        /// <returns>An instance of DateTime that represent the last version.</returns>
        public DateTime GetPreviousVersion(DateTime timestamp)
        {
            return GetNormalizedVersion(timestamp) - updateInterval;
        }

        /// <summary>
        /// Gets the version after a certain timestamp given this update schedule.
        /// </summary>
        /// <param name="timestamp">A timestamp of type <see cref="System.DateTime"/> to normalize.</param>
        /// <returns>An instance of DateTime that represent the next scheduled update.</returns>
        public DateTime GetNextVersion(DateTime timestamp)
        {
            return GetNormalizedVersion(timestamp) + updateInterval;
        }

        /// <summary>
        /// Determines if the cached version is still up to date.
        /// </summary>
        /// <param name="cachedVersion">The cached version.</param>
        /// <returns>True if the cached version is up to date.</returns>
        public bool IsVersionFresh(DateTime cachedVersion)
        {
            // Cached data is fresh when it is stamped at or after the most recent scheduled
            // update, in local time.
            return DateTime.Compare(GetLatestVersion(), cachedVersion) <= 0;
        }

        /// <summary>
        /// Method that serializes the contents of this object to XML.
        /// </summary>
        /// <param name="writer">XmlWriter to write the object to.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            // Default values are written as no attribute at all. PopulateFromXml maps a missing
            // attribute back to the default, so the value round-trips.
            var updateTimeValue = this.firstUpdate == default(DateTime) ? null : this.firstUpdate.ToString(CultureInfo.InvariantCulture);
            writer.WriteAttributeIfNotDefault("FirstUpdate", updateTimeValue, null);
            // The "c" constant format is culture-independent and is read back by TimeSpan.Parse
            // with the invariant culture.
            var updateIntervalValue = this.updateInterval == default(TimeSpan) ? null : this.updateInterval.ToString("c", CultureInfo.InvariantCulture);
            writer.WriteAttributeIfNotDefault("UpdateInterval", updateIntervalValue, null);
            writer.WriteEndElement();
        }

        private static void PopulateFromXml(XmlElement element, out DateTime firstUpdate, out TimeSpan updateInterval)
        {
            var firstUpdateString = element.ReadAttribute("FirstUpdate");
            firstUpdate = !string.IsNullOrEmpty(firstUpdateString)
                              ? DateTime.Parse(firstUpdateString, CultureInfo.InvariantCulture)
                              : default(DateTime);
            var updateIntervalString = element.ReadAttribute("UpdateInterval");
            // A missing UpdateInterval becomes a zero TimeSpan, not the 60-second default used by
            // the parameterless constructor.
            updateInterval = !string.IsNullOrEmpty(updateIntervalString)
                                 ? TimeSpan.Parse(updateIntervalString, CultureInfo.InvariantCulture)
                                 : default(TimeSpan);
        }
    }
}
