/*
 * Maps a time hierarchy level to one of five date-part formatters and back, for settings whose
 * formatting type is always Number. GetFormatter builds a new formatter for the stored level,
 * GetSampleString formats a fixed sample number through it, and SetFormatter reads the level back
 * from a formatter. The switches in GetLocalizedDatePartLevel, GetSampleString and GetFormatter
 * each handle the same five levels as Levels and throw ArgumentException for any other level.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Formatters
{
	internal class DatePartSettings : IFormatterSettings
	{
		/// <summary>
		/// The five levels handled by every switch below; a level outside this list makes
		/// GetFormatter and GetSampleString throw.
		/// </summary>
		private static readonly ImmutableList<TimeHierarchyLevel> LevelList
		  = new ImmutableList<TimeHierarchyLevel>(new TimeHierarchyLevel[] { TimeHierarchyLevel.Quarter, TimeHierarchyLevel.Month, TimeHierarchyLevel.Week, TimeHierarchyLevel.DayOfWeek, TimeHierarchyLevel.Hour });

		/// <summary>
		/// Holds the enum's default value until the TimeLevel setter or SetFormatter assigns one.
		/// </summary>
		private TimeHierarchyLevel timeLevel;

		/// <summary>
		/// Returns a list of supported date part levels.
		/// </summary>
		public static ImmutableList<TimeHierarchyLevel> Levels { get { return LevelList; } }

		public FormattingTypes Type
		{
			get { return FormattingTypes.Number; }
		}

		public TimeHierarchyLevel TimeLevel
		{
			get
			{
				return this.timeLevel;
			}
			set
			{
				this.timeLevel = value;
			}
		}

		public static string GetLocalizedDatePartLevel(TimeHierarchyLevel level)
		{
			switch (level)
			{
				case TimeHierarchyLevel.Quarter:
					return Resources.QuarterMethod_DisplayName;
				case TimeHierarchyLevel.Month:
					return Resources.MonthMethod_DisplayName;
				case TimeHierarchyLevel.Week:
					return Resources.WeekMethod_DisplayName;
				case TimeHierarchyLevel.DayOfWeek:
					return Resources.DayOfWeekMethod_DisplayName;
				case TimeHierarchyLevel.Hour:
					return Resources.HourMethod_DisplayName;
				default:
					throw new ArgumentException("Unknown level: " + level.ToString());
			}
		}

		/// <summary>
		/// Builds a new formatter and formats a fixed number per level, for example 11 for Month,
		/// 41 for Week and 14 for Hour.
		/// </summary>
		public string GetSampleString(bool includeShortNumberFormatting)
		{
			DatePartFormatter formatter = (DatePartFormatter)this.GetFormatter();
			switch (this.timeLevel)
			{
				case TimeHierarchyLevel.Quarter:
					return formatter.Format(3);
				case TimeHierarchyLevel.Month:
					return formatter.Format(11);
				case TimeHierarchyLevel.Week:
					return formatter.Format(41);
				case TimeHierarchyLevel.DayOfWeek:
					return formatter.Format(2);
				case TimeHierarchyLevel.Hour:
					return formatter.Format(14);
				default:
					throw new ArgumentException("Unknown type: " + timeLevel.ToString());
			}
		}

		/// <summary>
		/// Returns a new writeable formatter on each call, so a caller can change it without
		/// affecting other callers.
		/// </summary>
		public DataFormatterBase GetFormatter()
		{
			switch (this.timeLevel)
			{
				case TimeHierarchyLevel.Quarter:
					return new QuarterFormatter();
				case TimeHierarchyLevel.Month:
					return new MonthFormatter();
				case TimeHierarchyLevel.Week:
					return new WeekFormatter();
				case TimeHierarchyLevel.DayOfWeek:
					return new DayOfWeekFormatter();
				case TimeHierarchyLevel.Hour:
					return new HourFormatter();
				default:
					throw new ArgumentException("Unknown type: " + timeLevel.ToString());
			}
		}

		/// <summary>
		/// Any argument that is not a DatePartFormatter, null included, resets the level to
		/// Quarter; otherwise the formatter's own TimeLevel is taken.
		/// </summary>
		public void SetFormatter(DataFormatterBase formatter)
		{
			DatePartFormatter dateFormatter = formatter as DatePartFormatter;
			if (dateFormatter == null)
			{
				this.timeLevel = TimeHierarchyLevel.Quarter;
			}
			else
			{
				this.timeLevel = dateFormatter.TimeLevel;
			}
		}

		/// <summary>
		/// Copies only the level, which is the only instance state.
		/// </summary>
		public object Clone()
		{
			DatePartSettings settings = new DatePartSettings();
			settings.timeLevel = this.timeLevel;
			return settings;
		}
	}
}
