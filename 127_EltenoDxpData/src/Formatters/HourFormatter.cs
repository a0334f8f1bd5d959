/*
 * Formats and parses the hour part of a date as a whole number, following the culture's short time
 * pattern. When the culture has an AM designator and the pattern contains a lowercase h, hours are
 * written as 12-hour values with AM or PM; otherwise they are written as 0 to 24. Either way a
 * single-digit hour is zero-padded when the pattern contains HH or hh. Parse accepts the
 * designator before or after the number and converts it back to a 24-hour value.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
    /// <summary>
    /// Implementation of a <see cref="DataFormatterBase"/> for the hour part of a date.
    /// </summary>
    [Serializable]
    [PersistenceVersion(5, 0)]
    internal class HourFormatter : DatePartFormatter, ISerializable
    {
        /// <summary>
        /// Creates a new <see cref="HourFormatter"/> instance.
        /// </summary>
        public HourFormatter() : base(DatePartFormatCategory.Full)
        {
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        protected HourFormatter(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public override TimeHierarchyLevel TimeLevel
        {
            get
            {
                return TimeHierarchyLevel.Hour;
            }
        }

        public override string Format(object obj)
        {
            DateTimeFormatInfo @short = CultureInfo.DateTimeFormat;
            // True only when the culture has an AM designator and its short time pattern contains
            // a lowercase h; only then are AM and PM written.
            bool _24Hours = !string.IsNullOrEmpty(@short.AMDesignator) && @short.ShortTimePattern.ContainsOrdinal("h");
            // Either two-letter hour specifier pads single-digit hours with a leading zero.
            bool zeroStart = @short.ShortTimePattern.ContainsOrdinal("HH") || @short.ShortTimePattern.ContainsOrdinal("hh");

            // obj must be a boxed int or the cast throws; 0 and 24 are both accepted.
            var hour = (int)obj;
            if (hour < 0 || hour > 24)
            {
                return FormatInvalid(null);
            }

            if (_24Hours)
            {
                // 0 and 24 both become "12 AM", which Parse turns back into 0.
                if (hour == 0 || hour == 24)
                {
                    return "12 " + CultureInfo.DateTimeFormat.AMDesignator;
                }
                if (hour == 12)
                {
                    return "12 " + CultureInfo.DateTimeFormat.PMDesignator;
                }
                if (hour > 0 && hour < 12)
                {
                    return (zeroStart && hour < 10 ? "0" : string.Empty) + hour + " " + CultureInfo.DateTimeFormat.AMDesignator;
                }
                // Hours 13 to 23 reach this line and are reduced by 12; for example, 15 with zero
                // padding gives "03 PM".
                return (zeroStart && hour - 12 < 10 ? "0" : string.Empty) + (hour - 12) + " " + CultureInfo.DateTimeFormat.PMDesignator;
            }
            // Without designators the hour is written as it is: 7 becomes "07" under an HH
            // pattern, and 24 stays "24".
            return (zeroStart && hour < 10 ? "0" : string.Empty) + hour;
        }

        /// <summary>
        /// Designators are checked only when the culture has an AM designator, in this order: AM
        /// suffix, AM prefix, PM suffix, PM prefix. Text matching none of them goes to plain
        /// int.Parse, which throws on non-numeric text. Example: "3 PM" loses its suffix, "3 "
        /// parses to 3 and the result is 15; "12 AM" gives 0 and "12 PM" gives 12.
        /// </summary>
        public override object Parse(string str)
        {
            Robustness.ValidateArgumentNotNull("str", str);

            if (!string.IsNullOrEmpty(CultureInfo.DateTimeFormat.AMDesignator))
            {
                if (str.EndsWithOrdinal(CultureInfo.DateTimeFormat.AMDesignator))
                {
                    // For AM hours, 12 AM should be parsed as 0.
                    int designatorLength = CultureInfo.DateTimeFormat.AMDesignator.Length;
                    var hour = int.Parse(str.Substring(0, str.Length - designatorLength), CultureInfo);
                    return hour == 12 ? 0 : hour;
                }
                if (str.StartsWithOrdinal(CultureInfo.DateTimeFormat.AMDesignator))
                {
                    // For AM hours, 12 AM should be parsed as 0.
                    var hour = int.Parse(str.Substring(CultureInfo.DateTimeFormat.AMDesignator.Length), CultureInfo);
                    return hour == 12 ? 0 : hour;
                }
                if (str.EndsWithOrdinal(CultureInfo.DateTimeFormat.PMDesignator))
                {
                    // For PM hours, 12 PM should be parsed as 12.
                    int designatorLength = CultureInfo.DateTimeFormat.PMDesignator.Length;
                    var hour = int.Parse(str.Substring(0, str.Length - designatorLength), CultureInfo);
                    return hour == 12 ? 12 : (hour + 12);
                }
                if (str.StartsWithOrdinal(CultureInfo.DateTimeFormat.PMDesignator))
                {
                    // For PM hours, 12 PM should be parsed as 12.
                    var hour = int.Parse(str.Substring(CultureInfo.DateTimeFormat.PMDesignator.Length), CultureInfo);
                    return hour == 12 ? 12 : (hour + 12);
                }
            }
            return int.Parse(str, CultureInfo);
        }

        /// <summary>
        /// Equal only to another HourFormatter whose base formatter state is equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }
            if (!(obj is HourFormatter))
            {
                return false;
            }
            if (!base.Equals(obj))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Adds a constant to the base hash; equal formatters share base state, so they still
            // hash alike.
            return 773 + base.GetHashCode();
        }

        /// <summary>
        /// Writes only the base data, since this class adds no fields of its own.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
