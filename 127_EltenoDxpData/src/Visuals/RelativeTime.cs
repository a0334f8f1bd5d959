/*
 * Holds a relative timestamp as expression text, type and optional amount before now, together
 * with logic to suggest one from an absolute DateTime and to order two of them.
 * TryRecommendRelativeTime converts the elapsed time step by step through seconds, minutes, hours
 * and days, and snaps to Today or ThisMonth when the span lands near the start of the day or
 * month. CompareTo uses the type comparison first and falls back to comparing durations in
 * milliseconds. RelativeTimeCapabilities leaves Parse and Create to subclasses and builds the
 * default start and end on top of them.
 */
using System;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data.Visuals
{
    /// <summary>
    /// Immutable representation of a relative timestamp such as "5 minutes ago" or "now".
    /// </summary>
    [Immutable]
    internal sealed class RelativeTime
    {
        /// <summary>
        /// The amount is kept only when the type requires one, and then it must be non-null or
        /// validation fails. For other types a given amount is dropped, so HasAmountBeforeNow stays
        /// false.
        /// </summary>
        public RelativeTime(string expression, RelativeTimeType type, int? amountBeforeNow)
        {
            this.Expression = expression;
            this.Type = type;

            if (type.RequiresAmountBeforeNow)
            {
                Robustness.Validate(amountBeforeNow != null, StringExtensionMethods.Printf("An amount is required for {0}.", type));
                this.AmountBeforeNow = amountBeforeNow;
            }
        }

        public string Expression { get; private set; }
        public RelativeTimeType Type { get; private set; }
        public int? AmountBeforeNow { get; private set; }

        /// <summary>
        /// Gets <c>true</c> if this expression needs an amount, i.e. represents time in the past.
        /// </summary>
        public bool HasAmountBeforeNow
        {
            get { return this.AmountBeforeNow != null; }
        }

        /// <summary>
        /// If DateTime is really close to the start of today or of this month, that relative time is returned,
        /// otherwise an amount of seconds, minutes, hours or days before now is returned, where seconds and
        /// minutes above five are rounded up to a multiple of five.
        /// Returns false if DateTime is in the future or more than 999 days ago.
        /// </summary>
        public static bool TryRecommendRelativeTime(DateTime pickedDateTime, out RelativeTimeType unit, out int amountBeforeNow)
        {
            // The elapsed span is measured against local time.
            DateTime now = DateTime.Now;
            TimeSpan timeSpan = now - pickedDateTime;
            // The out parameter starts at 5 so that it is set on every return path; the Today,
            // ThisMonth and false returns leave it at 5.
            amountBeforeNow = 5;

            // The span is rounded to whole seconds. A negative value means the picked time is in
            // the future, so the method returns false with unit set to null.
            var seconds = (long)Math.Round(timeSpan.TotalSeconds);
            unit = RelativeTimeType.SecondsBeforeNow;

            if (seconds < 0)
            {
                unit = null;
                return false;
            }

            // Each step uses integer division, which drops the remainder: 150 seconds becomes 2
            // minutes, and 7,500 seconds becomes 125 minutes and then 2 hours.
            if (seconds >= 60)
            {
                seconds /= 60;
                unit = RelativeTimeType.MinutesBeforeNow;

                if (seconds >= 60)
                {
                    seconds /= 60;
                    unit = RelativeTimeType.HoursBeforeNow;

                    // This check is reached only for at least one hour and comes before days are
                    // computed. At 09:30, a span of 9 hours gives a start hour of 0, so Today is
                    // returned.
                    if (CloseToStartOfToday(now, seconds))
                    {
                        unit = RelativeTimeType.Today;
                        return true;
                    }

                    if (seconds >= 24)
                    {
                        seconds /= 24;
                        unit = RelativeTimeType.DaysBeforeNow;

                        // On the 12th, a span of 11 days gives a start day of 1, so ThisMonth is
                        // returned.
                        if (CloseToStartOfThisMonth(now, seconds))
                        {
                            unit = RelativeTimeType.ThisMonth;
                            return true;
                        }

                        // A span of more than 999 days returns false, leaving unit as
                        // DaysBeforeNow and the amount at 5.
                        if (seconds > 999)
                        {
                            return false;
                        }
                    }
                }
            }

            // Only seconds and minutes above 5 are rounded up to a multiple of five: 7 becomes 10
            // and 12 becomes 15. Values up to 5, and all hours and days, are kept as they are.
            if (seconds > 5 && (unit == RelativeTimeType.SecondsBeforeNow || unit == RelativeTimeType.MinutesBeforeNow))
            {
                seconds += 5 - (seconds % 5);
            }

            amountBeforeNow = (int)seconds;
            return true;
        }
        
        /// <summary>
        /// Compares the two values.
        /// </summary>
        /// <param name="other">The value to compare this one against</param>
        /// <returns>null iff expressions differ only (not semantically)</returns>
        public int? CompareTo(RelativeTime other)
        {
            // When the type comparison gives a non-null result, that result decides the order.
            int? comparisonOfType = this.Type.CompareTo(other.Type);

            if (comparisonOfType != null)
            {
                return comparisonOfType;
            }

            // For equal types, Custom values are equal only when their expressions match
            // ordinally, and are otherwise not comparable (null). Types that have no amount are
            // equal.
            if (this.Type == other.Type)
            {
                if (this.Type == RelativeTimeType.Custom)
                {
                    return this.Expression.EqualsOrdinal(other.Expression) ? 0 : (int?)null;
                }

                if (this.HasAmountBeforeNow == false)
                {
                    return 0;
                }
            }

            // Otherwise the durations are compared, with the operands reversed so that a longer
            // span before now orders lower. Comparing 5 minutes (300,000 ms) to 1 hour (3,600,000
            // ms) gives a positive result. If either duration is null, the result is null.
            var m = this.GetMillisecondsBeforeNow();
            var otherm = other.GetMillisecondsBeforeNow();

            if ((m == null) || (otherm == null))
            {
                return null;
            }

            return otherm.Value.CompareTo(m);
        }

        /// <summary>
        /// Now gives 0 and a missing amount gives null. The goto cases multiply down to
        /// milliseconds, so 2 days becomes 2×24×60×60×1000 = 172,800,000.
        /// </summary>
        private long? GetMillisecondsBeforeNow()
        {
            if (this.Type == RelativeTimeType.Now)
            {
                return 0;
            }

            if (this.AmountBeforeNow == null)
            {
                return null;
            }

            long count = (long)this.AmountBeforeNow;

            switch (this.Type.RelativeTimeTypeId)
            {
                case RelativeTimeType.TypeId.DaysBeforeNow:
                    count *= 24;
                    goto case RelativeTimeType.TypeId.HoursBeforeNow;
                case RelativeTimeType.TypeId.HoursBeforeNow:
                    count *= 60;
                    goto case RelativeTimeType.TypeId.MinutesBeforeNow;
                case RelativeTimeType.TypeId.MinutesBeforeNow:
                    count *= 60;
                    goto case RelativeTimeType.TypeId.SecondsBeforeNow;
                case RelativeTimeType.TypeId.SecondsBeforeNow:
                    count *= 1000;
                    break;
            }

            return count;
        }

        /// <summary>
        /// Allows one hour either side of midnight: at 09:xx, spans of 8, 9 or 10 hours count as
        /// close.
        /// </summary>
        private static bool CloseToStartOfToday(DateTime now, long hoursAgo)
        {
            var hour = now.Hour;

            var hourOfBeginningOfDay = hour - hoursAgo;

            return hourOfBeginningOfDay >= -1 && hourOfBeginningOfDay <= 1;
        }

        /// <summary>
        /// Allows one day either side of the first: on the 5th, spans of 4, 5 or 6 days count as
        /// close.
        /// </summary>
        private static bool CloseToStartOfThisMonth(DateTime now, long daysAgo)
        {
            var day = now.Day;

            var dayOfBeginningOfMonth = day - daysAgo;

            return dayOfBeginningOfMonth >= -1 && dayOfBeginningOfMonth <= 1;
        }
    }

    /// <summary>
    /// Services based on locale-specific settings for relative timestamps.
    /// </summary>
    internal abstract class RelativeTimeCapabilities
    {
        /// <summary>
        /// DefaultStart uses this value, and it matches the 5 that TryRecommendRelativeTime starts
        /// its amount at.
        /// </summary>
        public const int DefaultAmountBeforeNow = 5;
        /// <summary>
        /// The same bound of 999 is hard-coded in TryRecommendRelativeTime.
        /// </summary>
        public const int MaxAmountBeforeNow = 999;

        public abstract RelativeTime Parse(string expression);

        public abstract RelativeTime Create(RelativeTimeType type, int? amountBeforeNow);

        public RelativeTime DefaultStart
        {
            // The default start is 5 minutes before now, built through the subclass's Create.
            get { return this.Create(RelativeTimeType.MinutesBeforeNow, DefaultAmountBeforeNow); }
        }

        public RelativeTime GetDefaultEnd(RelativeTime start)
        {
            // GetDefaultEndType returns null for Now and Custom, so validation fails for those
            // start types. Otherwise the end is created with no amount.
            var endType = RelativeTimeRange.GetDefaultEndType(start.Type);
            Robustness.Validate(endType != null, StringExtensionMethods.Printf("There is no default for '{0}'.", start.Type));
            return this.Create(endType, null);
        }
    }
}
