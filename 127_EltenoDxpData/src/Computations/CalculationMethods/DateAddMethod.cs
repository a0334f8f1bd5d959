/*
 * Adds a number of calendar or clock units to a Date, Time or DateTime value and returns the
 * input's type. The first argument is the unit in long or short form (year/yy, quarter/qq,
 * month/mm, day/dd, week/wk, hour/hh, minute/mi, second/ss, millisecond/ms), the second is the
 * Real amount and the third is the date. Units that do not fit the result type, unknown units and
 * results outside DateTime's range all give null.
 */
using System;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class DateAddMethod : RowMethod<DateTime>
	{
		private readonly DataType inputType;
		public DateAddMethod(DataType dataType) : base("DateAdd", "Elteno", dataType, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.Real, dataType))
		{
			inputType = dataType;
		}
		public override string DisplayName => Properties.Resources.DateAddMethod_DisplayName;
		public override string Description => Properties.Resources.DateAddMethod_Description;
		public override string Section => Sections.DateAndTimeFunctions;
		/// <summary>
		/// Appends the input type so each registration gets its own operator name.
		/// </summary>
		internal override string QueryOperatorName => Name + "$3$" + inputType?.ToString();
		protected override sealed void CalculateRowValueCore(DataValue[] arguments, DataValue<DateTime> result)
		{
			string unit = ((DataValue<string>)arguments[0]).ValidValue;
			// The Real amount is cast to int, truncating toward zero, so 2.9 adds 2 units and -1.5
			// subtracts 1.
			int amount = (int)((DataValue<double>)arguments[1]).ValidValue;
			DateTime date = ((DataValue<DateTime>)arguments[2]).ValidValue;
			DataType resultType = base.ResultType;
			try
			{
				// Units are matched case-sensitively. Calendar units have no meaning for a Time
				// result and give null there.
				if (unit == "year" || unit == "yy")
				{
					if (resultType == DataType.Time)
					{
						result.SetNullValue();
					}
					else
					{
						result.ValidValue = date.AddYears(amount);
					}
					return;
				}
				if (unit == "quarter" || unit == "qq")
				{
					if (resultType == DataType.Time)
					{
						result.SetNullValue();
					}
					else
					{
						result.ValidValue = date.AddMonths(3 * amount);
					}
					return;
				}
				if (unit == "month" || unit == "mm")
				{
					if (resultType == DataType.Time)
					{
						result.SetNullValue();
					}
					else
					{
						result.ValidValue = date.AddMonths(amount);
					}
					return;
				}
				if (unit == "day" || unit == "dd")
				{
					if (resultType == DataType.Time)
					{
						result.SetNullValue();
					}
					else
					{
						result.ValidValue = date.AddDays(amount);
					}
					return;
				}
				if (unit == "week" || unit == "wk")
				{
					if (resultType == DataType.Time)
					{
						result.SetNullValue();
					}
					else
					{
						result.ValidValue = date.AddDays(7 * amount);
					}
					return;
				}
				// Clock units give null for a Date result.
				if (unit == "hour" || unit == "hh")
				{
					if (resultType == DataType.Date)
					{
						result.SetNullValue();
					}
					else if (resultType == DataType.Time)
					{
						// Time values here sit on DateTime.MinValue's date, so stepping backwards
						// would leave DateTime's range. Moving 100 days forward first leaves room,
						// and ToTime then drops the date again, so 01:00 minus 3 hours becomes
						// 22:00.
						result.ValidValue = ToTime(date.AddDays(100.0).AddHours(amount));
					}
					else
					{
						result.ValidValue = date.AddHours(amount);
					}
					return;
				}
				if (unit == "minute" || unit == "mi")
				{
					if (resultType == DataType.Date)
					{
						result.SetNullValue();
					}
					else if (resultType == DataType.Time)
					{
						result.ValidValue = ToTime(date.AddDays(100.0).AddMinutes(amount));
					}
					else
					{
						result.ValidValue = date.AddMinutes(amount);
					}
					return;
				}
				if (unit == "second" || unit == "ss")
				{
					if (resultType == DataType.Date)
					{
						result.SetNullValue();
					}
					else if (resultType == DataType.Time)
					{
						result.ValidValue = ToTime(date.AddDays(100.0).AddSeconds(amount));
					}
					else
					{
						result.ValidValue = date.AddSeconds(amount);
					}
					return;
				}
				if (unit == "millisecond" || unit == "ms")
				{
					if (resultType == DataType.Date)
					{
						result.SetNullValue();
					}
					else if (resultType == DataType.Time)
					{
						result.ValidValue = ToTime(date.AddDays(100.0).AddMilliseconds(amount));
					}
					else
					{
						result.ValidValue = date.AddMilliseconds(amount);
					}
				}
				else
				{
					result.SetNullValue();
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				// AddYears, AddMonths and the other Add calls throw ArgumentOutOfRangeException
				// when the result leaves DateTime's range, and that case becomes null.
				result.SetNullValue();
			}
		}
		/// <summary>
		/// Keeps the time of day to the millisecond and places it on DateTime.MinValue's date, the
		/// form Time results take.
		/// </summary>
		private static DateTime ToTime(DateTime time)
		{
			DateTime minValue = DateTime.MinValue;
			int year = minValue.Year;
			minValue = DateTime.MinValue;
			int month = minValue.Month;
			minValue = DateTime.MinValue;
			return new DateTime(year, month, minValue.Day, time.Hour, time.Minute, time.Second, time.Millisecond);
		}
	}
}
