namespace Elteno.Dxp.Data.Hierarchies
{
	using System.Globalization;
	using System.Linq;
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Framework.Persistence;

	/// <summary>
	/// Provides information about the hierarchies of the DateTime data type.
	/// </summary>
	/// <seealso cref="Elteno.Dxp.Data.Hierarchies.TimeHierarchyLevel"/>
	/// <seealso cref="Elteno.Dxp.Data.Hierarchies.Hierarchy"/>
	internal static class TimeHierarchy
	{
		/// <summary>
		/// The prefix used for hierarchies using the fiscal method.
		/// </summary>
		public const string FiscalPrefix = "Fiscal";

		/// <summary>
		/// The format strings for fiscal hierarchy levels.
		/// </summary>
		internal static string LocalizedFiscalFormat
		{
			get
			{
				return Resources.LocalizedFiscalFormat;
			}
		}

		/// <summary>
		/// The format strings for ISO hierarchy levels.
		/// </summary>
		internal static string LocalizedIsoFormat
		{
			get
			{
				return Resources.LocalizedIsoFormat;
			}
		}

		/// <summary>
		/// A System.Collections.Generic.IComparer for comparing hierarchy levels
		/// in the natural order.
		/// </summary>
		public static readonly System.Collections.Generic.IComparer<TimeHierarchyLevel> HierarchyLevelComparer = 
			new Elteno.Dxp.Internal.Utilities.OrderedListComparer<TimeHierarchyLevel>(new[] {
				TimeHierarchyLevel.Year,
				TimeHierarchyLevel.IsoYear,
				TimeHierarchyLevel.Quarter,
				TimeHierarchyLevel.Month,
				TimeHierarchyLevel.Week,
				TimeHierarchyLevel.IsoWeek,
				TimeHierarchyLevel.YearAndWeek,
				TimeHierarchyLevel.DayOfYear,
				TimeHierarchyLevel.DayOfMonth,
				TimeHierarchyLevel.DayOfWeek,
				TimeHierarchyLevel.Hour,
				TimeHierarchyLevel.Minute,
				TimeHierarchyLevel.Second,
				TimeHierarchyLevel.Millisecond });

		/// <summary>
		/// A mapping from the fiscal time hierarchy levels to the method names for
		/// that level.
		/// </summary>
		public static readonly System.Collections.Generic.Dictionary<TimeHierarchyLevel, string> LevelToFiscalMethod =
			new System.Collections.Generic.Dictionary<TimeHierarchyLevel, string>
			{
				{ TimeHierarchyLevel.Year, "FiscalYear" },
				{ TimeHierarchyLevel.Quarter, "FiscalQuarter" },
				{ TimeHierarchyLevel.Month, "FiscalMonth" }
			};

		/// <summary>
		/// A list containing the display names for each time hierarchy level.
		/// Each entry is a delegate, as the display name could be changed by the
		/// user during regional settings change in Windows.
		/// </summary>
		private static readonly System.Collections.Generic.List<System.Func<string>> DisplayNames = new System.Collections.Generic.List<System.Func<string>>
		{
			() => Resources.YearMethod_DisplayName,
			() => Resources.QuarterMethod_DisplayName,
			() => Resources.MonthMethod_DisplayName,
			() => Resources.WeekMethod_DisplayName,
			() => Resources.DayOfYearMethod_DisplayName,
			() => Resources.DayOfMonthMethod_DisplayName,
			() => Resources.DayOfWeekMethod_DisplayName,
			() => Resources.HourMethod_DisplayName,
			() => Resources.MinuteMethod_DisplayName,
			() => Resources.SecondMethod_DisplayName,
			() => Resources.MillisecondMethod_DisplayName,
			() => Resources.YearAndWeekMethod_DisplayName,
			() => Resources.IsoYearMethod_DisplayName,
			() => Resources.IsoWeekMethod_DisplayName,
			() => Resources.FiscalYearMethod_DisplayName,
			() => Resources.FiscalQuarterMethod_DisplayName,
			() => Resources.FiscalMonthMethod_DisplayName
		};

		/// <summary>
		/// An invariant mapping from a time level to its display index in the DisplayName
		/// array, thus supporting modified display names.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<string, int> InvariantToDisplayName =
			new System.Collections.Generic.Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase)
			{
				{ "Year", 0 },
				{ "Quarter", 1 },
				{ "Month", 2 },
				{ "Week", 3 },
				{ "DayOfYear", 4 },
				{ "DayOfMonth", 5 },
				{ "DayOfWeek", 6 },
				{ "Hour", 7 },
				{ "Minute", 8 },
				{ "Second", 9 },
				{ "Millisecond", 10 },
				{ "YearAndWeek", 11 },
				{ "ISOYear", 12 },
				{ "ISOWeek", 13 },
				{ "FiscalYear", 14 },
				{ "FiscalQuarter", 15 },
				{ "FiscalMonth", 16 }
			};

