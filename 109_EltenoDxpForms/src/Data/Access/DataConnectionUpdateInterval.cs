/*
 * Defines twelve update-interval choices, from ten seconds to twelve hours, each pairing a
 * localized name with a TimeSpan. The static constructor creates each instance once and fixes
 * their order in AllUpdateIntervals, ascending by duration. Index and FromIndex convert between a
 * choice and its position. FromTimeSpan maps a stored duration back to a choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access {
	/// <exclude/>
	[DoNotUseOutsideAssembly]
	internal class DataConnectionUpdateInterval {
		/// <exclude/>
		private DataConnectionUpdateInterval(string name, TimeSpan interval) {
			Name = name;
			TimeSpan = interval;
		}

		/// <exclude/>
		public static DataConnectionUpdateInterval TenSeconds { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval ThirtySeconds { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval OneMinute { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval FiveMinutes { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval TenMinutes { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval ThirtyMinutes { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval OneHour { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval TwoHours { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval ThreeHours { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval FourHours { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval SixHours { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateInterval TwelveHours { get; private set; }
		/// <exclude/>
		public static IList<DataConnectionUpdateInterval> AllUpdateIntervals { get; private set; }

		/// <summary>
		/// The list order built here defines every Index, so inserting an entry shifts the indexes
		/// of all later ones.
		/// </summary>
		static DataConnectionUpdateInterval() {
			TenSeconds = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_TenSeconds, TimeSpan.FromSeconds(10));
			ThirtySeconds = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_ThirtySeconds, TimeSpan.FromSeconds(30));
			OneMinute = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_OneMinute, TimeSpan.FromMinutes(1));
			FiveMinutes = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_FiveMinutes, TimeSpan.FromMinutes(5));
			TenMinutes = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_TenMinutes, TimeSpan.FromMinutes(10));
			ThirtyMinutes = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_ThirtyMinutes, TimeSpan.FromMinutes(30));
			OneHour = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_OneHour, TimeSpan.FromHours(1));
			TwoHours = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_TwoHours, TimeSpan.FromHours(2));
			ThreeHours = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_ThreeHours, TimeSpan.FromHours(3));
			FourHours = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_FourHours, TimeSpan.FromHours(4));
			SixHours = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_SixHours, TimeSpan.FromHours(6));
			TwelveHours = new DataConnectionUpdateInterval(Resources.CacheSettingsUpdateInterval_TwelveHours, TimeSpan.FromHours(12));
			AllUpdateIntervals = new List<DataConnectionUpdateInterval>() {
				TenSeconds, ThirtySeconds, OneMinute, FiveMinutes, TenMinutes, ThirtyMinutes, OneHour, TwoHours, ThreeHours, FourHours, SixHours, TwelveHours
			};
		}

		/// <exclude/>
		public string Name { get; private set; }
		/// <exclude/>
		public TimeSpan TimeSpan { get; private set; }

		/// <exclude/>
		public int Index {
			get {
				// Found by reference comparison; TenSeconds is at 0 and TwelveHours at 11.
				return AllUpdateIntervals.IndexOf(this);
			}
		}

		/// <exclude/>
		public static DataConnectionUpdateInterval FromTimeSpan(TimeSpan timeSpan) {
			// Needs an exact match: fifteen minutes matches no entry and yields null, while
			// TimeSpan.FromMinutes(60) equals one hour and returns OneHour.
			return AllUpdateIntervals.FirstOrDefault(t => t.TimeSpan == timeSpan);
		}

		/// <exclude/>
		public static DataConnectionUpdateInterval FromIndex(int index) {
			// Indexes outside 0 to 11 throw from the list indexer.
			return AllUpdateIntervals[index];
		}
	}
}
