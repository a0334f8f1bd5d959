using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A date/time axis offers its ticks from <see cref="ContinuousTickModel"/>: one tick list per
	/// unit and step that fits, each starting on a multiple of its step.
	/// </summary>
	public class TickModelTests
	{
		private static readonly DateTime Day = new DateTime(2024, 3, 1);

		/// <summary>
		/// The ticks of the five-minute list offered for a date/time axis from low to high.
		/// </summary>
		private static List<DateTime> FiveMinuteTicks(DateTime low, DateTime high)
		{
			DataType.TryConvertToNumeric(low, out double lowValue);
			DataType.TryConvertToNumeric(high, out double highValue);
			MethodInfo getDateTimeTickLists = typeof(ContinuousTickModel).GetMethod("GetDateTimeTickLists", BindingFlags.NonPublic | BindingFlags.Static);
			var tickLists = (IList<ContinuousTickList>)getDateTimeTickLists.Invoke(null, new object[] { new Elteno.Dxp.Data.Range(lowValue, highValue), 12 });

			List<DateTime> ticks = tickLists
				.Select(list => list.Ticks.Select(tick => new DateTime((long)tick.Value)).ToList())
				.Single(list => list.Count > 1 && list[1] - list[0] == TimeSpan.FromMinutes(5));
			return ticks;
		}

		[Fact]
		public void DateTimeTicksStartOnAMultipleOfTheirStep()
		{
			// A range from 10:03 gets five-minute ticks at 10:05, 10:10, ..., not at 10:03, 10:08.
			List<DateTime> ticks = FiveMinuteTicks(Day.AddHours(10).AddMinutes(3), Day.AddHours(10).AddMinutes(58));
			Assert.Equal(Day.AddHours(10).AddMinutes(5), ticks.First());
			Assert.Equal(Day.AddHours(10).AddMinutes(55), ticks.Last());

			// A range that starts on a step keeps its first tick there.
			ticks = FiveMinuteTicks(Day.AddHours(10), Day.AddHours(10).AddMinutes(55));
			Assert.Equal(Day.AddHours(10), ticks.First());
			Assert.Equal(12, ticks.Count);
		}
	}
}