		/// <summary>
		/// An array of value sets indexed by the respective hierarchy level.
		/// </summary>
		private static readonly System.Collections.Generic.IList<int>[] ValueSets = new System.Collections.Generic.IList<int>[]
		{
			null,
			CreateIntValueSet(1, 4),
			CreateIntValueSet(1, 12),
			CreateIntValueSet(1, 53),
			CreateIntValueSet(1, 366),
			CreateIntValueSet(1, 31),
			CreateIntValueSet(0, 7),
			CreateIntValueSet(0, 24),
			CreateIntValueSet(0, 60),
			CreateIntValueSet(0, 60),
			CreateIntValueSet(0, 1000),

			// YearAndWeek = null, this is a composite level.
			null,

			// ISO Year and Week. These levels are special due to the varying
			// week number at the edges of years.
			null,
			CreateIntValueSet(1, 53),

			// The fiscal ones are context sensitive, and thus use the general Year/Month/Quarter data sets.
		};

		/// <summary>
		/// Gets the display name for the specified <paramref name="level"/> in the current culture.
		/// </summary>
		/// <param name="level">The level for which to retrieve the name for.</param>
		/// <returns>The display name.</returns>
		internal static string GetDisplayName(TimeHierarchyLevel level)
		{
			// Indexes DisplayNames by the enum's integer value, so the list order must match the
			// TimeHierarchyLevel numbering. The fiscal entries sit at indexes 14 to 16 and are
			// reached only through InvariantToDisplayName.
			return TimeHierarchy.DisplayNames[(int)level]();
		}

		/// <summary>
		/// Returns the fiscal display name for Year, Quarter and Month. Every other level falls
		/// back to its regular display name, because only those three levels have fiscal variants.
		/// </summary>
		internal static string GetFiscalDisplayName(TimeHierarchyLevel level)
		{
			// Look up the localized fiscal names of the fiscal levels.
			switch (level)
			{
				case TimeHierarchyLevel.Year:
					return Resources.FiscalYearMethod_DisplayName;
				case TimeHierarchyLevel.Quarter:
					return Resources.FiscalQuarterMethod_DisplayName;
				case TimeHierarchyLevel.Month:
					return Resources.FiscalMonthMethod_DisplayName;

				default:
					// Same enum-to-index rule as GetDisplayName: the level's integer value must be
					// a valid position in DisplayNames.
					return DisplayNames[(int)level]();
			}
		}

		/// <summary>
		/// Gets the invariant name for the specified <paramref name="level"/>.
		/// </summary>
		/// <param name="level">The level for which to retrieve the name for.</param>
		/// <returns>The invariant name</returns>
		internal static string GetInvariantLevelName(TimeHierarchyLevel level)
		{
			// These invariant names must match the keys of InvariantToDisplayName, so that
			// TryGetDisplayName can resolve the string this method returns. The fiscal names are
			// never produced here.
			switch (level)
			{
				case TimeHierarchyLevel.Year:
					return "Year";
				case TimeHierarchyLevel.IsoYear:
					return "ISOYear";
				case TimeHierarchyLevel.Quarter:
					return "Quarter";
				case TimeHierarchyLevel.Month:
					return "Month";
				case TimeHierarchyLevel.Week:
					return "Week";
				case TimeHierarchyLevel.IsoWeek:
					return "ISOWeek";
				case TimeHierarchyLevel.DayOfYear:
					return "DayOfYear";
				case TimeHierarchyLevel.DayOfMonth:
					return "DayOfMonth";
				case TimeHierarchyLevel.DayOfWeek:
					return "DayOfWeek";
				case TimeHierarchyLevel.Hour:
					return "Hour";
				case TimeHierarchyLevel.Minute:
					return "Minute";
				case TimeHierarchyLevel.Second:
					return "Second";
				case TimeHierarchyLevel.Millisecond:
					return "Millisecond";
                case TimeHierarchyLevel.YearAndWeek:
                    return "YearAndWeek";
				default:
					// Any level outside the fourteen listed cases is rejected here, instead of
					// being given a made-up name.
					throw new System.ArgumentOutOfRangeException("level");
			}
		}

