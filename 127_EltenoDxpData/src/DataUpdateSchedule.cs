/*
 * Describes when shared imported data counts as outdated. A schedule holds a sharing strategy, a
 * reference time of which only the hour and weekday are read, and an interval whose Hours or Days
 * component selects hourly, daily or weekly refresh. Instances come only from the static
 * factories, which validate or wrap their inputs. GetLatestVersion maps the current local time to
 * the start of the newest period, IsVersionFresh compares a cached timestamp against that moment,
 * and ToString renders the same fields as localized text.
 */
using System;
using Elteno.Dxp.Internal.Utilities;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data {
    [Serializable, PersistenceVersion(2, 0)]
    class DataUpdateSchedule {
        private readonly DataSharingStrategy strategy;
        /// <summary>
        /// Only the Hour and DayOfWeek of this value are ever read; it stays default for the
        /// volatile, permanent and hourly schedules.
        /// </summary>
        private readonly DateTime firstUpdate;
        /// <summary>
        /// The Hours and Days components are read separately rather than the total length, so 12
        /// hours gives Hours 12 and Days 0, while 7 days gives Hours 0 and Days 7.
        /// </summary>
        private readonly TimeSpan updateInterval;

        /// <summary>
        /// Initializes an instance of this class.
        /// </summary>
        private DataUpdateSchedule(DataSharingStrategy strategy, DateTime firstUpdate, TimeSpan updateInterval) {
            this.strategy = strategy;
            this.firstUpdate = firstUpdate;
            this.updateInterval = updateInterval;
        }

        internal DataSharingStrategy Strategy {
            get {
                return this.strategy;
            }
        }

        /// <summary>
        /// This is the Hours component, not the total length, so weekly and daily schedules report
        /// 0 here.
        /// </summary>
        internal int HoursBetweenUpdates {
            get {
                return this.updateInterval.Hours;
            }
        }

        internal int DaysBetweenUpdates {
            get {
                return this.updateInterval.Days;
            }
        }

        internal DayOfWeek DayOfWeek {
            get {
                return this.firstUpdate.DayOfWeek;
            }
        }

        internal int UpdateHour {
            get {
                return this.firstUpdate.Hour;
            }
        }

        /// <summary>
        /// Hours is 0 for the daily and weekly intervals, so only schedules from the hourly factory
        /// match this.
        /// </summary>
        internal bool HasHourlyUpdates {
            get {
                return (this.strategy == DataSharingStrategy.ShareFreshData) && (this.updateInterval.Hours > 0);
            }
        }

        internal bool HasDailyUpdates {
            get {
                return (this.strategy == DataSharingStrategy.ShareFreshData) && (this.updateInterval.Days == 1);
            }
        }

        internal bool HasWeeklyUpdates {
            get {
                return (this.strategy == DataSharingStrategy.ShareFreshData) && (this.updateInterval.Days == 7);
            }
        }

        public static DataUpdateSchedule CreateUpdateScheduleForVolatileData() {
            return new DataUpdateSchedule(DataSharingStrategy.NeverShareData, default (DateTime), default (TimeSpan));
        }

        public static DataUpdateSchedule CreateUpdateScheduleForPermanentData() {
            return new DataUpdateSchedule(DataSharingStrategy.AlwaysShareData, default (DateTime), default (TimeSpan));
        }

        public static DataUpdateSchedule CreateUpdateScheduleForHourlyUpdates(int hoursBetweenUpdates) {
            // Each allowed value divides 24, so the update slots computed in GetLatestVersion
            // start again at midnight every day.
            if (hoursBetweenUpdates != 1 && hoursBetweenUpdates != 2 && hoursBetweenUpdates != 3 && hoursBetweenUpdates != 4 && hoursBetweenUpdates != 6 && hoursBetweenUpdates != 12) {
                throw new ArgumentException("Unsupported hourly interval: " + hoursBetweenUpdates.ToString());
            }
            return new DataUpdateSchedule(DataSharingStrategy.ShareFreshData, default (DateTime), new TimeSpan(hoursBetweenUpdates, 0, 0));
        }

        public static DataUpdateSchedule CreateUpdateScheduleForDailyUpdates(int updateHour) {
            // Hours of 24 and above wrap, for example 25 becomes 1.
            updateHour = updateHour % 24;

            //Hard coded date as we only want the time-part. April 11, 2007 is just a Wednesday. 
            return new DataUpdateSchedule(DataSharingStrategy.ShareFreshData, new DateTime(2007, 4, 11, updateHour, 0, 0), new TimeSpan(1, 0, 0, 0, 0));
        }

        public static DataUpdateSchedule CreateUpdateScheduleForWeeklyUpdates(DayOfWeek updateDay, int updateHour) {
            // Values past Saturday wrap, for example 9 becomes Tuesday; adding that many days to
            // the Sunday base below lands on the requested weekday.
            updateDay = (DayOfWeek)((int)updateDay % 7);

            updateHour = updateHour % 24;

            //Hard coded date as we only want the time-part. April 15, 2007 is Sunday. 
            DateTime update = new DateTime(2007, 4, 15, updateHour, 0, 0);
            update = update.AddDays((int)updateDay);

            return new DataUpdateSchedule(DataSharingStrategy.ShareFreshData, update, new TimeSpan(7, 0, 0, 0, 0));
        }

        public DateTime GetLatestVersion() {
            DateTime realNow = DateTime.Now;

            int hoursToSubtractFromNow;

            switch (strategy) {
                case DataSharingStrategy.AlwaysShareData:
                    //The earliest possible date makes every cached version fresh. See IsVersionFresh().
                    return new DateTime();

                case DataSharingStrategy.NeverShareData:
                    //Any cached version is older than now, which forces an update.
                    return DateTime.Now;

                case DataSharingStrategy.ShareFreshData:

                    if (this.HasHourlyUpdates) {
                        int hoursBetweenUpdates = this.updateInterval.Hours;

                        // Rounds down to the most recent slot boundary: with a 6-hour interval at
                        // 14:37, 14 % 6 is 2, giving 12:00 today.
                        hoursToSubtractFromNow = realNow.Hour % hoursBetweenUpdates;

                        return new DateTime(realNow.Year, realNow.Month, realNow.Day, realNow.Hour - hoursToSubtractFromNow, 0, 0);

                    } else if (this.HasDailyUpdates) {
                        int desiredHour = firstUpdate.Hour;

                        // Once today's update hour has been reached the latest version is today at
                        // that hour; for an update hour of 8, 09:00 gives 08:00 today, while 07:15
                        // falls through to 08:00 yesterday.
                        if (!(realNow.Hour < desiredHour)) {
                            return new DateTime(realNow.Year, realNow.Month, realNow.Day, desiredHour, 0, 0);
                        }

                        // Subtracting a day from the full timestamp lets the month and year roll
                        // back correctly, for example on the first of a month.
                        DateTime yesterday = realNow.AddDays(-1);
                        return new DateTime(yesterday.Year, yesterday.Month, yesterday.Day, desiredHour, 0, 0);

                    } else {
                        //this.HasWeeklyUpdates
                        int desiredDayOfWeek = (int)firstUpdate.DayOfWeek;

                        int desiredHour = firstUpdate.Hour;

                        // DayOfWeek runs from Sunday as 0 to Saturday as 6, so this tests whether
                        // this week's update moment, counting from Sunday, has already passed.
                        if (((int)realNow.DayOfWeek == desiredDayOfWeek && realNow.Hour >= desiredHour) || ((int)realNow.DayOfWeek > desiredDayOfWeek)) {
                            DateTime updateOnThisWeek = new DateTime(realNow.Year, realNow.Month, realNow.Day, desiredHour, 0, 0);


                            // Moves back to the desired weekday within the current week: on a
                            // Friday with Wednesday desired, 3 - 5 moves back 2 days.
                            return updateOnThisWeek.AddDays(desiredDayOfWeek - (int)realNow.DayOfWeek);
                        }
                        DateTime updateOnLastWeek = new DateTime(realNow.Year, realNow.Month, realNow.Day, desiredHour, 0, 0);

                        // Otherwise the update falls in the previous week: on a Monday with
                        // Wednesday desired, 3 - 1 - 7 moves back 5 days.
                        return updateOnLastWeek.AddDays(desiredDayOfWeek - (int)realNow.DayOfWeek - 7);
                    }
                default:
                    // An unrecognized strategy is handled like NeverShareData, so cached data is
                    // never considered fresh.
                    return DateTime.Now;
            }
        }

        public bool IsVersionFresh(DateTime cachedVersion) {
            // A cached version is fresh when it is at or after the latest scheduled update moment;
            // an equal timestamp also counts as fresh.
            return (DateTime.Compare(this.GetLatestVersion(), cachedVersion) <= 0);
        }

        public override string ToString() {
            switch (this.strategy) {
                case DataSharingStrategy.AlwaysShareData:
                    return Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_AlwaysShare;

                case DataSharingStrategy.NeverShareData:
                    return Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_NeverShare;

                default:
                    // Weekly and daily schedules both reach the else branch, since only hourly
                    // intervals have a nonzero Hours component.
                    if (this.HasHourlyUpdates) {
                        if (this.HoursBetweenUpdates == 1) {
                            return Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_EveryHour;
                        }

                        return Localization.Format(Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_EveryKHours, this.HoursBetweenUpdates);
                    } else {
                        // Only the hour is used here, because ToShortTimeString formats just the
                        // time of day.
                        DateTime time = new DateTime(2007, 4, 12, this.UpdateHour, 0, 0);
                        // Daily schedules keep this generic day text; the switch below replaces it
                        // only for weekly schedules.
                        string localizedDay = Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Day;

                        if (this.DaysBetweenUpdates == 7) {
                            switch (this.DayOfWeek) {
                                case DayOfWeek.Sunday:
                                    localizedDay = Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Sunday;
                                    break;

                                case DayOfWeek.Monday:
                                    localizedDay = Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Monday;
                                    break;

                                case DayOfWeek.Tuesday:
                                    localizedDay = Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Tuesday;
                                    break;

                                case DayOfWeek.Wednesday:
                                    localizedDay = Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Wednesday;
                                    break;

                                case DayOfWeek.Thursday:
                                    localizedDay = Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Thursday;
                                    break;

                                case DayOfWeek.Friday:
                                    localizedDay = Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Friday;
                                    break;

                                case DayOfWeek.Saturday:
                                    localizedDay = Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Saturday;
                                    break;

                                default:
                                    // Unreachable for the seven defined DayOfWeek values, which
                                    // the weekly factory's wrapping always produces.
                                    throw new InvalidOperationException();
                            }
                        }
                        return Localization.Format(Elteno.Dxp.Data.Properties.Resources.UpdateSchedule_Daily, time.ToShortTimeString(), localizedDay);
                    }
            }
        }
    }
}
