using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// Values start at 1 and are persisted, so zero is not a valid level. The plain levels return
	/// one truncated component, for example the Hours of 5 days 3 hours is 3. The Total levels
	/// return the whole span in that unit. For 5 days, 3 hours, 3 minutes, 4 seconds and 6
	/// milliseconds, TotalMilliseconds is 5*86400000 + 3*3600000 + 3*60000 + 4006 = 443004006.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	internal enum TimeSpanConversionLevel
	{
		/// <summary>
		/// Converts to a numeric value indicating the number of days except the fractions of the last day.
		/// Number of days can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 5)
		/// (-5 days, -3 hours, -3 minutes, -4 seconds, -6 milliseconds ==> -5)
		/// (16 hours, 3 minutes, 5 seconds ==> 0)
		/// </summary>
		Days = 1,
		/// <summary>
		/// Converts to a numeric value indicating the number of hours except the fractions of the last hour.
		/// Number of hours can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 3)
		/// (-5 days, -3 hours, -3 minutes, -4 seconds, -6 milliseconds ==> -3)
		/// (5 days, 1 minutes, 3 seconds, 6 milliseconds ==> 0)
		/// </summary>
		Hours = 2,
		/// <summary>
		/// Converts to a numeric value indicating the number of minutes except the fractions of the last minute.
		/// Number of minutes can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 3)
		/// (5 days, 3 hours, 4 seconds, 3 milliseconds ==> 0)
		/// </summary>
		Minutes = 3,
		/// <summary>
		/// Converts to a numeric value indicating the number of seconds except the fractions of the last second.
		/// Number of seconds can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 4)
		/// (3 minutes, 4 seconds, 3 milliseconds ==> 4)
		/// (5 days, 3 seconds, 6 milliseconds ==> 0)
		/// </summary>
		Seconds = 4,
		/// <summary>
		/// Converts to a numeric value indicating the number of milliseconds except the fractions of the last
		/// millisecond.
		/// Number of milliseconds can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 6)
		/// (2 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 6)
		/// (1.0000005 seconds ==> 0)
		/// </summary>
		Milliseconds = 5,
		/// <summary>
		/// Converts to a numeric value indicating the total number of days including fractions except the fractions of the
		/// last millisecond.
		/// Number of days can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 5.1253472268519)
		/// (3 minutes, 4 seconds, 3 milliseconds ==> 0.00211805567129629)
		/// (3 seconds, 6 milliseconds ==> 0.0000347222220125)
		/// Note: Use of a {x-Total} level ensures the preservation of 'value being kept' for all layers.
		///       Therefore, use of this level is not recommended unless 'keeping value' is required.
		/// </summary>
		TotalDays = 6,
		/// <summary>
		/// Converts to a numeric value indicating the total number of hours including fractions except the fractions of
		/// the last millisecond.
		/// Number of hours can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 123.056944440497)
		/// (3 minutes, 4 seconds, 3 milliseconds ==> 0.0507500000077014)
		/// (3 seconds, 6 milliseconds ==> 0.000835000000450025)
		/// Note: Use of a {x-Total} level ensures the preservation of 'value being kept' for all layers.
		///       Therefore, use of this level is not recommended unless 'keeping value' is required.
		/// </summary>
		TotalHours = 7,
		/// <summary>
		/// Converts to a numeric value indicating the total number of hours including fractions except the fractions of
		/// the last millisecond.
		///  Number of minutes can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 7383.41666666651)
		/// (3 minutes, 4 seconds, 3 milliseconds ==> 3.05000000046208)
		/// (3 seconds, 6 milliseconds ==> 0.0500000000270015)
		/// Note: Use of a {x-Total} level ensures the preservation of 'value being kept' for all layers.
		///       Therefore, use of this level is not recommended unless 'keeping value' is required.
		/// </summary>
		TotalMinutes = 8,
		/// <summary>
		/// Converts to a numeric value indicating the total number of seconds including fractions except the fractions
		/// of the last millisecond.
		/// Number of seconds can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 443004.005999996)
		/// (3 minutes, 4 seconds, 3 milliseconds ==> 184.0030000172)
		/// (3 seconds, 6 milliseconds ==> 3.00600000001943)
		/// Note: Use of a {x-Total} level ensures the preservation of 'value being kept' for all layers.
		///       Therefore, use of this level is not recommended unless 'keeping value' is required.
		/// </summary>
		TotalSeconds = 9,
		/// <summary>
		/// Converts to a numeric value indicating the total number of milliseconds including fractions except the
		/// fractions of the last millisecond.
		/// Number of milliseconds can be positive or negative.
		/// (5 days, 3 hours, 3 minutes, 4 seconds, 6 milliseconds ==> 443004006)
		/// (3 minutes, 4 seconds, 3 milliseconds ==> 184003)
		/// (3 seconds, 6 milliseconds ==> 3006)
		/// </summary>
		TotalMilliseconds = 10
	}
}
