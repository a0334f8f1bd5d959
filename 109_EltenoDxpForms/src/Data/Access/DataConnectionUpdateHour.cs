/*
 * Offers 24 hour-of-day choices whose names are the hours formatted as short times in the current
 * culture. Position in AllHours equals the hour, so Index, HourOfDay and both lookups agree.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access {
	/// <exclude/>
	[DoNotUseOutsideAssembly]
	internal class DataConnectionUpdateHour {
		private DataConnectionUpdateHour(string name) {
			Name = name;
		}

		/// <exclude/>
		public static IList<DataConnectionUpdateHour> AllHours { get; private set; }

		static DataConnectionUpdateHour() {
			AllHours = new List<DataConnectionUpdateHour>();
			for (int i = 0; i < 24; i++) {
				// Only the hour matters here; the date plays no part once the time is formatted.
				DateTime time = new DateTime(2012, 9, 12, i, 0, 0); // Use an arbitrary date
				// Names are formatted once, in the culture that is active when the class is first
				// used.
				AllHours.Add(new DataConnectionUpdateHour(time.ToShortTimeString()));
			}
		}

		/// <exclude/>
		public string Name { get; private set; }

		/// <exclude/>
		public int Index {
			get {
				return AllHours.IndexOf(this);
			}
		}

		/// <exclude/>
		public int HourOfDay {
			get {
				return AllHours.IndexOf(this);
			}
		}

		/// <exclude/>
		public static DataConnectionUpdateHour FromIndex(int index) {
			return AllHours[index];
		}

		/// <exclude/>
		public static DataConnectionUpdateHour FromHourOfDay(int hourOfDay) {
			return AllHours[hourOfDay];
		}
	}
}
