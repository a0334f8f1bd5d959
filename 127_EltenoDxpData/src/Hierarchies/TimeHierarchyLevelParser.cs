/*
 * Parses time level names typed by users into TimeHierarchyLevel values, ignoring case and
 * surrounding spaces. The static constructor builds an immutable table of aliases for each level,
 * then inverts it into a name lookup. TryParse consults that lookup after trimming its input.
 */
using System;
using System.Collections.Generic;
using CT = Elteno.Dxp.Data.TimeHierarchyLevel;

using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Hierarchies
{
    static class TimeHierarchyLevelParser
    {
        /// <summary>
        /// Maps each level to all of its accepted aliases; the reverse lookup is built from this
        /// same table.
        /// </summary>
        internal static readonly ImmutableDictionary<TimeHierarchyLevel, ImmutableList<string>> LevelToNames;

        private static readonly Dictionary<string, TimeHierarchyLevel> nameToLevel;

        static TimeHierarchyLevelParser()
        {
           var mutableLevelToNames = new Dictionary<CT, ImmutableList<string>>
            {
                { CT.DayOfMonth, new ImmutableList<string>(new[] { "day", "day of month", "dayofmonth", "dd" }) },
                { CT.DayOfWeek, new ImmutableList<string>(new[] { "weekday", "day of week", "dayofweek", "dw" }) },
                { CT.DayOfYear, new ImmutableList<string>(new[] { "day of year", "dayofyear", "dy" }) },
                { CT.Hour, new ImmutableList<string>(new[] { "hour", "hh" }) },
                { CT.IsoWeek, new ImmutableList<string>(new[] { "isoweek" }) },
                { CT.IsoYear, new ImmutableList<string>(new[] { "isoyear" }) },
                { CT.Millisecond, new ImmutableList<string>(new[] { "millisecond", "ms" }) },
                { CT.Minute, new ImmutableList<string>(new[] { "minute", "mi" }) },
                { CT.Month, new ImmutableList<string>(new[] { "month", "mm" }) },
                { CT.Quarter, new ImmutableList<string>(new[] { "quarter", "qq" }) },
                { CT.Second, new ImmutableList<string>(new[] { "second", "ss" }) },
                { CT.Week, new ImmutableList<string>(new[] { "week", "wk" }) },
                { CT.Year, new ImmutableList<string>(new[] { "year", "yy" }) },
                { CT.YearAndWeek, new ImmutableList<string>(new[] { "year and week", "yearandweek", "yywk" }) },
            };

            LevelToNames = new ImmutableDictionary<CT, ImmutableList<string>>(mutableLevelToNames);
            // This must run after LevelToNames is assigned, because CreateNameToLevel enumerates
            // it; in the other order it would enumerate a null field.
            nameToLevel = CreateNameToLevel();
        }

        private static Dictionary<string, TimeHierarchyLevel> CreateNameToLevel()
        {
            // Because the keys ignore case, "DD" and "dd" both map to DayOfMonth.
            var mutableNameToLevel = new Dictionary<string, TimeHierarchyLevel>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var pair in LevelToNames)
            {
                foreach (var name in pair.Value)
                {
                    // Add throws on a repeated alias, even one that differs only in case, so each
                    // alias may belong to only one level or type initialization fails.
                    mutableNameToLevel.Add(name, pair.Key);
                }
            }

            return mutableNameToLevel;
        }

        public static bool TryParse(string hierarchyLevelString, out TimeHierarchyLevel hierarchyLevel)
        {
            // A null string throws on Trim. For "  Day Of Month ", the trimmed text matches "day
            // of month" and yields DayOfMonth. Unknown names return false and leave hierarchyLevel
            // at its default.
            return nameToLevel.TryGetValue(hierarchyLevelString.Trim(), out hierarchyLevel);
        }

     }
}
