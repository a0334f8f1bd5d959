/*
 * Provides a fixed set of eight update-day choices, Everyday followed by Sunday through Saturday,
 * each with a localized name. The static constructor creates every instance once and lists them in
 * AllDays. That order maps an index to a DayOfWeek with an offset of one: Sunday sits at index 1
 * and Saturday at index 7.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access {
	/// <exclude/>
	[DoNotUseOutsideAssembly]
	internal class DataConnectionUpdateDay {
		/// <exclude/>
		private DataConnectionUpdateDay(string name) {
			Name = name;
		}

		/// <exclude/>
		public static DataConnectionUpdateDay Everyday { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateDay Sunday { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateDay Monday { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateDay Tuesday { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateDay Wednesday { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateDay Thursday { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateDay Friday { get; private set; }
		/// <exclude/>
		public static DataConnectionUpdateDay Saturday { get; private set; }
		/// <exclude/>
		public static IList<DataConnectionUpdateDay> AllDays { get; private set; }

		static DataConnectionUpdateDay() {
			Everyday = new DataConnectionUpdateDay(Resources.CacheSettingsUpdateDay_Everyday);
			Sunday = new DataConnectionUpdateDay(Resources.CacheSettingsUpdateDay_Sunday);
			Monday = new DataConnectionUpdateDay(Resources.CacheSettingsUpdateDay_Monday);
			Tuesday = new DataConnectionUpdateDay(Resources.CacheSettingsUpdateDay_Tuesday);
			Wednesday = new DataConnectionUpdateDay(Resources.CacheSettingsUpdateDay_Wednesday);
			Thursday = new DataConnectionUpdateDay(Resources.CacheSettingsUpdateDay_Thursday);
			Friday = new DataConnectionUpdateDay(Resources.CacheSettingsUpdateDay_Friday);
			Saturday = new DataConnectionUpdateDay(Resources.CacheSettingsUpdateDay_Saturday);
			AllDays = new List<DataConnectionUpdateDay>() {
				Everyday, Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday
			};
		}

		/// <exclude/>
		public string Name { get; private set; }

		/// <exclude/>
		public int Index {
			get {
				// Instances are compared by reference, so this returns the position in AllDays: 0
				// for Everyday and 1 to 7 for the weekdays.
				return AllDays.IndexOf(this);
			}
		}

		/// <exclude/>
		public DayOfWeek DayOfWeek {
			get {
				// Everyday has no weekday of its own and reports Sunday; for the others the offset
				// removes the Everyday slot, so Monday at index 2 gives DayOfWeek value 1.
				return (this == Everyday) ? DayOfWeek.Sunday : (DayOfWeek)(Index - 1);
			}
		}

		/// <exclude/>
		public static DataConnectionUpdateDay FromIndex(int index) {
			// Indexes outside 0 to 7 throw from the list indexer.
			return AllDays[index];
		}

		/// <exclude/>
		public static DataConnectionUpdateDay FromDayOfWeek(DayOfWeek dayOfWeek) {
			// Adds one to skip the Everyday slot, so DayOfWeek.Saturday (6) yields index 7; this
			// method never returns Everyday.
			return AllDays[(int)dayOfWeek + 1];
		}

	}
}
