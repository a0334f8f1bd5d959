/*
 * Bins TimeSpan values by hierarchy levels (days, hours, minutes, seconds, milliseconds), and
 * registers a min variant, a max variant and a public variant that computes the min.
 * CalculateColumn takes a TimeSpan column, a dot-separated level string such as "Days.Hours" and a
 * prune index. It keeps the levels up to that index and truncates each value to them. The max
 * variant also fills the finer, unused fields with their top values. GetFormatterOverride applies
 * the same level rules to build a matching TimeSpan format string. Any invalid argument gives a
 * column whose rows are all invalid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using ExpressionCursor = Elteno.Dxp.Data.Cursors.ExpressionCursor<System.TimeSpan>;
using BinByTimeSpanDescription = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.Methods.BinningMethods
{
    internal class BinByTimeSpanMethod : NcfeMethodBase
    {
        /// <summary>
        /// True gives the lower end of each bin, which is the truncated value. False gives the
        /// upper end, where fields finer than the finest used level are set to 23 hours, 59
        /// minutes, 59 seconds or 999 milliseconds as needed.
        /// </summary>
        private readonly bool calculateMin;

        public BinByTimeSpanMethod(string name, bool calculateMin)
            : base(name, DataType.TimeSpan, CalculationType.Columns(DataType.TimeSpan, DataType.String, DataType.Integer))
        {
            this.calculateMin = calculateMin;
        }

        /// <summary>
        /// Reported as not row based. CalculateColumn reads the level and prune columns as a whole
        /// and requires one distinct value in each.
        /// </summary>
        public override bool RowBased
        {
            get { return false; }
        }

        internal override string QueryOperatorName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Adds all three variants. The two internal names differ only in producing the bin minimum
        /// or maximum, and the public BinByTimeSpan produces the minimum.
        /// </summary>
        public static void AddMethods(List<DataMethod> methods)
        {
            methods.Add(new BinByTimeSpanMethod("_InternalBinByTimeSpanMin", true));
            methods.Add(new BinByTimeSpanMethod("_InternalBinByTimeSpanMax", false));
            methods.Add(new PublicBinByTimeSpanMethod());
        }

        /// <summary>
        /// Maps a level to its localized display name. None maps to an empty string, and a value
        /// outside the named cases throws.
        /// </summary>
        public static string GetDisplayName(TimeSpanHierarchyLevel level)
        {
            switch (level)
            {
                case TimeSpanHierarchyLevel.None:
                    return string.Empty;
                case TimeSpanHierarchyLevel.Days:
                    return BinByTimeSpanDescription.BinByTimeSpanDaysDisplayName;
                case TimeSpanHierarchyLevel.Hours:
                    return BinByTimeSpanDescription.BinByTimeSpanHoursDisplayName;
                case TimeSpanHierarchyLevel.Minutes:
                    return BinByTimeSpanDescription.BinByTimeSpanMinutesDisplayName;
                case TimeSpanHierarchyLevel.Seconds:
                    return BinByTimeSpanDescription.BinByTimeSpanSecondsDisplayName;
                case TimeSpanHierarchyLevel.Milliseconds:
                    return BinByTimeSpanDescription.BinByTimeSpanMillisecondsDisplayName;
                default:
                    throw new ArgumentOutOfRangeException("level");
            }
        }

        /// <summary>
        /// Culture-independent names. Five of them match the spellings TryParse accepts (it
        /// compares case-insensitively). "None" is rejected by TryParse.
        /// </summary>
        public static string GetInvariantName(TimeSpanHierarchyLevel level)
        {
            switch (level)
            {
                case TimeSpanHierarchyLevel.None:
                    return "None";
                case TimeSpanHierarchyLevel.Days:
                    return "Days";
                case TimeSpanHierarchyLevel.Hours:
                    return "Hours";
                case TimeSpanHierarchyLevel.Minutes:
                    return "Minutes";
                case TimeSpanHierarchyLevel.Seconds:
                    return "Seconds";
                case TimeSpanHierarchyLevel.Milliseconds:
                    return "Milliseconds";
                default:
                    throw new ArgumentOutOfRangeException("level");
            }
        }

        /// <summary>
        /// Parses a dot-separated list such as "Days.Minutes". Each part must name a level and be
        /// strictly greater than the previous part in enum order, so a repeat such as "Days.Days"
        /// fails. An empty string splits into one empty part, which TryParse rejects.
        /// </summary>
        public static bool TryParseLevels(string hierarchyLevelStrings, out List<TimeSpanHierarchyLevel> levels)
        {
            // Assigned first so the out value is never null, even on failure, when it may hold the
            // levels parsed before the bad part.
            levels = new List<TimeSpanHierarchyLevel>();

            char[] separator = new[] { '.' };
            var splitted = hierarchyLevelStrings.Split(separator);

            if (splitted.Length == 0)
            {
                return false;
            }

            var lastLevel = TimeSpanHierarchyLevel.None;
            foreach (var s in splitted)
            {
                TimeSpanHierarchyLevel level;
                if (!TryParse(s, out level) || level == TimeSpanHierarchyLevel.None || level <= lastLevel)
                {
                    return false;
                }

                lastLevel = level;
                levels.Add(level);
            }

            return true;
        }

        /// <summary>
        /// Accepts the five level names after trimming, ignoring case; for example " HOURS " gives
        /// Hours. Null, blank or any other text returns false with None.
        /// </summary>
        public static bool TryParse(string hierarchyLevelString, out TimeSpanHierarchyLevel hierarchyLevel)
        {
            if (string.IsNullOrWhiteSpace(hierarchyLevelString))
            {
                hierarchyLevel = TimeSpanHierarchyLevel.None;
                return false;
            }

            hierarchyLevelString = hierarchyLevelString.Trim();

            if (StringComparer.OrdinalIgnoreCase.Equals(hierarchyLevelString, "days"))
            {
                hierarchyLevel = TimeSpanHierarchyLevel.Days;
                return true;
            }

            if (StringComparer.OrdinalIgnoreCase.Equals(hierarchyLevelString, "hours"))
            {
                hierarchyLevel = TimeSpanHierarchyLevel.Hours;
                return true;
            }

            if (StringComparer.OrdinalIgnoreCase.Equals(hierarchyLevelString, "minutes"))
            {
                hierarchyLevel = TimeSpanHierarchyLevel.Minutes;
                return true;
            }

            if (StringComparer.OrdinalIgnoreCase.Equals(hierarchyLevelString, "seconds"))
            {
                hierarchyLevel = TimeSpanHierarchyLevel.Seconds;
                return true;
            }

            if (StringComparer.OrdinalIgnoreCase.Equals(hierarchyLevelString, "milliseconds"))
            {
                hierarchyLevel = TimeSpanHierarchyLevel.Milliseconds;
                return true;
            }

            hierarchyLevel = TimeSpanHierarchyLevel.None;
            return false;
        }

        /// <summary>
        /// Builds the binned column. The levels and prune columns must be valid in every row and
        /// hold one distinct value. The prune index picks the last level kept, so index 1 with
        /// "Days.Hours.Minutes" keeps Days and Hours. Each valid TimeSpan is then truncated to
        /// those levels.
        /// </summary>
        public override CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
        {
            // A wrong argument count or a context with no rows gives an all-invalid column, which
            // is empty when RowCount is zero.
            if (arguments.Length != 3 || context.RowCount <= 0)
            {
                return CreateInvalidColumn(context);
            }

            var timeSpanColumn = arguments[0];
            var levelsColumn = arguments[1];
            var pruneColumn = arguments[2];

            // An invalid level or prune value in any row invalidates the whole result, since these
            // arguments act as constants.
            if (!levelsColumn.InternalRowValues.HasNoInvalidRows || !pruneColumn.InternalRowValues.HasNoInvalidRows)
            {
                return CreateInvalidColumn(context);
            }

            if (!levelsColumn.DistinctValues.HasCountEqualTo(1) || !pruneColumn.DistinctValues.HasCountEqualTo(1))
            {
                return CreateInvalidColumn(context);
            }

            // Row 0 stands for every row, because the checks above leave one valid distinct value.
            var levelsString = (string)levelsColumn.InternalRowValues[0];
            var pruneLevel = (int)pruneColumn.InternalRowValues[0];
            // A negative prune index is rejected here, whereas GetFormatterOverride and
            // BinByTimeSpanParameters clamp it to zero.
            if (pruneLevel < 0)
            {
                return CreateInvalidColumn(context);
            }

            var separator = new[] { '.' };
            var splitted = levelsString.Split(separator);

            if (splitted.Length == 0)
            {
                return CreateInvalidColumn(context);
            }

            var levels = new List<TimeSpanHierarchyLevel>();
            // usedLevels lets the fill step below test membership without scanning the list.
            var usedLevels = new HashSet<TimeSpanHierarchyLevel>();
            var lastLevel = TimeSpanHierarchyLevel.None;
            // Only parts up to index pruneLevel are parsed, so a malformed part after that point
            // is never checked. A prune index past the end keeps all levels.
            for (var i = 0; i < splitted.Length && i <= pruneLevel; i++)
            {
                var s = splitted[i];
                TimeSpanHierarchyLevel level;
                if (!TryParse(s, out level) || level == TimeSpanHierarchyLevel.None || level <= lastLevel)
                {
                    return CreateInvalidColumn(context);
                }

                lastLevel = level;
                levels.Add(level);
                usedLevels.Add(level);
            }

            if (levels.Count == 0)
            {
                return CreateInvalidColumn(context);
            }

            // timeSpanCursor is read inside the loop over builder.Build(), which moves it to each
            // row in turn.
            var builder = new DataRowCursorBuilder(DataRowCursorBuilderContext.CreateWithInventedTableName(context.PropertyRegistry, context.MethodRegistry, new[] { timeSpanColumn }));
            var timeSpanCursor = (ExpressionCursor)builder.Create<TimeSpan>(timeSpanColumn);

            // The disposable collection is handed to the column builder and disposed when the
            // method returns, after Build has produced the column.
            using (var disposables = new DisposableCollection())
            {
                var propertyContainer = new WrappedPropertyContainer(context.PropertyRegistry != null ? context.PropertyRegistry.GetStandardProperties() : DataPropertyRegistry.GetDefaultColumnProperties());
                // A fresh GUID names the temporary result column.
                var columnBuilder = new ColumnBuilder<TimeSpan>(context.Session, context.MethodRegistry, propertyContainer, Guid.NewGuid().ToString(), DataType.TimeSpan, ColumnOrigin.Temporary, disposables);

                foreach (var row in builder.Build())
                {
                    if (timeSpanCursor.IsCurrentValueValid)
                    {
                        var timeSpanValue = timeSpanCursor.CurrentValue;

                        // Each level in the list takes the total at its unit and subtracts what
                        // coarser kept levels already hold; levels not kept stay 0. With Days and
                        // Minutes and 1 day 2 h 30 min 45 s: days = 1, hours stays 0, minutes =
                        // 1590 − 1440 = 150, and the result is 1.02:30:00. This works only because
                        // the levels are in strictly increasing order, so coarse fields are set
                        // before finer ones subtract them.
                        var days = 0L;
                        var hours = 0L;
                        var minutes = 0L;
                        var seconds = 0L;
                        var milliseconds = 0L;
                        foreach (var level in levels)
                        {
                            switch (level)
                            {
                                case TimeSpanHierarchyLevel.None:
                                    throw new InvalidOperationException("TimeSpanHierarchyLevel should not be none.");
                                case TimeSpanHierarchyLevel.Days:
                                    // The cast to long truncates toward zero, so negative spans
                                    // also move toward zero: −1.5 days gives −1.
                                    days = (long)timeSpanValue.TotalDays;
                                    break;
                                case TimeSpanHierarchyLevel.Hours:
                                    hours = (long)timeSpanValue.TotalHours;
                                    hours -= (days * 24);
                                    break;
                                case TimeSpanHierarchyLevel.Minutes:
                                    minutes = (long)timeSpanValue.TotalMinutes;
                                    minutes -= (days * 24 * 60);
                                    minutes -= (hours * 60);
                                    break;
                                case TimeSpanHierarchyLevel.Seconds:
                                    seconds = (long)timeSpanValue.TotalSeconds;
                                    seconds -= (days * 24 * 60 * 60);
                                    seconds -= (hours * 60 * 60);
                                    seconds -= (minutes * 60);
                                    break;
                                case TimeSpanHierarchyLevel.Milliseconds:
                                    milliseconds = (long)timeSpanValue.TotalMilliseconds;
                                    milliseconds -= (days * 24 * 60 * 60 * 1000);
                                    milliseconds -= (hours * 60 * 60 * 1000);
                                    milliseconds -= (minutes * 60 * 1000);
                                    milliseconds -= (seconds * 1000);
                                    break;
                                default:
                                    throw new InvalidOperationException("TimeSpanHierarchyLevel should not be none.");
                            }
                        }

                        try
                        {
                            // checked makes the long-to-int casts throw OverflowException instead
                            // of wrapping. The TimeSpan constructor throws
                            // ArgumentOutOfRangeException when the total is out of range. Both are
                            // caught below.
                            var timeSpan = checked(new TimeSpan((int)days, (int)hours, (int)minutes, (int)seconds, (int)milliseconds));

                            // When milliseconds are kept, the truncated value is both the minimum
                            // and the maximum of its bin. Otherwise the fields below the finest
                            // kept level are filled with their top values. For example, Days.Hours
                            // and 1.02:30:45 give a minimum of 1.02:00:00 and a maximum of
                            // 1.02:59:59.999.
                            if (!usedLevels.Contains(TimeSpanHierarchyLevel.Milliseconds))
                            {
                                // I need to adjust so we don't round up to the next level.
                                var fill = timeSpan < TimeSpan.Zero ? -1L : 1L;
                                // The chain tests the finest level first. fill gives the filled
                                // fields the span's sign, so −02:30 with Hours becomes
                                // −02:59:59.999, the end of the bin farthest from zero.
                                if (usedLevels.Contains(TimeSpanHierarchyLevel.Seconds))
                                {
                                    milliseconds = 999 * fill;
                                }
                                else if (usedLevels.Contains(TimeSpanHierarchyLevel.Minutes))
                                {
                                    milliseconds = 999 * fill;
                                    seconds = 59 * fill;
                                }
                                else if (usedLevels.Contains(TimeSpanHierarchyLevel.Hours))
                                {
                                    milliseconds = 999 * fill;
                                    seconds = 59 * fill;
                                    minutes = 59 * fill;
                                }
                                else if (usedLevels.Contains(TimeSpanHierarchyLevel.Days))
                                {
                                    milliseconds = 999 * fill;
                                    seconds = 59 * fill;
                                    minutes = 59 * fill;
                                    hours = 23 * fill;
                                }

                                var maxTimeSpan = checked(new TimeSpan((int)days, (int)hours, (int)minutes, (int)seconds, (int)milliseconds));
                                // Only this branch looks at calculateMin; with milliseconds kept,
                                // both variants add the same value.
                                columnBuilder.AddItem(calculateMin ? timeSpan : maxTimeSpan);
                            }
                            else
                            {
                                columnBuilder.AddItem(timeSpan);
                            }
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // An overflow or an out-of-range span marks just this row invalid
                            // rather than failing the column.
                            columnBuilder.AddInvalidItem();
                        }
                        catch (OverflowException)
                        {
                            columnBuilder.AddInvalidItem();
                        }
                    }
                    else
                    {
                        // A row with an invalid input TimeSpan becomes an invalid item, so the
                        // output has one item per input row.
                        columnBuilder.AddInvalidItem();
                    }
                }

                return columnBuilder.Build();
            }
        }

        /// <summary>
        /// Returns a format that matches the bin levels, but only when the input has no formatter
        /// or the default TimeSpan one, and both the level string and the prune index are typed
        /// constants. In every other case it returns null.
        /// </summary>
        internal override IDataFormatter GetFormatterOverride(IList<TypecheckedColumnExpression> arguments)
        {
            if (arguments.Count != 3)
            {
                return null;
            }

            var argumentFormatter = arguments[0].Properties.Formatter;

            if (argumentFormatter != null && !DataType.TimeSpan.EqualsDefaultFormatter(argumentFormatter))
            {
                return null;
            }

            var firstConstant = arguments[1] as TypecheckedConstant<string>;
            var secondConstant = arguments[2] as TypecheckedConstant<int>;

            if (firstConstant is null || secondConstant is null)
            {
                return null;
            }

            var levelsString = firstConstant.Parsed.Value;
            var pruneLevel = secondConstant.Parsed.Value;
            List<TimeSpanHierarchyLevel> levels;
            if (string.IsNullOrWhiteSpace(levelsString) || !TryParseLevels(levelsString, out levels))
            {
                return null;
            }

            if (levels == null || levels.Count < 1)
            {
                return null;
            }

            // Unlike CalculateColumn, the prune index is clamped into range here rather than
            // rejected.
            if (pruneLevel < 0)
            {
                pruneLevel = 0;
            }
            else if (pruneLevel >= levels.Count)
            {
                pruneLevel = levels.Count - 1;
            }

            // Every level from the first to the pruned last is shown, even ones skipped in the
            // level string: "Days.Minutes" with prune 1 gives "d.h:mm", since Hours lies between
            // them.
            var firstLevel = levels[0];
            var lastLevel = levels[pruneLevel];
            var formatString = new StringBuilder();
            if (TimeSpanHierarchyLevel.Days >= firstLevel && TimeSpanHierarchyLevel.Days <= lastLevel)
            {
                formatString.Append('d');
            }
            if (TimeSpanHierarchyLevel.Hours >= firstLevel && TimeSpanHierarchyLevel.Hours <= lastLevel)
            {
                if (formatString.Length > 0)
                {
                    formatString.Append('.');
                }

                formatString.Append('h');
            }
            if (TimeSpanHierarchyLevel.Minutes >= firstLevel && TimeSpanHierarchyLevel.Minutes <= lastLevel)
            {
                if (formatString.Length > 0)
                {
                    formatString.Append(':');
                }

                formatString.Append("mm");
            }
            if (TimeSpanHierarchyLevel.Seconds >= firstLevel && TimeSpanHierarchyLevel.Seconds <= lastLevel)
            {
                if (formatString.Length > 0)
                {
                    formatString.Append(':');
                }

                formatString.Append("ss");
            }
            if (TimeSpanHierarchyLevel.Milliseconds >= firstLevel && TimeSpanHierarchyLevel.Milliseconds <= lastLevel)
            {
                if (formatString.Length > 0)
                {
                    formatString.Append('.');
                }

                formatString.Append('f');
            }

            // The default TimeSpan formatter is made writable, given the built format string, and
            // returned read-only.
            var formatter = (TimeSpanFormatter)((DataFormatterBase)DataType.TimeSpan.Formatter).AsWriteable();
            formatter.FormatString = formatString.ToString();
            return formatter.AsReadOnly();
        }

        /// <summary>
        /// Builds RowCount invalid items with the InvalidColumn origin. It is used wherever an
        /// argument fails validation.
        /// </summary>
        private static CxxDataColumn CreateInvalidColumn(CalculationContext context)
        {
            using (var disposables = new DisposableCollection())
            {
                var propertyContainer = new WrappedPropertyContainer(context.PropertyRegistry != null ? context.PropertyRegistry.GetStandardProperties() : DataPropertyRegistry.GetDefaultColumnProperties());
                var columnBuilder = new ColumnBuilder<TimeSpan>(context.Session, context.MethodRegistry, propertyContainer, Guid.NewGuid().ToString(), DataType.TimeSpan, ColumnOrigin.InvalidColumn, disposables);
                for (var i = 0; i < context.RowCount; i++)
                {
                    columnBuilder.AddInvalidItem();
                }

                return columnBuilder.Build();
            }
        }
    }
}
