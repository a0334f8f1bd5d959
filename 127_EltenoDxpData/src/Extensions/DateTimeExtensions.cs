/*
 * Computes ISO 8601 week numbers and week-based years, where weeks start on Monday and week 1 is
 * the week holding the year's first Thursday.
 */
using System;
namespace Elteno.Dxp.Data.Extensions
{
	internal static class DateTimeExtensions
	{
		public static int GetIsoYear(this DateTime date)
		{
			if (date.Month == 1 && date.GetIsoWeek() >= 52)
			{
				return date.Year - 1;
			}
			if (date.Month == 12 && date.GetIsoWeek() <= 1)
			{
				return date.Year + 1;
			}
			return date.Year;
		}
		public static int GetIsoWeek(this DateTime date)
		{
			int weekNumber = date.GetWeekNumber();
			if (weekNumber < 1)
			{
				return (date.Year - 1).GetWeeksInYear();
			}
			if (weekNumber > date.Year.GetWeeksInYear())
			{
				return 1;
			}
			return weekNumber;
		}
		public static DateTime GetFirstDayOfIsoYear(this DateTime date)
		{
			if (date.Month == 12 && date.GetIsoWeek() == 1)
			{
				return date.Date.ToMonday();
			}
			DateTime dateTime = ((date.DayOfYear <= 4) ? date.Date : new DateTime(date.Year, 1, 4)).ToMonday();
			while (dateTime.GetIsoWeek() != 1)
			{
				dateTime -= TimeSpan.FromDays(7.0);
			}
			return dateTime;
		}
		public static DateTime GetNextIsoYear(this DateTime date)
		{
			// Adding 371 days (53 weeks) keeps the weekday; if that lands after 4 January, one
			// week is taken back off.
			date += TimeSpan.FromDays(371.0);
			if (date.DayOfYear > 4)
			{
				return date - TimeSpan.FromDays(7.0);
			}
			return date;
		}
		private static DateTime ToMonday(this DateTime x)
		{
			// Steps back ISO weekday minus one days, so a Monday stays put and a Sunday moves back
			// six days.
			return x - TimeSpan.FromDays((double)(x.DayOfWeek.GetWeekday() - 1));
		}
		private static int GetWeekday(this DayOfWeek dayOfWeek)
		{
			if (dayOfWeek != DayOfWeek.Sunday)
			{
				return (int)dayOfWeek;
			}
			return 7;
		}
		private static int GetWeekNumber(this DateTime date)
		{
			// A Thursday on day 1 gives (1 - 4 + 10) / 7 = 1. A Sunday on day 1 gives (1 - 7 + 10)
			// / 7 = 0, which GetIsoWeek maps to the previous year's last week.
			return (date.DayOfYear - date.DayOfWeek.GetWeekday() + 10) / 7;
		}
		private static int GetWeeksInYear(this int year)
		{
			// The lambda gives the weekday (0 = Sunday) of 31 December of year y. A year has 53
			// weeks when it ends on a Thursday, or when the year before ended on a Wednesday.
			if (((Func<int, int>)((int y) => (y + y / 4 - y / 100 + y / 400) % 7))(year) == 4 || ((Func<int, int>)((int y) => (y + y / 4 - y / 100 + y / 400) % 7))(year - 1) == 3)
			{
				return 53;
			}
			return 52;
		}
	}
}
