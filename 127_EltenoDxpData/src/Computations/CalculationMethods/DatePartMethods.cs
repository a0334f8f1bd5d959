/*
 * Defines the date, time and time-span functions of the calculation language. Most types fall into
 * three groups. DatePartBase subclasses extract one integer part of a date value. RowMethod
 * subclasses compute one result per row from TimeSpan or integer arguments. A further group
 * registers TimeSpan-building names and signatures but throws if asked to compute in managed code.
 * Each DatePartBase subclass has a private constructor and a static AddMethods that adds three
 * instances to the caller's list, one per input type Date, DateTime and Time. Week and YearAndWeek
 * supply their own part computer built from the current culture's calendar settings.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Minute part of a date value; no formatter is passed to DatePartBase, unlike Month and
	/// Quarter.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MinuteMethod : DatePartBase, IPublicMethod
	{
		private MinuteMethod(DataType inputType)
			: base("Minute", inputType, null, null)
		{
		}

		public string Description
		{
			get { return Resources.MinuteMethod_Description; }
		}

		public string DisplayName
		{
			get { return Resources.MinuteMethod_DisplayName; }
		}

		/// <summary>
		/// The constructor is private, so this is the only way instances are made. It appends one
		/// overload each for Date, DateTime and Time, and the caller owns the list.
		/// </summary>
		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new MinuteMethod(DataType.Date));
			dataMethods.Add(new MinuteMethod(DataType.DateTime));
			dataMethods.Add(new MinuteMethod(DataType.Time));
		}
	}

	/// <summary>
	/// Returns the minutes component of a TimeSpan, not its total: for 1 h 30 min 15 s the result
	/// is 30, while TotalMinutes gives 90.25.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class MinutesMethod : RowMethod<int>
	{
		/// <summary>
		/// Shares the name "Minutes" and its resource strings with TimeSpanFromMinutesMethod; the
		/// two are told apart only by their argument type, TimeSpan here and Integer there.
		/// </summary>
		public MinutesMethod()
			: base("Minutes", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.TimeSpan))
		{
		}

		public override string DisplayName
		{
			get { return Resources.MinutesMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.MinutesMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
		{
			// The direct cast depends on the declared single TimeSpan column argument; a value of
			// another type would throw InvalidCastException.
			var timeSpan = (DataValue<TimeSpan>)arguments[0];
			result.ValidValue = timeSpan.ValidValue.Minutes;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class MonthMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// Passes a MonthFormatter to the base, so this part gets its own formatting, whereas
		/// Minute, Second, Week and Year pass null.
		/// </summary>
		private MonthMethod(DataType inputType)
			: base("Month", inputType, new MonthFormatter(), null)
		{
		}

		public string Description
		{
			get { return Resources.MonthMethod_Description; }
		}

		public string DisplayName
		{
			get { return Resources.MonthMethod_DisplayName; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new MonthMethod(DataType.Date));
			dataMethods.Add(new MonthMethod(DataType.DateTime));
			dataMethods.Add(new MonthMethod(DataType.Time));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class QuarterMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// Quarter part, registered with a QuarterFormatter.
		/// </summary>
		private QuarterMethod(DataType inputType)
			: base("Quarter", inputType, new QuarterFormatter(), null)
		{
		}

		public string Description
		{
			get { return Resources.QuarterMethod_Description; }
		}

		public string DisplayName
		{
			get { return Resources.QuarterMethod_DisplayName; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new QuarterMethod(DataType.Date));
			dataMethods.Add(new QuarterMethod(DataType.DateTime));
			dataMethods.Add(new QuarterMethod(DataType.Time));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class SecondMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// Second part of a date value, with no formatter.
		/// </summary>
		private SecondMethod(DataType inputType)
			: base("Second", inputType, null, null)
		{
		}

		public string Description
		{
			get { return Resources.SecondMethod_Description; }
		}

		public string DisplayName
		{
			get { return Resources.SecondMethod_DisplayName; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new SecondMethod(DataType.Date));
			dataMethods.Add(new SecondMethod(DataType.DateTime));
			dataMethods.Add(new SecondMethod(DataType.Time));
		}
	}

	/// <summary>
	/// Returns the seconds component of a TimeSpan: for 2 min 5 s the result is 5, not 125.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SecondsMethod : RowMethod<int>
	{
		/// <summary>
		/// Shares the name "Seconds" and its resource strings with TimeSpanFromSecondsMethod, which
		/// takes an Integer instead of a TimeSpan.
		/// </summary>
		public SecondsMethod()
			: base("Seconds", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.TimeSpan))
		{
		}

		public override string DisplayName
		{
			get { return Resources.SecondsMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.SecondsMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<int> result)
		{
			var timeSpan = (DataValue<TimeSpan>)arguments[0];
			result.ValidValue = timeSpan.ValidValue.Seconds;
		}
	}

	/// <summary>
	/// Builds a Time value from four integers: hour, minute, second and millisecond. The result
	/// type is declared as DataType.Time rather than inferred.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TimeCreateMethod : RowMethod<DateTime>
	{
		public TimeCreateMethod()
			: base("Time", EltenoNamespace, DataType.Time, MethodProperties.RemoveNullValues, SpecifyArgumentTypes())
		{
		}

		public override string Description
		{
			get { return Resources.TimeMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.ConversionFunctions; }
		}

		public override string DisplayName
		{
			get { return Resources.TimeMethod_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
		{
			try
			{
				var hourArg = arguments[0] as DataValue<int>;
				var minuteArg = arguments[1] as DataValue<int>;
				var secondArg = arguments[2] as DataValue<int>;
				var millisecondArg = arguments[3] as DataValue<int>;

				// The date part is pinned to DateTime.MinValue's day, so results differ only in
				// their time of day.
				var minDate = DateTime.MinValue;
				result.ValidValue = new DateTime(minDate.Year, minDate.Month, minDate.Day, hourArg.ValidValue, minuteArg.ValidValue,
				                                 secondArg.ValidValue, millisecondArg.ValidValue);
			}
			catch (ArgumentException)
			{
				// Out-of-range parts make the DateTime constructor throw
				// ArgumentOutOfRangeException, which derives from ArgumentException. For example,
				// hour 24 or minute 60 produces a null result instead of an error.
				result.SetNullValue();
			}
		}

		private static ImmutableList<CalculationType> SpecifyArgumentTypes()
		{
			return CalculationType.Columns(DataType.Integer, DataType.Integer, DataType.Integer, DataType.Integer);
		}
	}

	/// <summary>
	/// Builds a TimeSpan from integer days, hours, minutes and seconds plus a real number of
	/// milliseconds, which may be fractional.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TimeSpanCreateMethod : RowMethod<TimeSpan>
	{
		public TimeSpanCreateMethod()
			: base("TimeSpan", EltenoNamespace, MethodProperties.RemoveNullValues, SpecifyArgumentTypes())
		{
		}

		public override string DisplayName
		{
			get { return Resources.TimeSpanMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.TimeSpanMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.ConversionFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
		{
			// The five-int TimeSpan constructor takes days, hours, minutes, seconds and
			// milliseconds. Milliseconds is passed as 0 here so that the fractional millisecond
			// argument can be added separately as ticks.
			long timeTick = new TimeSpan(((DataValue<int>)arguments[0]).ValidValue, ((DataValue<int>)arguments[1]).ValidValue,
			                             ((DataValue<int>)arguments[2]).ValidValue, ((DataValue<int>)arguments[3]).ValidValue, 0).Ticks;
			// One Millisecond = 10E+3 Tick.
			var fractionOfSeconds = (long)(10000 * ((DataValue<double>)arguments[4]).ValidValue);

			// Example: days 1 and hours, minutes and seconds 0 give 864,000,000,000 ticks;
			// milliseconds 1.5 adds 15,000, so the result is one day and 1.5 ms. The long cast
			// truncates toward zero, so fractions under a tick are dropped. No exception is caught
			// here, so an out-of-range total propagates to the caller.
			result.ValidValue = new TimeSpan(timeTick + fractionOfSeconds);
		}

		private static ImmutableList<CalculationType> SpecifyArgumentTypes()
		{
			return CalculationType.Columns(DataType.Integer, DataType.Integer, DataType.Integer, DataType.Integer, DataType.Real);
		}
	}

	/// <summary>
	/// Registers "Days" with one Integer argument and date/time UI strings; row calculation in this
	/// class always throws.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TimeSpanFromDaysMethod : RowMethod<TimeSpan>
	{
		public TimeSpanFromDaysMethod()
			: base("Days", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Integer))
		{
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		public override string DisplayName
		{
			get { return Resources.DaysMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.DaysMethod_Description; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
		{
			// Every call throws InvalidOperation, so this class serves only to declare the name,
			// signature and display strings.
			throw ExceptionHelper.InvalidOperation("Implemented in C++");
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TimeSpanFromHoursMethod : RowMethod<TimeSpan>
	{
		/// <summary>
		/// "Hours" from one Integer argument; like Days, CalculateRowValueCore always throws.
		/// </summary>
		public TimeSpanFromHoursMethod()
			: base("Hours", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Integer))
		{
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		public override string DisplayName
		{
			get { return Resources.HoursMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.HoursMethod_Description; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
		{
			throw ExceptionHelper.InvalidOperation("Implemented in C++");
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TimeSpanFromMillisecondsMethod : RowMethod<TimeSpan>
	{
		/// <summary>
		/// Unlike the other TimeSpanFrom methods, Milliseconds takes a Real argument, so fractional
		/// values are accepted by the signature.
		/// </summary>
		public TimeSpanFromMillisecondsMethod()
			: base("Milliseconds", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Real))
		{
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		public override string DisplayName
		{
			get { return Resources.MillisecondsMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.MillisecondsMethod_Description; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
		{
			throw ExceptionHelper.InvalidOperation("Implemented in C++");
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TimeSpanFromMinutesMethod : RowMethod<TimeSpan>
	{
		/// <summary>
		/// "Minutes" from an Integer; it reuses MinutesMethod's name and resource strings, and the
		/// argument type separates the two overloads.
		/// </summary>
		public TimeSpanFromMinutesMethod()
			: base("Minutes", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.Integer))
		{
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		public override string DisplayName
		{
			get { return Resources.MinutesMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.MinutesMethod_Description; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
		{
			throw ExceptionHelper.InvalidOperation("Implemented in C++");
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TimeSpanFromSecondsMethod : RowMethod<TimeSpan>
	{
		/// <summary>
		/// "Seconds" from an Integer; it reuses SecondsMethod's name and resource strings, and its
		/// row calculation always throws.
		/// </summary>
		public TimeSpanFromSecondsMethod()
			: base("Seconds", EltenoNamespace, MethodProperties.RemoveNullValues,
			       CalculationType.Columns(DataType.Integer))
		{
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		public override string DisplayName
		{
			get { return Resources.SecondsMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.SecondsMethod_Description; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<TimeSpan> result)
		{
			throw ExceptionHelper.InvalidOperation("Implemented in C++");
		}
	}

	/// <summary>
	/// Takes no arguments and uses MethodProperties.None instead of RemoveNullValues, since there
	/// are no inputs to be null.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TodayMethod : RowMethod<DateTime>
	{
		public TodayMethod()
			: base("Today", EltenoNamespace, DataType.Date, MethodProperties.None, ImmutableList<CalculationType>.Empty)
		{
		}

		public override string Description
		{
			get { return Resources.TodayMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		public override string DisplayName
		{
			get { return Resources.TodayMethod_DisplayName; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		/// <summary>
		/// Reports itself as constant, so callers may treat its value as the same for every row
		/// even though it reads the clock.
		/// </summary>
		internal override bool IsConstantCore()
		{
			return true;
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
		{
			// DateTime.Now is local time, and .Date zeroes the time of day. The clock is read on
			// each call, not when the method is constructed.
			result.ValidValue = DateTime.Now.Date;
		}
	}

	/// <summary>
	/// Fractional total days of a TimeSpan: 36 hours gives 1.5.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TotalDaysMethod : RowMethod<double>
	{
		public TotalDaysMethod()
			: base("TotalDays", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.TimeSpan))
		{
		}

		public override string DisplayName
		{
			get { return Resources.TotalDaysMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.TotalDaysMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
		{
			var timeSpan = (DataValue<TimeSpan>)arguments[0];
			result.ValidValue = timeSpan.ValidValue.TotalDays;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TotalHoursMethod : RowMethod<double>, IPublicMethod
	{
		public TotalHoursMethod()
			: base("TotalHours", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.TimeSpan))
		{
		}

		public override string DisplayName
		{
			get { return Resources.TotalHoursMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.TotalHoursMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
		{
			var timeSpan = (DataValue<TimeSpan>)arguments[0];
			// Fractional total hours: 90 minutes gives 1.5.
			result.ValidValue = timeSpan.ValidValue.TotalHours;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TotalMillisecondsMethod : RowMethod<double>, IPublicMethod
	{
		public TotalMillisecondsMethod()
			: base("TotalMilliseconds", EltenoNamespace, MethodProperties.RemoveNullValues,
				   CalculationType.Columns(DataType.TimeSpan))
		{
		}

		public override string DisplayName
		{
			get { return Resources.TotalMillisecondsMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.TotalMillisecondsMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
		{
			var timeSpan = (DataValue<TimeSpan>)arguments[0];
			// Fractional total milliseconds: 1.25 s gives 1250.
			result.ValidValue = timeSpan.ValidValue.TotalMilliseconds;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TotalMinutesMethod : RowMethod<double>
	{
		public TotalMinutesMethod()
			: base("TotalMinutes", EltenoNamespace, MethodProperties.RemoveNullValues,
				   CalculationType.Columns(DataType.TimeSpan))
		{
		}

		public override string DisplayName
		{
			get { return Resources.TotalMinutesMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.TotalMinutesMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
		{
			var timeSpan = (DataValue<TimeSpan>)arguments[0];
			// Fractional total minutes: 1 h 30 min 15 s gives 90.25, unlike MinutesMethod's 30.
			result.ValidValue = timeSpan.ValidValue.TotalMinutes;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class TotalSecondsMethod : RowMethod<double>, IPublicMethod
	{
		public TotalSecondsMethod()
			: base("TotalSeconds", EltenoNamespace, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.TimeSpan))
		{
		}

		public override string DisplayName
		{
			get { return Resources.TotalSecondsMethod_DisplayName; }
		}

		public override string Description
		{
			get { return Resources.TotalSecondsMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.DateAndTimeFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
		{
			var timeSpan = (DataValue<TimeSpan>)arguments[0];
			// Fractional total seconds: 2 min 5.5 s gives 125.5.
			result.ValidValue = timeSpan.ValidValue.TotalSeconds;
		}
	}

	/// <summary>
	/// Week-of-year part whose numbering follows the current culture's calendar, week rule and
	/// first day of week.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class WeekMethod : DatePartBase, IPublicMethod
	{
		private WeekMethod(DataType inputType)
			: base("Week", inputType, null, null)
		{
		}

		public string Description
		{
			get { return Resources.WeekMethod_Description; }
		}

		public string DisplayName
		{
			get { return Resources.WeekMethod_DisplayName; }
		}

		protected override Func<DateTime, int> CreateCoreComputer()
		{
			// Culture settings are read once when the computer is created and captured by the
			// lambda. A computer that already exists keeps the settings it was built with.
			var culture = Localization.CurrentCulture;
			var calendar = culture.Calendar;
			var calendarWeekRule = culture.DateTimeFormat.CalendarWeekRule;
			var firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;

			return validDate => calendar.GetWeekOfYear(validDate, calendarWeekRule, firstDayOfWeek);
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new WeekMethod(DataType.Date));
			dataMethods.Add(new WeekMethod(DataType.DateTime));
			dataMethods.Add(new WeekMethod(DataType.Time));
		}
	}

	/// <summary>
	/// Encodes year and week as one integer, year digits followed by a two-digit week, using the
	/// same culture-dependent week numbering as WeekMethod.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class YearAndWeekMethod : DatePartBase, IPublicMethod
	{
		private YearAndWeekMethod(DataType inputType)
			: base("YearAndWeek", inputType, null, null)
		{
		}

		public string Description
		{
			get { return Resources.YearAndWeekMethod_Description; }
		}

		public string DisplayName
		{
			get { return Resources.YearAndWeekMethod_DisplayName; }
		}

		protected override Func<DateTime, int> CreateCoreComputer()
		{
			var culture = Localization.CurrentCulture;
			var calendar = culture.Calendar;
			var calendarWeekRule = culture.DateTimeFormat.CalendarWeekRule;
			var firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;

			return validDate =>
			       {
			       	var weekOfYear = calendar.GetWeekOfYear(validDate, calendarWeekRule, firstDayOfWeek);
			       	// Padding keeps the week at two digits: week 7 of year 2021 becomes "07",
			       	// giving 202107 rather than 20217.
			       	var weekOfYearString = weekOfYear.ToString(culture).PadLeft(2, '0');

			       	var yearString = validDate.Year;
			       	// Early days of the year can fall in the previous year's last week. With
			       	// day-of-year 3 and week 53 in year 2021, the year becomes 2020 and the result
			       	// is 202053. This adjustment covers only the first seven days; late-year days
			       	// with a low week number keep their own year.
			       	if (validDate.DayOfYear < 8 && weekOfYear > 50)
			       	{
			       		yearString -= 1;
			       	}

			       	// With a year up to 9999 the concatenation has at most six digits, so it fits
			       	// in an int.
			       	return int.Parse(yearString.ToString(culture) + weekOfYearString, culture);
			       };
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new YearAndWeekMethod(DataType.Date));
			dataMethods.Add(new YearAndWeekMethod(DataType.DateTime));
			dataMethods.Add(new YearAndWeekMethod(DataType.Time));
		}
	}

	[DoNotUseOutsideAssembly]
	internal class YearMethod : DatePartBase, IPublicMethod
	{
		/// <summary>
		/// Year part of a date value, with no formatter; the part computation is left to
		/// DatePartBase.
		/// </summary>
		private YearMethod(DataType inputType)
			: base("Year", inputType, null, null)
		{
		}

		public string Description
		{
			get { return Resources.YearMethod_Description; }
		}

		public string DisplayName
		{
			get { return Resources.YearMethod_DisplayName; }
		}

		public static void AddMethods(List<DataMethod> dataMethods)
		{
			dataMethods.Add(new YearMethod(DataType.Date));
			dataMethods.Add(new YearMethod(DataType.DateTime));
			dataMethods.Add(new YearMethod(DataType.Time));
		}
	}
}