		/// <summary>
		/// Tries to get the display name for a time hierarchy level given its invariant name.
		/// </summary>
		/// <param name="invariantName">The invariant name of the time hierarchy level.</param>
		/// <param name="displayName">The display name.</param>
		/// <returns>True if a display name was found for the given time level.</returns>
		internal static bool TryGetDisplayName(string invariantName, out string displayName)
		{
			int idx;
			// The lookup ignores case, so "isoyear" and "ISOYear" both resolve to index 12. A null
			// name throws from the dictionary rather than returning false.
			if (!InvariantToDisplayName.TryGetValue(invariantName, out idx))
			{
				displayName = null;
				return false;
			}

			// The delegate is invoked on each call, so the current resource value is returned and
			// a later change of culture is picked up.
			displayName = DisplayNames[idx]();
			return true;
		}

		/// <summary>
		/// Determines whether a name is the invariant name of a time hierarchy level.
		/// </summary>
		/// <param name="invariantName">The string to analyze.</param>
		/// <returns>True if the string names a time level, false otherwise.</returns>
		internal static bool IsTimeLevel(string invariantName)
		{
			// Case-insensitive like TryGetDisplayName. This accepts the fiscal names too, although
			// GetInvariantLevelName never produces them.
			return InvariantToDisplayName.ContainsKey(invariantName);
		}

		/// <summary>
		/// Gets the list of values possible at the specified <paramref name="level"/>, for the given culture.
		/// </summary>
		internal static System.Collections.Generic.IList<int> GetLevelValueSet(TimeHierarchyLevel level, CultureInfo cultureInfo)
		{
			// Week days are rotated so that the culture's first day comes first. For example, with
			// FirstDayOfWeek = Monday (1) the result is 1,2,3,4,5,6,0.
			if (level == TimeHierarchyLevel.DayOfWeek)
			{
				// DayOfWeek needs to take the regional setting of first day of week into consideration
				int firstDay = (int)cultureInfo.DateTimeFormat.FirstDayOfWeek;
				int[] daysOfWeek = new int[7];
				for (int i = 0; i < 7; i++)
				{
					// The modulo wraps back to Sunday (0) after Saturday (6), so every value stays
					// in the range 0 to 6.
					daysOfWeek[i] = (firstDay + i) % 7;
				}
				return daysOfWeek;
			}
			else
			{
				// Returns null for Year, YearAndWeek and IsoYear, and callers must handle that.
				// Any level whose integer value falls past the end of ValueSets throws
				// IndexOutOfRangeException.
				return ValueSets[(int)level];
			}
		}

		/// <summary>
		/// Converts a sequence of hierarchy levels to how they should be persisted given a persistence version.
		/// </summary>
		/// <param name="levels">The sequence of levels the convert.</param>
		/// <param name="version">The persistence version.</param>
		/// <returns>A copy of the IEnumerable with possibly altered hierarchy levels.</returns>
		internal static System.Collections.Generic.IEnumerable<TimeHierarchyLevel> ConvertForPersistence(this System.Collections.Generic.IEnumerable<TimeHierarchyLevel> levels, PersistenceVersionAttribute version)
		{
			// The conversion is lazy: each level is converted only when the sequence is
			// enumerated.
			return levels.Select(lvl => lvl.ConvertForPersistence(version));
		}

		/// <summary>
		/// From persistence version 58.0 on, levels are written unchanged. Older formats know no
		/// ISO levels, so those levels are mapped to their plain counterparts.
		/// </summary>
		internal static TimeHierarchyLevel ConvertForPersistence(this TimeHierarchyLevel level, PersistenceVersionAttribute version)
		{
			// Older versions persist IsoYear and IsoWeek as Year and Week.
			if (version.IsGreaterThanOrEqual(58, 0))
			{
				return level;
			}

			switch (level)
			{
				case TimeHierarchyLevel.IsoYear:
					return TimeHierarchyLevel.Year;
				case TimeHierarchyLevel.IsoWeek:
					return TimeHierarchyLevel.Week;
				default:
					return level;
			}
		}

		/// <summary>
		/// Creates a new (read-only) list value set beginning with the specified value having the specified length.
		/// </summary>
		/// <param name="startIdx">The start value.</param>
		/// <param name="length">The number of values.</param>
		/// <returns>The value set.</returns>
		private static System.Collections.Generic.IList<int> CreateIntValueSet(int startIdx, int length)
		{
			// Example: startIdx 0 and length 24 give the values 0 to 23, which are the valid
			// hours.
			var result = new int[length];
			for (int i = 0; i < length; i++)
			{
				result[i] = i + startIdx;
			}

			// The set is wrapped read-only because these arrays are shared static data handed out
			// to every caller.
			return System.Array.AsReadOnly(result);
		}
	}
}
