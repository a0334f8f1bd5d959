/*
 * Builds, for an axis scale, an ordered set of candidate tick lists, each candidate a different
 * spacing of tick positions over the scale's numeric range. GetTickLists chooses a generator from
 * the scale model. Under the automatic model it chooses by the row mapper's log transform and data
 * type instead, and discrete mappers get label ticks. Each generator starts its result with an
 * empty list and cuts short degenerate ranges, then tries step sizes and adds a list for each step
 * whose tick count fits the maximum. The date, duration and numeric generators share the rounding,
 * magnitude and step-limit helpers at the end, and the static unit, ticks-per-unit and step tables
 * are read in parallel by index, so they must stay aligned.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Used to structure information for the different tick lines over a scale
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class ContinuousTickModel
	{
		#region Get Tick Lists

		/// <summary>
		/// Takes the model and the maximum tick count from the scale, and the numeric range from
		/// the mapper. All the short overloads end in the four-argument overload below.
		/// </summary>
		internal static IList<ContinuousTickList> GetTickLists(IScale scale, INumericRowMapper rowMapper)
		{
			return GetTickLists(scale.Model, ScaleBase.GetMaximumNumberOfTicks(scale), rowMapper, rowMapper.NumericRange);
		}

		/// <summary>
		/// Same as the overload above, except the caller supplies the range, so ticks can cover a
		/// range other than the mapper's own.
		/// </summary>
		internal static IList<ContinuousTickList> GetTickLists(IScale scale, INumericRowMapper rowMapper, Range numericScaleRange)
		{
			return GetTickLists(scale.Model, ScaleBase.GetMaximumNumberOfTicks(scale), rowMapper, numericScaleRange);
		}

		internal static IList<ContinuousTickList> GetTickLists(ScaleBase scale, INumericRowMapper rowMapper)
		{
			return GetTickLists(scale.Model, ScaleBase.GetMaximumNumberOfTicks(scale), rowMapper, rowMapper.NumericRange);
		}

		internal static IList<ContinuousTickList> GetTickLists(ScaleModel scaleModel, int maximumNumberOfTicks, INumericRowMapper rowMapper)
		{
			return GetTickLists(scaleModel, maximumNumberOfTicks, rowMapper, rowMapper.NumericRange);
		}

		/// <summary>
		/// Gets the list of tick lists for a certain scale.
		/// </summary>
		/// <param name="scaleModel">The scale model to use.</param>
		/// <param name="maximumNumberOfTicks">The maximum number of ticks.</param>
		/// <param name="rowMapper">The row mapper.</param>
		/// <param name="numericScaleRange">The numeric scale range.</param>
		/// <returns>The list of tick lists.</returns>
		internal static IList<ContinuousTickList> GetTickLists(ScaleModel scaleModel, int maximumNumberOfTicks, INumericRowMapper rowMapper, Range numericScaleRange)
		{
			// Continuous mappers are dispatched on the scale model. Under Automatic the log
			// transform is checked before the data type, and the log path reads the mapper's own
			// range rather than numericScaleRange.
			ContinuousRowMapper continuousRowMapper = rowMapper as ContinuousRowMapper;
			if (continuousRowMapper != null)
			{
				DataType dataType = continuousRowMapper.DataType;
				switch (scaleModel)
				{
					case ScaleModel.Automatic:
						if (continuousRowMapper.Transformer is ValueLog10Transformer)
							return GetLog10TickLists(continuousRowMapper, maximumNumberOfTicks);
						if (dataType == DataType.Integer)
							return GetIntegerTickLists(numericScaleRange, maximumNumberOfTicks);
						if (dataType == DataType.LongInteger)
							return GetLongIntegerTickLists(numericScaleRange, maximumNumberOfTicks);
						if (dataType == DataType.Date || dataType == DataType.DateTime || dataType == DataType.Time)
							return GetDateTimeTickLists(numericScaleRange, maximumNumberOfTicks);
						if (dataType == DataType.TimeSpan)
							return GetTimeSpanTickLists(numericScaleRange, maximumNumberOfTicks);
						// String and Boolean columns get label ticks built from the nodes of the
						// column's leaf level, adapted to an indexable string list.
						if (dataType == DataType.String || dataType == DataType.Boolean)
						{
							DataNodeCollection nodes;
							continuousRowMapper.DataColumn.Hierarchy.Levels.LeafLevel.TryGetNodes(int.MaxValue, out nodes);
							return GetStringTickLists(new DataNodeCollectionStringListAdapter(nodes), maximumNumberOfTicks);
						}
						// Any other data type under Automatic gets float ticks.
						return GetFloatTickLists(numericScaleRange, maximumNumberOfTicks);
					case ScaleModel.Integer:
						return GetIntegerTickLists(numericScaleRange, maximumNumberOfTicks);
					case ScaleModel.Float:
						return GetFloatTickLists(numericScaleRange, maximumNumberOfTicks);
					case ScaleModel.DateTime:
						return GetDateTimeTickLists(numericScaleRange, maximumNumberOfTicks);
					case ScaleModel.Percent:
						return GetPercentTickLists(numericScaleRange, maximumNumberOfTicks);
					case ScaleModel.TimeSpan:
						return GetTimeSpanTickLists(numericScaleRange, maximumNumberOfTicks);
					default:
						throw new EnumNotImplementedException<ScaleModel>(scaleModel);
				}
			}
			// Discrete mappers ignore scaleModel and numericScaleRange, and their values are used
			// directly as tick labels.
			DiscreteValueRowMapper discreteRowMapper = rowMapper as DiscreteValueRowMapper;
			if (discreteRowMapper != null)
				return GetStringTickLists(discreteRowMapper, maximumNumberOfTicks);
			// A mapper of any other type is rejected here.
			throw new ArgumentException("Invalid type of rowMapper.", "rowMapper");
		}

		/// <summary>
		/// AddBasicRangeTickModels adds the empty list and handles degenerate ranges, so only a
		/// range with low below high reaches the unit-step search.
		/// </summary>
		private static IList<ContinuousTickList> GetDateTimeTickLists(Range tickRange, int maximumNumberOfTicks)
		{
			List<ContinuousTickList> tickLists = new List<ContinuousTickList>();
			if (!AddBasicRangeTickModels(tickRange, ref tickLists))
				return tickLists;

			GenerateDateTimeTickLists(tickRange, maximumNumberOfTicks, ref tickLists);
			return tickLists;
		}

		#region Datetime helper methods

		/// <summary>
		/// These wrappers match the AddDTUnits signature so the unit table can hold them. AddMonths
		/// and AddYears move by calendar months and years, even though the ticks-per-unit table
		/// uses fixed lengths for them.
		/// </summary>
		private static DateTime AddMilliSeconds(DateTime dt, int v)
		{
			return dt.AddMilliseconds(v);
		}

		private static DateTime AddSeconds(DateTime dt, int v)
		{
			return dt.AddSeconds(v);
		}

		private static DateTime AddMinutes(DateTime dt, int v)
		{
			return dt.AddMinutes(v);
		}

		private static DateTime AddHours(DateTime dt, int v)
		{
			return dt.AddHours(v);
		}

		private static DateTime AddDays(DateTime dt, int v)
		{
			return dt.AddDays(v);
		}

		private static DateTime AddMonths(DateTime dt, int v)
		{
			return dt.AddMonths(v);
		}

		private static DateTime AddYears(DateTime dt, int v)
		{
			return dt.AddYears(v);
		}

		#endregion

		#region Generate Datetime Ticks

		/// <summary>
		/// Entry i of dateTimeUnitArray pairs with entry i of dateTimeTicksPerUnit and of
		/// dateTimeSteps.
		/// </summary>
		private delegate DateTime AddDTUnits(DateTime dt, int v);

		/// <summary>
		/// Ordered from the finest unit to the coarsest. GenerateDateTimeTickLists relies on this
		/// order to stop once steps become too coarse.
		/// </summary>
		private static readonly AddDTUnits[] dateTimeUnitArray =
		{
			AddMilliSeconds,
			AddSeconds,
			AddMinutes,
			AddHours,
			AddDays,
			AddMonths,
			AddYears
		};

		/// <summary>
		/// Length of one unit in 100-nanosecond ticks, with a month taken as 30 days (30 ×
		/// 864000000000) and a year as 365 days. It is used to estimate tick counts, and
		/// RoundDownDateTime and RoundUpDateTime compare it against these exact values to decide
		/// which fields to clear.
		/// </summary>
		private static readonly long[] dateTimeTicksPerUnit =
		{
			TimeSpan.TicksPerMillisecond,
			10000000L,
			600000000L,
			36000000000L,
			864000000000L,
			25920000000000L,
			315360000000000L,
		};

		/// <summary>
		/// Allowed step multiples for each unit, ascending within a row. For example, minutes step
		/// by 1, 2, 5, 10, 20 or 30, and days by 1, 3, 7 or 14.
		/// </summary>
		private static readonly int[][] dateTimeSteps = new[]
		{
			new[] { 1, 2, 5, 10, 20, 50, 100, 200, 500 },
			new[] { 1, 2, 5, 10, 20, 30 },
			new[] { 1, 2, 5, 10, 20, 30 },
			new[] { 1, 3, 6, 12 },
			new[] { 1, 3, 7, 14 },
			new[] { 1, 3, 6 },
			new[] { 1, 2, 5, 10, 50, 100, 200, 500, 1000 }
		};

		/// <summary>
		/// If a bound fails to convert to a DateTime or falls outside DateTime's range, the method
		/// returns and the caller keeps only the basic lists.
		/// </summary>
		private static void GenerateDateTimeTickLists(Range tickRange, Int32 maximumTickCount, ref List<ContinuousTickList> tickLists)
		{
			DateTime low;
			Object lowObj;
			if (DataType.TryConvertFromNumeric(tickRange.Low, out lowObj, DataType.DateTime))
			{
				DateTime tmpLow = ((DateTime)lowObj);
				if (tmpLow.Ticks < DateTime.MinValue.Ticks || tmpLow.Ticks > DateTime.MaxValue.Ticks)
					return;
				low = tmpLow;
			}
			else
				return;

			DateTime high;
			if (DataType.TryConvertFromNumeric(tickRange.High, out lowObj, DataType.DateTime))
			{
				DateTime tmpHigh = ((DateTime)lowObj);
				if (tmpHigh.Ticks < DateTime.MinValue.Ticks || tmpHigh.Ticks > DateTime.MaxValue.Ticks)
					return;
				high = tmpHigh;
			}
			else
				return;

			// Units and steps are tried from finest to coarsest. Fine steps fail for giving too
			// many ticks; once a step has succeeded, the next failure means the range spans less
			// than two steps, so the search ends. Example: a one-hour range with a limit of 10:
			// 5-minute steps fail (12 > 10), 10, 20 and 30 minutes each add a list, and 1 hour
			// fails because 60 minutes is less than two hours, so the method returns.
			Boolean modelsAddedToTickListBefore = false;
			for (int i = 0; i < dateTimeUnitArray.Length; i++)
				for (int j = 0; j < dateTimeSteps[i].Length; j++)
				{
					Boolean addsModelsToTickListAfter = UnitTicks(low, high, dateTimeSteps[i][j], dateTimeTicksPerUnit[i], dateTimeUnitArray[i], maximumTickCount, ref tickLists);
					if (modelsAddedToTickListBefore && !addsModelsToTickListAfter)
						return;
					modelsAddedToTickListBefore = addsModelsToTickListAfter;
				}
		}

		/// <summary>
		/// Returns false without adding anything when the step gives more than maxLabelCount
		/// intervals (integer division) or when the range is shorter than two steps. Otherwise it
		/// adds exactly one list and returns true. The product step * unitTicks is computed in
		/// long, because unitTicks is long.
		/// </summary>
		private static Boolean UnitTicks(DateTime min, DateTime max, Int32 step, Int64 unitTicks, AddDTUnits add, Int32 maxLabelCount, ref List<ContinuousTickList> tickLists)
		{
			long ticks = step * unitTicks;
			TimeSpan diff = max - min;
			if (diff.Ticks / ticks > maxLabelCount || (diff.Ticks < 2 * ticks))
				return false;
			// Ticks run from the first step boundary at or after min to the last one at or before
			// max. Each bound falls back to the raw value when rounding would cross the other
			// bound.
			DateTime axisStart = AxisStart(min, max, step, unitTicks);
			DateTime axisEnd = AxisEnd(min, max, step, unitTicks);

			List<ContinuousTickList.Tick> ticksList = new List<ContinuousTickList.Tick>();
			double doubleValue;
			// The adder moves by calendar units, so month and year ticks land on real month
			// starts. A value that fails conversion is skipped but still advanced past. An
			// ArgumentOutOfRangeException from stepping beyond DateTime's range ends the list and
			// does not propagate.
			while (axisStart <= axisEnd)
			{
				if (DataType.TryConvertToNumeric(axisStart, out doubleValue))
					ticksList.Add(new ContinuousTickList.Tick(doubleValue));
				try
				{
					axisStart = add(axisStart, step);
				}
				catch (ArgumentOutOfRangeException)
				{
					break;
				}
			}

			tickLists.Add(new ContinuousTickList(ticksList));

			return true;
		}

		#endregion

		/// <summary>
		/// Same structure as GetDateTimeTickLists, but for TimeSpan values.
		/// </summary>
		private static IList<ContinuousTickList> GetTimeSpanTickLists(Range tickRange, int maximumNumberOfTicks)
		{
			List<ContinuousTickList> tickLists = new List<ContinuousTickList>();
			if (!AddBasicRangeTickModels(tickRange, ref tickLists))
				return tickLists;

			GenerateTimeSpanTickLists(tickRange, maximumNumberOfTicks, ref tickLists);
			return tickLists;
		}

		#region Timespan helper methods

		/// <summary>
		/// The TimeSpan adders take a double so that the From* factories can be called directly.
		/// They share names with the DateTime helpers and are told apart by overload.
		/// </summary>
		private static TimeSpan AddSeconds(TimeSpan ts, double v)
		{
			return ts.Add(TimeSpan.FromSeconds(v));
		}

		private static TimeSpan AddMinutes(TimeSpan ts, double v)
		{
			return ts.Add(TimeSpan.FromMinutes(v));
		}

		private static TimeSpan AddHours(TimeSpan ts, double v)
		{
			return ts.Add(TimeSpan.FromHours(v));
		}

		private static TimeSpan AddDays(TimeSpan ts, double v)
		{
			return ts.Add(TimeSpan.FromDays(v));
		}

		private static TimeSpan AddMilliseconds(TimeSpan ts, double v)
		{
			return ts.Add(TimeSpan.FromMilliseconds(v));
		}

		#endregion

		#region Generate Timespan Ticks

		/// <summary>
		/// Parallel to timeSpanTicksPerUnit and timeSpanSteps, finest first. There are no month or
		/// year units for durations, so the day row carries steps up to 5,000,000 days.
		/// </summary>
		private static readonly AddTSUnits[] timeSpanUnitArray = { AddMilliseconds, AddSeconds, AddMinutes, AddHours, AddDays };

		private static readonly long[] timeSpanTicksPerUnit = { TimeSpan.TicksPerMillisecond, TimeSpan.TicksPerSecond, TimeSpan.TicksPerMinute, TimeSpan.TicksPerHour, TimeSpan.TicksPerDay };

		private static readonly int[][] timeSpanSteps = new[]
		{
			new[] { 1, 2, 5, 10, 20, 50, 100, 200, 500 },
			new[] { 1, 2, 5, 10, 20, 30 },
			new[] { 1, 2, 5, 10, 20, 30 },
			new[] { 1, 3, 6, 12 },
			new[] { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000, 2000000, 5000000 }
		};

		/// <summary>
		/// Generates the timespan tick models.
		/// </summary>
		/// <param name="tickRange">The tick range.</param>
		/// <param name="maximumTickCount">The maximum tick count.</param>
		/// <param name="tickLists">The tick lists to add to.</param>
		private static void GenerateTimeSpanTickLists(Range tickRange, Int32 maximumTickCount, ref List<ContinuousTickList> tickLists)
		{
			// If times are too big or too small, then don't bother with the ticks.
			TimeSpan low;
			// A failed conversion or an out-of-range bound ends generation, leaving only the basic
			// lists.
			Object lowObj;
			if (DataType.TryConvertFromNumeric(tickRange.Low, out lowObj, DataType.TimeSpan))
			{
				TimeSpan tmpLow = ((TimeSpan)lowObj);
				if (tmpLow.Ticks < TimeSpan.MinValue.Ticks || tmpLow.Ticks > TimeSpan.MaxValue.Ticks)
					return;
				low = tmpLow;
			}
			else
				return;

			TimeSpan high;
			if (DataType.TryConvertFromNumeric(tickRange.High, out lowObj, DataType.TimeSpan))
			{
				TimeSpan tmpHigh = ((TimeSpan)lowObj);
				if (tmpHigh.Ticks < TimeSpan.MinValue.Ticks || tmpHigh.Ticks > TimeSpan.MaxValue.Ticks)
					return;
				high = tmpHigh;
			}
			else
				return;

			// Same stopping rule as the DateTime search: after a run of successful steps, the
			// first failure ends the search.
			Boolean useBigStep = false;
			for (int i = 0; i < timeSpanUnitArray.Length; i++)
				for (int j = 0; j < timeSpanSteps[i].Length; j++)
				{
					Boolean modelAdded = UnitTicks(low, high, timeSpanSteps[i][j], timeSpanTicksPerUnit[i], timeSpanUnitArray[i], maximumTickCount, ref tickLists);
					if (useBigStep && !modelAdded)
						return;
					useBigStep = modelAdded;
				}
		}

		/// <summary>
		/// TimeSpan counterpart of AddDTUnits, taking a double amount.
		/// </summary>
		private delegate TimeSpan AddTSUnits(TimeSpan ts, double v);

		private static Boolean UnitTicks(TimeSpan min, TimeSpan max, Int32 step, Int64 unitTicks, AddTSUnits add, Int32 maxLabelCount, ref List<ContinuousTickList> tickLists)
		{
			// The width is held in a UInt64, so a range crossing zero, whose width can exceed
			// Int64.MaxValue, can still be compared. Bounds of the same sign use a plain
			// subtraction.
			long ticks = step * unitTicks;
			UInt64 diff;
			if (max.Ticks < 0 || min.Ticks > 0)
				diff = (UInt64)(max.Ticks - min.Ticks);
			else
				diff = (UInt64)(max.Ticks + -min.Ticks);
			// Same acceptance test as the DateTime overload: at most maxLabelCount intervals, and
			// at least two steps of width.
			if (diff / (UInt64)ticks > (UInt64)maxLabelCount || (diff < (UInt64)(2 * ticks)))
				return false;
			TimeSpan axisStart = AxisStart(min, max, step, unitTicks);
			TimeSpan axisEnd = AxisEnd(min, max, step, unitTicks);

			List<ContinuousTickList.Tick> ticksList = new List<ContinuousTickList.Tick>();
			double doubleValue;
			// An OverflowException from TimeSpan.Add near the end of TimeSpan's range ends the
			// list.
			while (axisStart <= axisEnd)
			{
				if (DataType.TryConvertToNumeric(axisStart, out doubleValue))
					ticksList.Add(new ContinuousTickList.Tick(doubleValue));
				try
				{
					axisStart = add(axisStart, step);
				}
				catch (OverflowException)
				{
					break;
				}
			}

			tickLists.Add(new ContinuousTickList(ticksList));

			return true;
		}

		#endregion

		private static IList<ContinuousTickList> GetFloatTickLists(Range tickRange, int maximumNumberOfTicks)
		{
			List<ContinuousTickList> tickLists = new List<ContinuousTickList>();
			if (!AddBasicRangeTickModels(tickRange, ref tickLists))
				return tickLists;

			double low = tickRange.Low;
			double high = tickRange.High;
			// upperLimit caps the step size, and magnitude is the smallest power of ten at or
			// above it. The outer loop divides m by 10 each round, trying steps of 5m, 2m and m,
			// and it ends only through the return below.
			double upperLimit = UpperStepLimit(low, high);
			double magnitude = Magnitude(upperLimit);
			double[] stepList = { 5, 2, 1 };
			for (double m = magnitude; ; m = m / 10)
			{
				foreach (double stepA in stepList)
				{
					// Steps larger than the limit or the range width are skipped. axisStart is low
					// rounded down to the minor step, and start is low rounded up to it.
					double curStep = m * stepA;
					if (curStep > upperLimit || curStep > tickRange.Width)
						continue;
					double axisStart = AxisStart(low, curStep);
					double start = RoundUp(low, curStep);
					Boolean found = false;
					// Each bigStep is 5, 2 or 1 times the minor step, tried in that order. For
					// each one, two-tick lists are added for the outward-rounded bounds (axisStart
					// to axisEnd) and the inward-rounded bounds (start to end). A stepped list
					// follows if the count fits.
					foreach (double stepB in stepList)
					{
						double bigStep = stepB * curStep;
						if (bigStep > upperLimit || bigStep > tickRange.Width)
							continue;
						double axisEnd = AxisEnd(high, bigStep);
						double end = RoundDown(high, bigStep);
						tickLists.Add(new ContinuousTickList(axisStart, axisEnd - axisStart, 2));
						tickLists.Add(new ContinuousTickList(start, end - start, 2));
						// count is the number of curStep positions from axisStart to axisEnd
						// inclusive. A count above the limit ends this bigStep loop, and if no
						// bigStep gave a usable count, the method returns. Example: range 0..7
						// with limit 10 gives upperLimit 10 and magnitude 10. At m = 10 every step
						// exceeds width 7. curStep 5 with bigStep 5 gives axisEnd 10 and count 3.
						// At curStep 1, bigStep 5 gives count 11, so the method returns.
						int count = (int)Math.Round((axisEnd - axisStart) / curStep) + 1;
						if (count > maximumNumberOfTicks)
							break;
						if (count >= 2)
						{
							tickLists.Add(new ContinuousTickList(axisStart, bigStep, count));
							found = true;
						}
					}
					if (!found)
						return tickLists;
				}
			}
		}

		private static IList<ContinuousTickList> GetIntegerTickLists(Range tickRange, int maximumNumberOfTicks)
		{
			List<ContinuousTickList> tickLists = new List<ContinuousTickList>();
			if (!AddBasicRangeTickModels(tickRange, ref tickLists))
				return tickLists;

			// A double outside long's range does not convert to a meaningful long. When the
			// converted value's sign disagrees with the source, the bound is clamped to
			// Int64.MinValue or Int64.MaxValue.
			long low = (long)tickRange.Low;
			if (low > 0 && tickRange.Low < 0)
				low = Int64.MinValue;
			long high = (long)tickRange.High;
			if (high < 0 && tickRange.High > 0)
				high = Int64.MaxValue;
			// Unlike the float search, m stops at 1, so steps never fall below 1. The loop also
			// runs through every magnitude without returning early; only the per-bigStep break
			// limits the work.
			UInt64 upperLimit = (UInt64)UpperStepLimit(low, high);
			UInt64 magnitude = Magnitude(upperLimit);
			UInt64[] stepList = { 5, 2, 1 };
			for (ulong m = magnitude; m >= 1; m = m / 10)
			{
				foreach (ulong stepA in stepList)
				{
					// Steps above the limit, or too large for a long, are skipped before they are
					// cast to Int64.
					ulong curStep = m * stepA;
					if (curStep > upperLimit || curStep > Int64.MaxValue)
						continue;
					long axisStart = AxisStart(low, (Int64)curStep);
					long start = RoundUp(low, (Int64)curStep);
					foreach (ulong stepB in stepList)
					{
						ulong bigStep = stepB * curStep;
						if (bigStep > upperLimit || bigStep > Int64.MaxValue)
							continue;
						long axisEnd = AxisEnd(high, (Int64)bigStep);
						long end = RoundDown(high, (Int64)bigStep);
						tickLists.Add(new ContinuousTickList(axisStart, axisEnd - axisStart, 2));
						tickLists.Add(new ContinuousTickList(start, end - start, 2));
						// The number of curStep positions from axisStart to axisEnd inclusive,
						// divided in unsigned arithmetic.
						Int32 count = (Int32)((ulong)(axisEnd - axisStart) / curStep + 1);
						if (count > maximumNumberOfTicks)
							break;
						if (count >= 2)
							tickLists.Add(new ContinuousTickList(axisStart, (Int64)bigStep, count));
					}
				}
			}
			return tickLists;
		}

		private static IList<ContinuousTickList> GetLongIntegerTickLists(Range tickRange, int maximumNumberOfTicks)
		{
			List<ContinuousTickList> tickLists = new List<ContinuousTickList>();
			if (!AddBasicRangeTickModels(tickRange, ref tickLists))
				return tickLists;

			// long fits in a double on which range is based.
			decimal low = Decimal.Floor((decimal)tickRange.Low);
			if (low > decimal.Zero && tickRange.Low < 0)
				low = (decimal)Int64.MinValue;
			// high is widened with Ceiling, as low was with Floor, so both bounds are whole
			// numbers before rounding to steps.
			decimal high = Decimal.Ceiling((decimal)tickRange.High);
			if (high < decimal.Zero && tickRange.High > 0)
				high = (decimal)Int64.MaxValue;
			// upperLimit is kept at 1 or more, so Magnitude returns at least 1 and the loop, which
			// stops below m = 1, runs at least once.
			decimal upperLimit = Math.Max(1.0m,
				UpperStepLimit(low, high));
			decimal magnitude = Magnitude(upperLimit);
			decimal[] stepList = { 5, 2, 1 };
			for (decimal m = magnitude; m >= 1; m = m / 10) // Smallest tickStep for natural 10-based numbers, 1, 10, 100, etc.
			{
				foreach (decimal stepA in stepList)
				{
					decimal curStep = m * stepA;
					if (curStep > upperLimit || curStep > Int64.MaxValue)
						continue;
					decimal axisStart = AxisStart(low, curStep);
					decimal start = RoundUp(low, curStep);
					foreach (decimal stepB in stepList)
					{
						decimal bigStep = stepB * curStep;
						if (bigStep > upperLimit || bigStep > Int64.MaxValue)
							continue;
						decimal axisEnd = AxisEnd(high, bigStep);
						decimal end = RoundDown(high, bigStep);

						tickLists.Add(new ContinuousTickList((double)axisStart, (double)(axisEnd - axisStart), 2));
						tickLists.Add(new ContinuousTickList((double)start, (double)(end - start), 2));
						// Both bounds are multiples of curStep, so count is a whole number before
						// Decimal.ToInt32 converts it.
						decimal count = (axisEnd - axisStart) / curStep + 1;
						if (count > maximumNumberOfTicks)
							break;
						if (count >= 2)
							tickLists.Add(new ContinuousTickList((double)axisStart, (double)bigStep,
									Decimal.ToInt32(count)));
					}
				}
			}
			return tickLists;
		}

		/// <summary>
		/// Candidate steps in the scale's numeric units, from finest to coarsest.
		/// </summary>
		private static readonly double[] PercentageSteps = { 0.01, 0.05, 0.1, 0.2, 0.5, 1 };

		/// <summary>
		/// Generates tick lists for percentages.
		/// </summary>
		/// <param name="tickRange">The tick range.</param>
		/// <param name="maximumNumberOfTicks">The maximum number of ticks.</param>
		/// <returns>A list of tick lists.</returns>
		private static IList<ContinuousTickList> GetPercentTickLists(Range tickRange, int maximumNumberOfTicks)
		{
			// This method adds the empty list and the single-value list itself, without calling
			// AddBasicRangeTickModels.
			List<ContinuousTickList> tickLists = new List<ContinuousTickList>();
			tickLists.Add(new ContinuousTickList()); // no ticks

			if (FloatingPoint.AlmostEqual(tickRange.Low, tickRange.High))
			{
				tickLists.Add(new ContinuousTickList(tickRange.Low));
				return tickLists;
			}
			if (FloatingPoint.Less(tickRange.Low, tickRange.High))
			{
				if (maximumNumberOfTicks > 0)
				{
					// Every step whose tick count lies between 1 and the limit is added; there is
					// no early stop. Example: range 0..1 with limit 10: steps 0.01, 0.05 and 0.1
					// give 101, 21 and 11 ticks and are skipped, while 0.2, 0.5 and 1 add lists of
					// 6, 3 and 2 ticks.
					int count = PercentageSteps.Length;
					for (int i = 0; i < count; i++)
					{
						double step = PercentageSteps[i];
						double axisStart = AxisStart(tickRange.Low, step);
						int tickCount = (int)Math.Round((AxisEnd(tickRange.High, step) - axisStart) / step) + 1;
						if (tickCount > 0 && tickCount <= maximumNumberOfTicks)
							tickLists.Add(new ContinuousTickList(axisStart, step, tickCount));
					}
				}
			}
			return tickLists;
		}

		/// <summary>
		/// Label ticks over an ordered list of strings, where each tick's position is the index of
		/// its value.
		/// </summary>
		private static IList<ContinuousTickList> GetStringTickLists(IIndexable<String> values, int maximumNumberOfTicks)
		{
			List<ContinuousTickList> tickLists = new List<ContinuousTickList>();
			tickLists.Add(new ContinuousTickList());
			// Candidate label counts. Apart from 2, 4 and 6, each is one more than a power of two.
			int[] tickCount = { 2, 3, 4, 5, 6, 9, 17, 33, 65, 129 };
			if (values.Count == 0)
				return tickLists;
			// Candidate counts above the number of values, or above the limit, are skipped. A
			// final list with every value is added only when all values fit under the limit, so it
			// can repeat a candidate count.
			int max = Math.Min(values.Count, maximumNumberOfTicks);
			for (int i = 0; i < tickCount.Length && tickCount[i] <= max; i++)
				tickLists.Add(GenerateStringTickList(values, tickCount[i]));
			if (values.Count <= maximumNumberOfTicks)
				tickLists.Add(GenerateStringTickList(values, values.Count));
			return tickLists;
		}

		/// <summary>
		/// A single tick goes at index 0. Otherwise labels are spread evenly over the indexes, with
		/// the index as the position and the string at that index as the label.
		/// </summary>
		private static ContinuousTickList GenerateStringTickList(IIndexable<String> values, Int32 numberOfTicks)
		{
			List<ContinuousTickList.Tick> ticks = new List<ContinuousTickList.Tick>();
			if (numberOfTicks == 1)
				ticks.Add(new ContinuousTickList.Tick(0, values[0]));
			else
			{
				// step is the fractional gap between labels, and positions accumulate and round
				// half away from zero. Example: 10 values and 4 ticks give step 2.5 and indexes 0,
				// 3, 5 and 8; the next position, 10, is past the end.
				double step = (double)values.Count / (double)numberOfTicks;
				double nextLabelPos = 0;
				int index = (int)nextLabelPos;
				// rounding to avoid accumulated floating point error
				while (index < values.Count)
				{
					ticks.Add(new ContinuousTickList.Tick(
						index,
						values[index]));
					nextLabelPos += step;
					index = (int)Math.Round(nextLabelPos, MidpointRounding.AwayFromZero);
				}
			}
			return new ContinuousTickList(ticks);
		}

		/// <summary>
		/// The argument is a log10 position, and factor is 10 raised to its fractional part,
		/// rounded. Example: 2.3 gives 10^0.3 ≈ 1.995, so factor is 2.
		/// </summary>
		private static ContinuousTickList.Tick GetLog10Tick(Double value)
		{
			int factor = (int)Math.Round(Math.Pow(10, value - Math.Floor(value)));
			return GetLog10Tick(value, factor);
		}

		/// <summary>
		/// The position is value plus log10(factor), and the label is 10^floor(value) times factor.
		/// For value 2 and factor 4, that gives position about 2.602 and label 400.
		/// </summary>
		private static ContinuousTickList.Tick GetLog10Tick(Double value, Int32 factor)
		{
			int floorValue = (int)Math.Floor(value);
			return new ContinuousTickList.Tick(value + Math.Log10(factor), Math.Pow(10, floorValue) * factor);
		}

		/// <summary>
		/// One tick every step decades, each labelled with a power of ten. end itself is excluded
		/// by the strict comparison.
		/// </summary>
		private static List<ContinuousTickList.Tick> GetLog10TickList(Double start, Double step, Double end)
		{
			List<ContinuousTickList.Tick> ticks = new List<ContinuousTickList.Tick>();
			for (Double tick = start; tick < end; tick += step)
				ticks.Add(GetLog10Tick(tick, 1));
			return ticks;
		}

		/// <summary>
		/// For each whole decade from start, one tick per factor. With start 0 and factors 1 and 4,
		/// labels run 1, 4, 10, 40, 100, 400 and so on, stopping before end.
		/// </summary>
		private static List<ContinuousTickList.Tick> GetLog10TickList(Double start, Int32[] factors, Double end)
		{
			List<ContinuousTickList.Tick> ticks = new List<ContinuousTickList.Tick>();
			for (Double tick = start; tick < end; tick++)
				foreach (int factor in factors)
					ticks.Add(GetLog10Tick(tick, factor));
			return ticks;
		}

		private static IList<ContinuousTickList> GetLog10TickLists(ContinuousRowMapper rowMapper, int maximumNumberOfTicks)
		{
			List<ContinuousTickList> tickLists = new List<ContinuousTickList>();
			tickLists.Add(new ContinuousTickList()); // no ticks

			// low and high are log10 values taken from the mapper's transformed range, not from
			// numericScaleRange.
			double low = rowMapper.NumericRange.Low;
			double high = rowMapper.NumericRange.High;

			// A range reaching beyond 200 decades in either direction produces only the empty
			// list.
			if (low < -200 || high > 200)
				return tickLists;

			if (FloatingPoint.AlmostEqual(low, high))
			{
				tickLists.Add(new ContinuousTickList(GetLog10Tick(low)));
				// only those ticks
				return tickLists;
			}
			if (rowMapper.NumericRange.IsEmptyRange)
				return tickLists;
			if (!FloatingPoint.Less(low, high))
				return tickLists;

			// Single-tick lists at the exact bounds are added first. Then the whole decades
			// enclosing the range are found, axisStart rounded down and axisEnd rounded up.
			tickLists.Add(new ContinuousTickList(GetLog10Tick(low)));
			tickLists.Add(new ContinuousTickList(GetLog10Tick(high)));
			List<ContinuousTickList.Tick> ticks = new List<ContinuousTickList.Tick>();
			double axisStart = RoundDown(low, 1);
			double axisEnd = RoundUp(high, 1);
			if (FloatingPoint.LessOrEqual(axisStart, high) && FloatingPoint.GreaterOrEqual(axisEnd, low))
			{
				ticks.Clear();
				ticks.Add(GetLog10Tick(axisStart, 1));
				ticks.Add(GetLog10Tick(axisEnd, 1));
				tickLists.Add(new ContinuousTickList(ticks));
				// Denser lists are added while they fit the limit. Each step adds one condition
				// and is described in words below. First comes every k decades when the span per
				// allowed tick exceeds 2, then every second decade and every decade. Last come
				// factors 1 and 4, and factors 1, 2, 4 and 6, within each decade. Example: low
				// 0.5, high 3.2 and limit 10 give decades 0 to 4, a span of 4. The k-decade list
				// is skipped because 0.4 is not above 2. The every-second, every-decade and
				// 1-and-4 lists (8 ticks) are added, and the four-factor list (16 ticks) is not.
				if (((axisEnd - axisStart) / maximumNumberOfTicks) > 2)
					tickLists.Add(new ContinuousTickList(GetLog10TickList(axisStart, (int)((axisEnd - axisStart) / maximumNumberOfTicks), axisEnd)));
				if ((axisEnd - axisStart) / 2 < maximumNumberOfTicks)
					tickLists.Add(new ContinuousTickList(GetLog10TickList(axisStart, 2, axisEnd)));
				if ((axisEnd - axisStart) < maximumNumberOfTicks)
					tickLists.Add(new ContinuousTickList(GetLog10TickList(axisStart, 1, axisEnd)));
				if ((axisEnd - axisStart) * 2 < maximumNumberOfTicks)
					tickLists.Add(new ContinuousTickList(GetLog10TickList(axisStart, new int[] { 1, 4 }, axisEnd)));
				if ((axisEnd - axisStart) * 4 < maximumNumberOfTicks)
					tickLists.Add(new ContinuousTickList(GetLog10TickList(axisStart, new int[] { 1, 2, 4, 6 }, axisEnd)));
			}
			// When the range covers less than one decade, float ticks over the untransformed range
			// are reused. Each tick is placed at log10 of its value and labelled with the raw
			// value.
			if (high - low < 1)
			{
				//Show the float ticks
				foreach (ContinuousTickList tickList in GetFloatTickLists(rowMapper.RawNumericRange, maximumNumberOfTicks))
				{
					ticks.Clear();
					foreach (ContinuousTickList.Tick t in tickList.Ticks)
						ticks.Add(new ContinuousTickList.Tick(Math.Log10(t.Value), t.Value));
					tickLists.Add(new ContinuousTickList(ticks));
				}
			}

			return tickLists;
		}

		#endregion

		#region Utility methods

		/// <summary>
		/// Smallest power of ten at or above v, computed in double: 7 gives 10, 100 gives 100, 101
		/// gives 1000.
		/// </summary>
		internal static long Magnitude(long v)
		{
			return (long)Math.Round(Math.Pow(10.0, Math.Ceiling(Math.Log10((double)v))));
		}

		internal static ulong Magnitude(ulong v)
		{
			return (ulong)Math.Round(Math.Pow(10.0, Math.Ceiling(Math.Log10((double)v))));
		}

		internal static decimal Magnitude(decimal v)
		{
			return (decimal)Math.Round(Math.Pow(10.0, Math.Ceiling(Math.Log10((double)v))));
		}

		/// <summary>
		/// Same rule for double, except an infinite result is replaced by 1e300 so later arithmetic
		/// stays finite.
		/// </summary>
		internal static double Magnitude(double v)
		{
			double result = Math.Pow(10.0, Math.Ceiling(Math.Log10(v)));
			if (Double.IsInfinity(result))
				return 1e300;
			return result;
		}

		/// <summary>
		/// Rounds toward negative infinity to a multiple of step. A negative value is mirrored
		/// through RoundUp of its negation. long.MinValue cannot be negated, so it is halved along
		/// with the step and the result doubled. Example: RoundDown(-7, 5) = -RoundUp(7, 5) = -10.
		/// </summary>
		internal static long RoundDown(long v, long step)
		{
			if (step == 1)
				return v;
			if (v < 0)
			{
				if (v == long.MinValue)
					return -2 * RoundUp(-(v / 2), step / 2);
				return -RoundUp(-v, step);
			}
			return v - (v % step);
		}

		/// <summary>
		/// Rounds toward positive infinity. Example: RoundUp(7, 5) has remainder 2, giving 7 - 2 +
		/// 5 = 10. RoundUp(-7, 5) = -RoundDown(7, 5) = -5.
		/// </summary>
		internal static long RoundUp(long v, long step)
		{
			if (step == 1)
				return v;
			if (v < 0)
			{
				if (v == long.MinValue)
					return -2 * (RoundDown(-(v / 2), step / 2));
				return -RoundDown(-v, step);
			}
			long rem = v % step;
			if (rem == 0)
				return v;
			return v - rem + step;
		}

		/// <summary>
		/// The decimal versions return v unchanged for any step of 1 or less, not only for 1, so
		/// fractional steps do no rounding here.
		/// </summary>
		internal static decimal RoundDown(decimal v, decimal step)
		{
			if (step <= 1)
				return v;
			if (v < 0)
				if (v == decimal.MinValue)
					return -2 * RoundUp(-(v / 2), step / 2);
				else
					return -RoundUp(-v, step);
			return v - (v % step);
		}

		internal static decimal RoundUp(decimal v, decimal step)
		{
			if (step <= 1)
				return v;
			if (v < 0)
				if (v == decimal.MinValue)
					return -2 * RoundDown(-(v / 2), step / 2);
				else
					return -RoundDown(-v, step);
			decimal rem = v % step;
			if (rem == 0)
				return v;
			return v - rem + step;
		}

		/// <summary>
		/// If step times the ceiling overflows to infinity, v is returned unrounded instead.
		/// </summary>
		internal static double RoundUp(double v, double step)
		{
			double result = step * FloatingPoint.Ceiling(v / step);
			if (Double.IsInfinity(result))
				return v;
			return result;
		}

		internal static double RoundDown(double v, double step)
		{
			double result = step * FloatingPoint.Floor(v / step);
			if (Double.IsInfinity(result))
				return v;
			return result;
		}

		/// <summary>
		/// Largest step size the tick search may use. When zero is in the range, it is the power of
		/// ten above the larger absolute bound, cut to a fifth or a half when that still covers the
		/// bound. Otherwise it is the power of ten above the width, cut when two such steps from
		/// the rounded-down min reach max. The 10-or-more guards stop integer division from making
		/// a zero step.
		/// </summary>
		internal static long UpperStepLimit(long min, long max)
		{
			long upperStepLimit = 0;
			if (min <= 0 && max >= 0)
			{
				// zero is in the range, so for better looking axis around zero
				// use magnitude of the larger value as the upper step limit.
				ulong maxAbs = (UInt64)Math.Max(-min, max);
				ulong upperStepLimit2 = Magnitude(maxAbs);
				if (upperStepLimit2 >= 10)
				{
					if (upperStepLimit2 / 5 >= maxAbs)
						upperStepLimit2 = upperStepLimit2 / 5;
					else if (upperStepLimit2 / 2 >= maxAbs)
						upperStepLimit2 = upperStepLimit2 / 2;
				}
				upperStepLimit = (long)upperStepLimit2;
			}
			else
			{
				upperStepLimit = Magnitude(max - min);
				if (upperStepLimit >= 10)
				{
					long step = upperStepLimit / 5;
					if (RoundDown(min, step) + step + step >= max)
						upperStepLimit = step;
					else
					{
						step = upperStepLimit / 2;
						if (RoundDown(min, step) + step + step >= max)
							upperStepLimit = step;
					}
				}
			}

			return upperStepLimit;
		}

		/// <summary>
		/// Example: for 0..40, magnitude is 100, and 100/5 = 20 is below 40 while 50 is not, so the
		/// limit is 50. For 103..118, the width 15 gives 100. Step 20 rounds 103 down to 100, and
		/// 100 + 40 = 140 reaches 118, so the limit is 20.
		/// </summary>
		internal static double UpperStepLimit(double min, double max)
		{
			double upperStepLimit = 0.0;
			if (min <= 0.0 && max >= 0.0)
			{
				// zero is in the range, so for better looking axis around zero
				// use magnitude of the larger value as the upper step limit.
				double maxAbs = Math.Max(-min, max);
				upperStepLimit = Magnitude(maxAbs);
				if (upperStepLimit / 5 >= maxAbs)
					upperStepLimit = upperStepLimit / 5;
				else if (upperStepLimit / 2 >= maxAbs)
					upperStepLimit = upperStepLimit / 2;
			}
			else
			{
				upperStepLimit = Magnitude(max - min);
				double step = upperStepLimit / 5;
				if (RoundDown(min, step) + step + step >= max)
					upperStepLimit = step;
				else
				{
					step = upperStepLimit / 2;
					if (RoundDown(min, step) + step + step >= max)
						upperStepLimit = step;
				}
			}

			return upperStepLimit;
		}

		/// <summary>
		/// Decimal form of the double version, with the same cases and the same cutting rule.
		/// </summary>
		internal static decimal UpperStepLimit(decimal min, decimal max)
		{
			decimal upperStepLimit = 0;
			if (min <= 0 && max >= 0)
			{
				// zero is in the range, so for better looking axis around zero
				// use magnitude of the larger value as the upper step limit.
				decimal maxAbs = Math.Max(-min, max);
				upperStepLimit = Magnitude(maxAbs);
				if (upperStepLimit / 5 >= maxAbs)
					upperStepLimit = upperStepLimit / 5;
				else if (upperStepLimit / 2 >= maxAbs)
					upperStepLimit = upperStepLimit / 2;
			}
			else
			{
				upperStepLimit = Magnitude(max - min);
				decimal step = upperStepLimit / 5;
				if (RoundDown(min, step) + step + step >= max)
					upperStepLimit = step;
				else
				{
					step = upperStepLimit / 2;
					if (RoundDown(min, step) + step + step >= max)
						upperStepLimit = step;
				}
			}

			return upperStepLimit;
		}

		/// <summary>
		/// min is first rounded up to a whole millisecond, then up to the step boundary. If that
		/// boundary is not before max, the adjusted min is returned instead.
		/// </summary>
		internal static DateTime AxisStart(DateTime min, DateTime max, int step, long unit)
		{
			if (min.Ticks % TimeSpan.TicksPerMillisecond != 0)
			{
				min = min.AddTicks(-(min.Ticks % TimeSpan.TicksPerMillisecond));
				min = min.AddMilliseconds(1);
			}
			DateTime start = RoundUpDateTime(min, step, unit);
			return start < max ? start : min;
		}

		/// <summary>
		/// max is truncated to a whole millisecond and rounded down to the step boundary. If that
		/// boundary is not after min, the truncated max is returned instead.
		/// </summary>
		internal static DateTime AxisEnd(DateTime min, DateTime max, int step, long unit)
		{
			max = max.AddTicks(-(max.Ticks % TimeSpan.TicksPerMillisecond));
			DateTime end = RoundDownDateTime(max, step, unit);
			return end > min ? end : max;
		}

		/// <summary>
		/// The TimeSpan versions apply the same fallbacks, without any millisecond pre-rounding.
		/// </summary>
		internal static TimeSpan AxisStart(TimeSpan min, TimeSpan max, int step, long unit)
		{
			TimeSpan start = RoundUpTimeSpan(min, step, unit);
			return start < max ? start : min;
		}

		internal static TimeSpan AxisEnd(TimeSpan min, TimeSpan max, int step, long unit)
		{
			TimeSpan end = RoundDownTimeSpan(max, step, unit);
			return end > min ? end : max;
		}

		/// <summary>
		/// The numeric axis bounds round outward: the start rounds down and the end rounds up.
		/// </summary>
		internal static long AxisStart(long min, long step)
		{
			return RoundDown(min, step);
		}

		internal static long AxisEnd(long max, long step)
		{
			return RoundUp(max, step);
		}

		internal static decimal AxisStart(decimal min, decimal step)
		{
			return RoundDown(min, step);
		}

		internal static decimal AxisEnd(decimal max, decimal step)
		{
			return RoundUp(max, step);
		}

		internal static double AxisStart(double min, double step)
		{
			return RoundDown(min, step);
		}

		internal static double AxisEnd(double max, double step)
		{
			return RoundUp(max, step);
		}

		/// <summary>
		/// Each field finer than the unit is cleared, and the field of the unit itself is aligned
		/// to a multiple of step. The unit is found by comparing ticksPerUnit with the table
		/// values. Day, month and year units clear finer fields but do no step alignment. Example:
		/// 14:37:12.250 with a 5-minute step clears milliseconds and seconds, then 37 % 5 = 2 gives
		/// 14:35.
		/// </summary>
		internal static DateTime RoundDownDateTime(DateTime dt, int step, long ticksPerUnit)
		{
			// rounding increases when precision increases.
			if (ticksPerUnit > 10000) // ms
			{
				if (dt.Millisecond != 0)
					dt = dt.AddMilliseconds(-dt.Millisecond);
			}
			else
			{
				if (step > 1)
					dt = dt.AddMilliseconds(-(dt.Millisecond % step));
				return dt;
			}

			if (ticksPerUnit > 10000000) // s
			{
				if (dt.Second != 0)
					dt = dt.AddSeconds(-dt.Second);
			}
			else
			{
				if (step > 1)
					dt = dt.AddSeconds(-(dt.Second % step));
				return dt;
			}

			if (ticksPerUnit > 600000000) // m
			{
				if (dt.Minute != 0)
					dt = dt.AddMinutes(-dt.Minute);
			}
			else
			{
				if (step > 1)
					dt = dt.AddMinutes(-(dt.Minute % step));
				return dt;
			}

			if (ticksPerUnit > 36000000000) // h
			{
				if (dt.Hour != 0)
					dt = dt.AddHours(-dt.Hour);
			}
			else
			{
				if (step > 1)
					dt = dt.AddHours(-(dt.Hour % step));
				return dt;
			}

			if (ticksPerUnit > 864000000000) // d
			{
				if (dt.Day != 1)
					dt = dt.AddDays(1 - dt.Day);
			}
			else
				return dt;

			if (ticksPerUnit > 25920000000000) // month
			{
				if (dt.Month != 1)
					dt = dt.AddMonths(1 - dt.Month);
			}
			else
				return dt;

			// Years or more.
			return dt;
		}

		/// <summary>
		/// Like RoundDownDateTime, except that clearing a non-zero finer field carries one into the
		/// next coarser field. Example: 14:37:12.250 with a 5-minute step becomes 14:37:13, then
		/// 14:38:00, and 38 % 5 = 3 adds 2 minutes, giving 14:40.
		/// </summary>
		internal static DateTime RoundUpDateTime(DateTime dt, int step, long ticksPerUnit)
		{
			// rounding increases when precision increases.
			if (ticksPerUnit > 10000) // ms
			{
				if (dt.Millisecond != 0)
				{
					dt = dt.AddMilliseconds(-dt.Millisecond);
					dt = dt.AddSeconds(1);
				}
			}
			else
			{
				if (step > 1 && dt.Millisecond % step != 0)
					dt = dt.AddMilliseconds(step - (dt.Millisecond % step));
				return dt;
			}

			if (ticksPerUnit > 10000000) // s
			{
				if (dt.Second != 0)
				{
					dt = dt.AddSeconds(-dt.Second);
					dt = dt.AddMinutes(1);
				}
			}
			else
			{
				if (step > 1 && dt.Second % step != 0)
					dt = dt.AddSeconds(step - (dt.Second % step));
				return dt;
			}

			if (ticksPerUnit > 600000000) // m
			{
				if (dt.Minute != 0)
				{
					dt = dt.AddMinutes(-dt.Minute);
					dt = dt.AddHours(1);
				}
			}
			else
			{
				if (step > 1 && dt.Minute % step != 0)
					dt = dt.AddMinutes(step - (dt.Minute % step));
				return dt;
			}

			if (ticksPerUnit > 36000000000) // h
			{
				if (dt.Hour != 0)
				{
					dt = dt.AddHours(-dt.Hour);
					dt = dt.AddDays(1);
				}
			}
			else
			{
				if (step > 1 && dt.Hour % step != 0)
					dt = dt.AddHours(step - (dt.Hour % step));
				return dt;
			}

			if (ticksPerUnit > 864000000000) // d
			{
				if (dt.Day != 1)
				{
					dt = dt.AddDays(1 - dt.Day);
					dt = dt.AddMonths(1);
				}
			}
			else
				return dt;

			if (ticksPerUnit > 25920000000000) // month
			{
				if (dt.Month != 1)
				{
					dt = dt.AddMonths(1 - dt.Month);
					dt = dt.AddYears(1);
				}
			}
			else
				return dt;

			// Years or more.
			return dt;
		}

		internal static TimeSpan RoundDownTimeSpan(TimeSpan ts, int step, long ticksPerUnit)
		{
			// ticks is the step length. The product is computed in decimal so it cannot overflow,
			// and a result below Int64.MinValue falls back to ts.
			long ticks = ticksPerUnit * step;

			if ((ts.Ticks % ticks) == 0)
				return ts;

			// Integer division truncates toward zero, so negative values subtract one more step.
			// Example: -25 with step 10 gives -2 - 1 = -3, which is -30.
			decimal result = ((decimal)(ts.Ticks / ticks) - (ts.Ticks < 0 ? 1 : 0)) * ticks;
			return result < Int64.MinValue ? ts : new TimeSpan((long)result);
		}

		internal static TimeSpan RoundUpTimeSpan(TimeSpan ts, int step, long ticksPerUnit)
		{
			long ticks = ticksPerUnit * step;

			if ((ts.Ticks % ticks) == 0)
				return ts;

			// Positive values add one step, while truncation already rounds negatives up. Example:
			// -25 with step 10 gives -2, which is -20.
			decimal result = ((decimal)(ts.Ticks / ticks) + (ts.Ticks < 0 ? 0 : 1)) * ticks;
			return result > Int64.MaxValue ? ts : new TimeSpan((long)result);
		}

		/// <summary>
		/// Determines whether to create the major and minor line ticks.
		/// </summary>
		/// <param name="tickRange">The tick range.</param>
		/// <param name="tickLists">The tick lists.</param>
		/// <returns>true if it was able to create the major and minor tick lines.</returns>
		internal static Boolean AddBasicRangeTickModels(Range tickRange, ref List<ContinuousTickList> tickLists)
		{
			// Every caller's result begins with this empty list. False tells the caller to return
			// only what is here: bounds that are infinite or NaN, an empty range, or low not below
			// high. Nearly equal bounds also return false, after adding a single-value list.
			tickLists.Add(new ContinuousTickList()); // no ticks

			if (Double.IsInfinity(tickRange.Low) || Double.IsInfinity(tickRange.High) || Double.IsNaN(tickRange.Low) || Double.IsNaN(tickRange.High))
			{
				return false;
			}

			if (FloatingPoint.AlmostEqual(tickRange.Low, tickRange.High))
			{
				tickLists.Add(new ContinuousTickList(tickRange.Low));
				return false;
			}
			if (tickRange.IsEmptyRange)
				return false;
			if (!FloatingPoint.Less(tickRange.Low, tickRange.High))
				return false;
			return true;
		}

		#endregion
	}
}
