/*
 * Generates the full run of timestamps between the smallest and largest values of a date, time or
 * datetime column, so that gaps in a time hierarchy can be filled. CalculateColumn reads a
 * hierarchy string, a fiscal month offset and a show-unfiltered flag from the first row of the
 * first three argument columns, and finds the min and max of the fourth. It then takes either the
 * calendar path (GetTimestamps, which clamps the range through ClampMinAndMaxTimeInternal) or the
 * fiscal path (GetTimestampsFiscal). Both paths step with a delegate from CreateStepper, chosen by
 * the hierarchy's smallest level. GetBinBounds builds whole-year bounds only when the calendar
 * path widens to unfiltered values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Extensions;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Methods.InternalMethods {
	/// <summary>
	/// This class is used to fill gaps between the values of a date/time column, based on a time hierarchy.
	/// The method takes four arguments (the time hierarchy levels, the fiscal year month offset, whether to show unfiltered values and the date/time column)
	/// and returns a column with the generated timestamps.
	/// If the input column is empty, an empty column is returned.
	/// </summary>	
	[DoNotUseOutsideAssembly]
	internal class GapFillerTimestampsMethod : NcfeMethodBase {

		/// <summary>
		/// This method constructor is used for generate the method definition.
		/// </summary>
		/// <param name="resultType">Result output type DateTimeColumns</param>
		public GapFillerTimestampsMethod(DataType resultType)
			: base("_InternalGapFillerTimestamps", resultType, SpecifyArgumentTypes(resultType)) {

		}

		///<inheritdoc/>
		public override bool RowBased {
			// The output has one row per generated timestamp, so its length does not follow the
			// input row count.
			get { return false; }
		}

		///<inheritdoc/>
		internal override string QueryOperatorName {
			get { return this.Name; }
		}

		/// <summary>
		/// Calendar expected for the gap filler method.
		/// </summary>
		private static System.Globalization.Calendar Calendar {
			// A new Gregorian calendar is created on each access; it supplies the days-in-month
			// values used in GetBinBounds.
			get { return new System.Globalization.GregorianCalendar(); }
		}

		/// <summary>
		/// Adds the gap filler methods to the specified list.
		/// </summary>
		/// <param name="methods">The list to which the methods should be added.</param>
		public static void AddMethods(IList<DataMethod> methods) {
			// Each registration uses the same type for the fourth argument and for the result, so
			// there is one instance per temporal data type.
			methods.Add(new GapFillerTimestampsMethod(DataType.Time));
			methods.Add(new GapFillerTimestampsMethod(DataType.Date));
			methods.Add(new GapFillerTimestampsMethod(DataType.DateTime));
		}

		/// <summary>
		/// Clamps the min time to the start of the smallest level of the time hierarchy and,
		/// when the levels allow it, limits the max time to one cycle of the largest level.
		/// </summary>
		/// <param name="levels">The levels of the time hierarchy.</param>
		/// <param name="minAndMaxTime">The min and max time from the built column.</param>
		public static MinAndMax ClampMinAndMaxTimeInternal(IList<TimeHierarchyLevel> levels, MinAndMax minAndMaxTime) {
			var min = (DateTime)minAndMaxTime.Min;
			// Min is truncated to the start of the finest level's unit. For example, with Quarter
			// as the smallest level, 2021-08-17 becomes 2021-07-01 because ((8 + 2) / 3) * 3 - 2 =
			// 7.
			var smallestLevel = GetSmallestLevel(levels);
			switch (smallestLevel) {
				case TimeHierarchyLevel.Year:
					min = new DateTime(min.Year, 1, 1);
					break;
				case TimeHierarchyLevel.IsoYear:
					min = min.GetFirstDayOfIsoYear();
					break;
				case TimeHierarchyLevel.Quarter:
					min = new DateTime(min.Year, ((min.Month + 2) / 3) * 3 - 2, 1);
					break;
				case TimeHierarchyLevel.Month:
					min = new DateTime(min.Year, min.Month, 1);
					break;
				// Week-based and day-based levels all truncate to midnight of the same day; no
				// alignment to a week start happens here.
				case TimeHierarchyLevel.Week:
				case TimeHierarchyLevel.DayOfYear:
				case TimeHierarchyLevel.DayOfMonth:
				case TimeHierarchyLevel.DayOfWeek:
				case TimeHierarchyLevel.YearAndWeek:
				case TimeHierarchyLevel.IsoWeek:
					min = new DateTime(min.Year, min.Month, min.Day);
					break;
				case TimeHierarchyLevel.Hour:
					min = new DateTime(min.Year, min.Month, min.Day, min.Hour, 0, 0, 0);
					break;
				case TimeHierarchyLevel.Minute:
					min = new DateTime(min.Year, min.Month, min.Day, min.Hour, min.Minute, 0, 0);
					break;
				case TimeHierarchyLevel.Second:
					min = new DateTime(min.Year, min.Month, min.Day, min.Hour, min.Minute, min.Second, 0);
					break;
				case TimeHierarchyLevel.Millisecond:
					// Millisecond truncation drops only sub-millisecond ticks.
					min = new DateTime(min.Year, min.Month, min.Day, min.Hour, min.Minute, min.Second, min.Millisecond);
					break;
				default:
					// Levels with no case in this switch throw InvalidOperation.
					throw ExceptionHelper.InvalidOperation("Invalid time hierarchy level: {0}.", smallestLevel);
			}

			var max = (DateTime)minAndMaxTime.Max;
			var end = max;
			// The upper bound is cut to one cycle of the largest level only when no level is in
			// NonOptimizeableLevels; otherwise the column max is kept. Each cycle is measured from
			// the already truncated min. For example, with Month as the largest level, min
			// 2021-03-01 and max 2023-05-10 give max 2022-03-01.
			if (CanBeOptimized(levels)) {
				var largestLevel = GetLargestLevel(levels);
				switch (largestLevel) {
					// These levels leave end at the column max.
					case TimeHierarchyLevel.Year:
					case TimeHierarchyLevel.Week:
					case TimeHierarchyLevel.DayOfYear:
					case TimeHierarchyLevel.YearAndWeek:
					case TimeHierarchyLevel.IsoYear:
					case TimeHierarchyLevel.IsoWeek:
						break;
					case TimeHierarchyLevel.DayOfMonth:
						end = min.AddDays(31);
						break;
					case TimeHierarchyLevel.DayOfWeek:
						end = min.AddDays(7);
						break;
					case TimeHierarchyLevel.Quarter:
					case TimeHierarchyLevel.Month:
						end = min.AddYears(1);
						break;
					case TimeHierarchyLevel.Hour:
						end = min.AddDays(1);
						break;
					case TimeHierarchyLevel.Minute:
						end = min.AddHours(1);
						break;
					case TimeHierarchyLevel.Second:
						end = min.AddMinutes(1);
						break;
					case TimeHierarchyLevel.Millisecond:
						end = min.AddSeconds(1);
						break;
					default:
						throw ExceptionHelper.InvalidOperation("Invalid time hierarchy level: {0}.", largestLevel);
				}
			}
			// The computed end can only shorten the range; it never moves max beyond the column's
			// own maximum.
			if (end < max) {
				max = end;
			}
			return new MinAndMax(min, max);
		}

		/// <summary>
		/// Gets the smallest level from the supplied <see cref="TimeHierarchyLevel"/> instances.
		/// </summary>
		/// <param name="timeHierarchyLevels">The hierarchy levels to select from.</param>
		public static TimeHierarchyLevel GetSmallestLevel(IEnumerable<TimeHierarchyLevel> timeHierarchyLevels) {
			// A copy is sorted, so the caller's collection keeps its order. The comparer puts the
			// largest level first, so the last element is the finest. An empty input makes the
			// index -1, and the list indexer then throws ArgumentOutOfRangeException.
			var levels = new List<TimeHierarchyLevel>(timeHierarchyLevels);
			levels.Sort(TimeHierarchy.HierarchyLevelComparer);
			return levels[levels.Count - 1];
		}

		/// <summary>
		/// Gets the timestamps between the min and max values, stepping by the smallest level of the time hierarchy.
		/// </summary>
		/// <param name="levels">The levels with format to be used</param>
		/// <param name="showUnfiltered">Whether the range is widened to whole years.</param>
		/// <param name="range">The min and max values of the column.</param>
		public static IEnumerable<DateTime> GetTimestamps(IList<TimeHierarchyLevel> levels, bool showUnfiltered, MinAndMax range) {
			// An invalid range yields an empty sequence.
			if (!range.IsValid) {
				yield break;
			}

			// IsoWeek is tested before IsoYear, so a hierarchy holding both is enumerated as ISO
			// week bins. Mixing an ISO level with any non-ISO level yields nothing.
			if (levels.Contains(TimeHierarchyLevel.IsoWeek)) {
				if (!ContainsOnlyIsoLevels(levels)) {
					yield break;
				}
				// Only the first item of each bin tuple is produced, and these ISO paths skip both
				// clamping and the stepper.
				foreach (var t in BinByDateTimeHierarchyMethods.GetIsoWeekBins((DateTime)range.Min, (DateTime)range.Max)) {
					yield return t.Item1;
				}
				yield break;
			}
			if (levels.Contains(TimeHierarchyLevel.IsoYear)) {
				if (!ContainsOnlyIsoLevels(levels)) {
					yield break;
				}
				foreach (var t in BinByDateTimeHierarchyMethods.GetIsoYearBins((DateTime)range.Min, (DateTime)range.Max)) {
					yield return t.Item1;
				}
				yield break;
			}

			if (showUnfiltered) {
				// Only the calendar years of min and max are used; the months and days inside them
				// are replaced by bounds built from each level's first and last values.
				var unFilteredYearRange = GetBinBoundsForRange(levels, ((DateTime)range.Min).Year, ((DateTime)range.Max).Year);
				range = new MinAndMax(unFilteredYearRange.Low, unFilteredYearRange.High);
			}

			// The clamp runs after widening, so a widened range is still truncated to the smallest
			// level and, where allowed, capped to one cycle of the largest level.
			var minAndMax = ClampMinAndMaxTimeInternal(levels, range);
			Func<DateTime, DateTime> stepper = CreateStepper(GetSmallestLevel(levels));
			var max = (DateTime)minAndMax.Max;
			// The loop includes max itself. For Hour as the smallest level, with min 10:00 and max
			// 12:00, it yields 10:00, 11:00 and 12:00.
			for (var curr = (DateTime)minAndMax.Min; curr <= max; curr = stepper.Invoke(curr)) {
				yield return curr;
			}
		}

		/// <summary>
		/// Gets the timestamps between the min and max values for a fiscal year, stepping by the smallest level of the time hierarchy.
		/// </summary>
		/// <param name="levels">The levels with format to be used</param>
		/// <param name="showUnfiltered">Whether the range is widened to whole fiscal years.</param>
		/// <param name="range">The min and max values of the column.</param>
		/// <param name="monthsOffset">The month offset of the fiscal year.</param>
		public static IEnumerable<DateTime> GetTimestampsFiscal(IList<TimeHierarchyLevel> levels, bool showUnfiltered, MinAndMax range, int monthsOffset) {
			if (!range.IsValid) {
				yield break;
			}
			var begin = (DateTime)range.Min;
			var end = (DateTime)range.Max;
			// Maps the offset to the fiscal start month: offset 3 gives 16 and then 4, while
			// offset -3 gives 10. Only offsets from -12 to 11 keep the month within 1 to 12; any
			// other offset makes the DateTime constructors below throw.
			var fiscalYearStartsInMonth = 13 + monthsOffset;
			fiscalYearStartsInMonth = fiscalYearStartsInMonth > 12 ? fiscalYearStartsInMonth - 12 : fiscalYearStartsInMonth;
			if (showUnfiltered) {
				var largestLevel = GetLargestLevel(levels);
				// When unfiltered values are shown, only Year, Quarter and Month are accepted as
				// the largest level; any other level throws.
				switch (largestLevel) {
					case TimeHierarchyLevel.Year: {
							// Begin moves back to the fiscal start at or before it. With April
							// starts, 2021-02-10 becomes 2020-04-01, while 2021-05-10 becomes
							// 2021-04-01.
							var tmpBegin = new DateTime(begin.Year, fiscalYearStartsInMonth, 1);
							begin = tmpBegin <= begin ? tmpBegin : tmpBegin.AddYears(-1);
							// End moves to the last millisecond of its fiscal year, unless the
							// fiscal start in the same calendar year lies after it. With April
							// starts, 2021-06-01 becomes 2022-03-31 23:59:59.999, while 2021-02-01
							// becomes 2021-04-01.
							var tmpEnd = new DateTime(end.Year, fiscalYearStartsInMonth, 1);
							end = tmpEnd > end ? tmpEnd : tmpEnd.AddYears(1).AddMilliseconds(-1);
						}
						break;
					case TimeHierarchyLevel.Quarter:
					case TimeHierarchyLevel.Month: {
							// For Quarter and Month the window is exactly one fiscal year starting
							// in begin's calendar year, and the column's max plays no part.
							var tmpBegin = new DateTime(begin.Year, fiscalYearStartsInMonth, 1);
							begin = tmpBegin;
							end = tmpBegin.AddYears(1).AddMilliseconds(-1);
						}
						break;
					default:
						throw ExceptionHelper.InvalidOperation("Invalid time hierarchy level: {0}.", largestLevel);
				}
			}
			else {
				// Without widening, the range covers whole calendar months, from the first day of
				// min's month to the last millisecond of max's month.
				begin = new DateTime(begin.Year, begin.Month, 1);
				var tmpEnd = new DateTime(end.Year, end.Month, 1);
				tmpEnd = tmpEnd.AddMonths(1);
				end = tmpEnd.AddMilliseconds(-1);
			}

			Func<DateTime, DateTime> stepper = CreateStepper(GetSmallestLevel(levels));
			// Unlike GetTimestamps, this loop excludes end. Because end is the last millisecond of
			// a period, a step that lands on the next period's start is not yielded.
			while (begin < end) {
				yield return begin;
				begin = stepper.Invoke(begin);
			}
		}

		///<inheritdoc/>
		public override CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments) {
			// The disposables collection handed to the builder is disposed when the block exits,
			// after Build has produced the result.
			using (var disposables = new DisposableCollection()) {
				var cxxSession = context.Session;

				// Argument indices follow SpecifyArgumentTypes: hierarchy string, fiscal offset,
				// show-unfiltered flag, and then the date/time column.
				var dateTimeColumn = arguments[3];
				// The builder takes the name and data type of the input column, so the output
				// column has the same type as the fourth argument.
				var builder = new Columns.ColumnBuilder<DateTime>(cxxSession, context.MethodRegistry, new DataProperties.WrappedPropertyContainer(dateTimeColumn.Properties), dateTimeColumn.Properties.Name, dateTimeColumn.Properties.DataType, ColumnOrigin.Temporary, disposables);
				if (dateTimeColumn.RowValues.Count == 0) {
					//while args may not be zero, for no values, we just return empty.
					return builder.Build();
				}

				// Only the first row of each option argument is read, and each value must have
				// exactly the type it is cast to.
				var timeHierarchyFilter = (string)arguments[0].InternalRowValues[0];
				var showFiscalYear = (int)arguments[1].InternalRowValues[0];
				var showUnfiltered = (bool)arguments[2].InternalRowValues[0];

				var levels = Expressions.TimeHierarchyLevelsExpression.Create(timeHierarchyFilter).Levels;

				var minAndMax = dateTimeColumn.FindMaxAndMin();
				// Zero selects the calendar path; any other value is treated as a fiscal month
				// offset.
				if (showFiscalYear != 0) {
					builder.AddItems(GetTimestampsFiscal(levels, showUnfiltered, minAndMax, showFiscalYear), null);
				}
				else {
					builder.AddItems(GetTimestamps(levels, showUnfiltered, minAndMax), null);
				}
				return builder.Build();
			}
		}

		private static ImmutableList<CalculationType> SpecifyArgumentTypes(DataType resultType) {
			// The order here defines the argument indices that CalculateColumn reads.
			return CalculationType.Columns(DataType.String, DataType.Integer, DataType.Boolean, resultType);
		}

		/// <summary>
		/// An empty input throws from the list indexer, as it does in GetSmallestLevel.
		/// </summary>
		private static TimeHierarchyLevel GetLargestLevel(IEnumerable<TimeHierarchyLevel> timeHierarchyLevels) {
			// The levels are sorted by the hierarchy level comparer, so the first level is the largest time hierarchy level
			var levels = new List<TimeHierarchyLevel>(timeHierarchyLevels);
			levels.Sort(TimeHierarchy.HierarchyLevelComparer);
			return levels[0];
		}

		/// <summary>
		/// Returns false as soon as any level is in NonOptimizeableLevels; an empty input returns
		/// true.
		/// </summary>
		private static bool CanBeOptimized(IEnumerable<TimeHierarchyLevel> timeHierarchyLevels) {
			foreach (var level in timeHierarchyLevels) {
				if (NonOptimizeableLevels.Contains(level)) {
					return false;
				}
			}
			return true;
		}

		private static Set<TimeHierarchyLevel> CreateNonOptimizeableLevelsSet() {
			// Any of these levels disables the one-cycle cap in ClampMinAndMaxTimeInternal.
			return new Set<TimeHierarchyLevel> {
				TimeHierarchyLevel.Year,
				TimeHierarchyLevel.DayOfYear,
				TimeHierarchyLevel.Week,
				TimeHierarchyLevel.YearAndWeek,
				TimeHierarchyLevel.IsoYear,
				TimeHierarchyLevel.IsoWeek
			};
		}

		/// <summary>
		/// Built once when the type is initialized and shared by all calls.
		/// </summary>
		private static readonly Set<TimeHierarchyLevel> NonOptimizeableLevels = CreateNonOptimizeableLevelsSet();

		///<summary>
		/// Gets the stepper delegate for the supplied smallest level.
		///</summary>
		///<param name="level">The smallest level.</param>
		private static Func<DateTime, DateTime> CreateStepper(TimeHierarchyLevel level) {
			// Week and YearAndWeek step by one day like the day levels, so week hierarchies
			// produce daily timestamps. IsoYear and IsoWeek have no case and throw; GetTimestamps
			// returns for them before any stepper is created.
			switch (level) {
				case TimeHierarchyLevel.Year:
					return (dt) => dt.AddYears(1);
				case TimeHierarchyLevel.Quarter:
					return (dt) => dt.AddMonths(3);
				case TimeHierarchyLevel.Month:
					return (dt) => dt.AddMonths(1);
				case TimeHierarchyLevel.Week:
				case TimeHierarchyLevel.YearAndWeek:
					return (dt) => dt.AddDays(1);
				case TimeHierarchyLevel.DayOfYear:
				case TimeHierarchyLevel.DayOfMonth:
				case TimeHierarchyLevel.DayOfWeek:
					return (dt) => dt.AddDays(1);
				case TimeHierarchyLevel.Hour:
					return (dt) => dt.AddHours(1);
				case TimeHierarchyLevel.Minute:
					return (dt) => dt.AddMinutes(1);
				case TimeHierarchyLevel.Second:
					return (dt) => dt.AddSeconds(1);
				case TimeHierarchyLevel.Millisecond:
					return (dt) => dt.AddMilliseconds(1);
				default:
					throw ExceptionHelper.InvalidOperation("Invalid time hierarchy level: {0}.", level);
			}
		}

		/// <summary>
		/// Builds one bound for the given year. Year and IsoYear default to that year, calendar
		/// parts default to 1 and clock parts default to 0.
		/// </summary>
		private static DateTime GetBinBound(IList<TimeHierarchyLevel> timeLevels, int maxLevelIndex, int year, bool isMin) {
			var dateParts = new Dictionary<TimeHierarchyLevel, int> {
				{ TimeHierarchyLevel.Year, year },
				{ TimeHierarchyLevel.IsoYear, year },
				{ TimeHierarchyLevel.Quarter, 1 },
				{ TimeHierarchyLevel.Month, 1 },
				{ TimeHierarchyLevel.DayOfYear, 1 },
				{ TimeHierarchyLevel.DayOfMonth, 1 },
				{ TimeHierarchyLevel.Hour, 0 },
				{ TimeHierarchyLevel.Minute, 0 },
				{ TimeHierarchyLevel.Second, 0 },
				{ TimeHierarchyLevel.Millisecond, 0 }
			};
			// Each level up to maxLevelIndex that has a value set is pinned to its first value for
			// a low bound or its last value for a high bound. A level that is absent from the
			// defaults and has no value set gets no entry, which makes GetBinBounds throw.
			for (var i = 0; i <= maxLevelIndex; i++) {
				var level = timeLevels[i];
				var levelValues = TimeHierarchy.GetLevelValueSet(level, Localization.CurrentCulture);
				if (levelValues != null) {
					dateParts[level] = isMin ? levelValues[0] : levelValues[levelValues.Count - 1];
				}
			}
			// Both bounds are computed, and only the requested one is returned.
			var range = GetBinBounds(timeLevels, maxLevelIndex, dateParts);
			return isMin ? range.Low : range.High;
		}

		private static Range<DateTime> GetBinBounds(IList<TimeHierarchyLevel> timeLevels, int maxLevelIndex,
													IDictionary<TimeHierarchyLevel, int> dateParts) {
			// Both bounds start at tick 0, which is 0001-01-01 00:00. Adding value - 1 to a
			// one-based part such as Year or Month therefore lands on that value.
			var retLowBound = new DateTime(0);
			var retHighBound = new DateTime(0);
			var hasDay = false;
			var hasMonth = false;
			var hasMillisecond = false;
			var hasSecond = false;
			var hasMinute = false;
			var hasHour = false;


			// baseYear feeds the days-in-month lookups for Quarter and Month; when there is no
			// Year entry it stays 0.
			dateParts.TryGetValue(TimeHierarchyLevel.Year, out int baseYear);
			// Levels are applied from the last index back to the first. Each has flag marks a
			// component that is already set, so later levels pad the high bound only in parts not
			// yet set. A Month, day, Hour, Minute, Second or Millisecond level that finds its own
			// flag set returns a default Range instead.
			for (var i = maxLevelIndex; i >= 0; i--) {
				var timeLevel = timeLevels[i];
				if (!dateParts.TryGetValue(timeLevel, out var value)) {
					throw ExceptionHelper.InvalidOperation("dateParts must contain values for all levels of the hierarchy");
				}
				switch (timeLevel) {
					case TimeHierarchyLevel.Week:
					case TimeHierarchyLevel.DayOfWeek:
					case TimeHierarchyLevel.YearAndWeek:
					case TimeHierarchyLevel.IsoWeek:
						break;
					case TimeHierarchyLevel.Year:
						// For Year 2021 alone this gives low 2021-01-01 00:00:00.000 and high
						// 2021-12-31 23:59:59.998. The high bound is padded by 11 months, 30 days,
						// 23 hours, 59 minutes, 59 seconds and 998 milliseconds.
						retLowBound = retLowBound.AddYears(value - 1);
						retHighBound = retHighBound.AddYears(value - 1);
						if (!hasMonth) {
							retHighBound = retHighBound.AddMonths(11);
							hasMonth = true;
						}
						if (!hasDay) {
							// The high bound is padded to the end of December. The days-in-month
							// value uses the Gregorian calendar.
							retHighBound = retHighBound.AddDays(Calendar.GetDaysInMonth(value, 12) - 1);
							hasDay = true;
						}
						if (!hasHour) {
							retHighBound = retHighBound.AddHours(23);
							hasHour = true;
						}
						if (!hasMinute) {
							retHighBound = retHighBound.AddMinutes(59);
							hasMinute = true;
						}
						if (!hasSecond) {
							retHighBound = retHighBound.AddSeconds(59);
							hasSecond = true;
						}
						if (!hasMillisecond) {
							retHighBound = retHighBound.AddMilliseconds(998);
							hasMillisecond = true;
						}
						break;
					case TimeHierarchyLevel.IsoYear: {
							// The ISO year is located through June 1 of value and of value + 1.
							// The bounds are assigned rather than added, which discards whatever
							// finer levels accumulated, and every flag is set so later levels add
							// no padding.
							var firstDayYearStart = new DateTime(value, 6, 1);
							var firstDayYearEnd = new DateTime(value + 1, 6, 1);
							retLowBound = firstDayYearStart.GetFirstDayOfIsoYear();
							// The high bound ends 2 ms before the first day of the next ISO year.
							retHighBound = firstDayYearEnd.GetFirstDayOfIsoYear().AddMilliseconds(-2);
							hasMonth = true;
							hasDay = true;
							hasHour = true;
							hasMinute = true;
							hasSecond = true;
							hasMillisecond = true;
							break;
						}
					case TimeHierarchyLevel.Quarter:
						if (!hasMonth) {
							// Quarter 2 moves low by 3 months to April and high by 5 months to
							// June, then pads June's 30 days to June 30 23:59:59.998. If a finer
							// level already set the month, the quarter is skipped entirely.
							retLowBound = retLowBound.AddMonths(3 * (value - 1));
							retHighBound = retHighBound.AddMonths((3 * (value - 1)) + 2);
							if (!hasDay) {
								retHighBound = retHighBound.AddDays(Calendar.GetDaysInMonth(baseYear, (3 * (value - 1)) + 2 + 1) - 1);
								hasDay = true;
							}
							hasMonth = true;
							if (!hasHour) {
								retHighBound = retHighBound.AddHours(23);
								hasHour = true;
							}
							if (!hasMinute) {
								retHighBound = retHighBound.AddMinutes(59);
								hasMinute = true;
							}
							if (!hasSecond) {
								retHighBound = retHighBound.AddSeconds(59);
								hasSecond = true;
							}
							if (!hasMillisecond) {
								retHighBound = retHighBound.AddMilliseconds(998);
								hasMillisecond = true;
							}
						}
						break;
					case TimeHierarchyLevel.Month:
						if (hasMonth) {
							return new Range<DateTime>();
						}
						retLowBound = retLowBound.AddMonths(value - 1);
						retHighBound = retHighBound.AddMonths(value - 1);
						hasMonth = true;
						if (!hasDay) {
							// The days come from baseYear, so Month 2 ends the high bound on
							// February 28 or 29 depending on that year.
							var daysInMonth = Calendar.GetDaysInMonth(baseYear, value);
							retHighBound = retHighBound.AddDays(daysInMonth - 1);
							hasDay = true;
						}
						if (!hasHour) {
							retHighBound = retHighBound.AddHours(23);
							hasHour = true;
						}
						if (!hasMinute) {
							retHighBound = retHighBound.AddMinutes(59);
							hasMinute = true;
						}
						if (!hasSecond) {
							retHighBound = retHighBound.AddSeconds(59);
							hasSecond = true;
						}
						if (!hasMillisecond) {
							retHighBound = retHighBound.AddMilliseconds(998);
							hasMillisecond = true;
						}
						break;
					case TimeHierarchyLevel.DayOfYear:
						if (hasDay) {
							return new Range<DateTime>();
						}
						retLowBound = retLowBound.AddDays(value - 1);
						retHighBound = retHighBound.AddDays(value - 1);
						hasDay = true;
						if (!hasHour) {
							retHighBound = retHighBound.AddHours(23);
							hasHour = true;
						}
						if (!hasMinute) {
							retHighBound = retHighBound.AddMinutes(59);
							hasMinute = true;
						}
						if (!hasSecond) {
							retHighBound = retHighBound.AddSeconds(59);
							hasSecond = true;
						}
						if (!hasMillisecond) {
							retHighBound = retHighBound.AddMilliseconds(998);
							hasMillisecond = true;
						}
						break;
					case TimeHierarchyLevel.DayOfMonth:
						if (hasDay) {
							return new Range<DateTime>();
						}
						retLowBound = retLowBound.AddDays(value - 1);
						retHighBound = retHighBound.AddDays(value - 1);
						hasDay = true;
						if (!hasHour) {
							retHighBound = retHighBound.AddHours(23);
							hasHour = true;
						}
						if (!hasMinute) {
							retHighBound = retHighBound.AddMinutes(59);
							hasMinute = true;
						}
						if (!hasSecond) {
							retHighBound = retHighBound.AddSeconds(59);
							hasSecond = true;
						}
						if (!hasMillisecond) {
							retHighBound = retHighBound.AddMilliseconds(998);
							hasMillisecond = true;
						}
						break;
					case TimeHierarchyLevel.Hour:
						if (hasHour) {
							return new Range<DateTime>();
						}
						// Clock levels add their value as is because they are zero-based, so Hour
						// 0 adds nothing.
						retLowBound = retLowBound.AddHours(value);
						retHighBound = retHighBound.AddHours(value);
						hasHour = true;
						if (!hasMinute) {
							retHighBound = retHighBound.AddMinutes(59);
							hasMinute = true;
						}
						if (!hasSecond) {
							retHighBound = retHighBound.AddSeconds(59);
							hasSecond = true;
						}
						if (!hasMillisecond) {
							retHighBound = retHighBound.AddMilliseconds(998);
							hasMillisecond = true;
						}
						break;
					case TimeHierarchyLevel.Minute:
						if (hasMinute) {
							return new Range<DateTime>();
						}
						retLowBound = retLowBound.AddMinutes(value);
						retHighBound = retHighBound.AddMinutes(value);
						hasMinute = true;
						if (!hasSecond) {
							retHighBound = retHighBound.AddSeconds(59);
							hasSecond = true;
						}
						if (!hasMillisecond) {
							retHighBound = retHighBound.AddMilliseconds(998);
							hasMillisecond = true;
						}
						break;
					case TimeHierarchyLevel.Second:
						if (hasSecond) {
							return new Range<DateTime>();
						}
						retLowBound = retLowBound.AddSeconds(value);
						retHighBound = retHighBound.AddSeconds(value);
						hasSecond = true;
						if (!hasMillisecond) {
							retHighBound = retHighBound.AddMilliseconds(998);
							hasMillisecond = true;
						}
						break;
					case TimeHierarchyLevel.Millisecond:
						if (hasMillisecond) {
							return new Range<DateTime>();
						}
						retLowBound = retLowBound.AddMilliseconds(value);
						retHighBound = retHighBound.AddMilliseconds(value);
						hasMillisecond = true;
						break;
					default:
						// Levels with no case here throw ArgumentOutOfRangeException.
						throw new ArgumentOutOfRangeException(nameof(timeLevels));
				}
			}

			return new Range<DateTime>(retLowBound, retHighBound);
		}

		private static Range<DateTime> GetBinBoundsForRange(IList<TimeHierarchyLevel> timeLevels, int minYear, int maxYear) {
			// maxValue receives the low bound for minYear and minValue the high bound for maxYear;
			// they are passed to the range as low and then high.
			var maxValue = GetBinBound(timeLevels, timeLevels.Count - 1, minYear, true);
			var minValue = GetBinBound(timeLevels, timeLevels.Count - 1, maxYear, false);
			return new Range<DateTime>(maxValue, minValue);
		}

		private static bool ContainsOnlyIsoLevels(IEnumerable<TimeHierarchyLevel> levels) {
			// All returns true for an empty input, so an empty level list counts as ISO-only.
			return levels.All(l => l == TimeHierarchyLevel.IsoWeek || l == TimeHierarchyLevel.IsoYear);
		}
	}
}
