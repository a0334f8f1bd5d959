/*
 * Parses item text into nullable values, treating the exact string "NA" as a missing value. In the
 * boolean and numeric parsers, text that fails with FormatException is logged and also returns
 * null, so callers cannot tell a missing value from a malformed one.
 */
using System;
using System.Globalization;
using Common.Logging;

namespace Tibco.SplusServer.Api.Domain.Converter
{
    class DataParser
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataParser));

        public static bool? ParseNullableBoolean(String stringValue)
        {
            try
            {
                if ("NA".Equals(stringValue))
                {
                    return null;
                }
                // bool.Parse accepts "True" or "false" in any case; other text raises
                // FormatException and becomes null.
                return bool.Parse(stringValue);
            }
            catch (FormatException e)
            {
                Log.Error("Failed to parse boolean value from string " + stringValue, e);
                return null;
            }
        }

        public static int? ParseNullableInteger(String stringValue)
        {
            try
            {
                if ("NA".Equals(stringValue))
                {
                    return null;
                }
                // Uses the current culture, unlike ParseNullableDouble; only FormatException is
                // caught, so overflowing or null text throws.
                return Int32.Parse(stringValue);
            }
            catch (FormatException e)
            {
                Log.Error("Failed to parse int value from string " + stringValue, e);
                return null;
            }
        }
   
        public static double? ParseNullableDouble(String stringValue)
        {
            try
            {
                if ("NA".Equals(stringValue))
                {
                    return null;
                }
                // Invariant culture applies, so "1.5" parses the same under every client culture.
                return double.Parse(stringValue, CultureInfo.InvariantCulture);
            }
            catch (FormatException e)
            {
                Log.Error("Failed to parse int value from string " + stringValue, e);
                return null;
            }
        }

        /// <summary>
        /// Only the exact marker is replaced; any other string, null included, is returned
        /// unchanged.
        /// </summary>
        public static String ParseNullableString(String stringValue)
        {
            if ("NA".Equals(stringValue))
            {
                return null;
            }
            return stringValue;
        }
    }
}
