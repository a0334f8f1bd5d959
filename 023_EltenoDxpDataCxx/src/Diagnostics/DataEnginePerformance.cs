using System;
using System.Linq;

namespace Elteno.Dxp.Data.Cxx.Diagnostics
{
	/// <summary>
	/// Operation on performance counters from the cxx data engine.
	/// </summary>
	internal static class DataEnginePerformance
	{
		/// <summary>
		/// Returns the number of tables registered in the core session not including cache tables.
		/// </summary>
		internal static long GetNormalTableCount()
		{
			long tableCount = 0;
			long tableCount2 = 0;

			// The count is read first to size the array that receives the values, so keys and
			// values share one index.
			var counterCount = CxxSession.PerformanceCounterGetCount();
			var counterValues = new long[counterCount];
			// Keys are looked up by the same position, so the values array must follow the native
			// counter order.
			CxxSession.PerformanceCounterGetValues(counterValues);

			for (int i = 0; i < counterValues.Length; i++)
			{
				var key = CxxSession.PerformanceCounterGetKey(i);
				// The counters are matched by name, ignoring case; if a name is missing, its count
				// stays 0.
				if (key.Equals("table count", StringComparison.OrdinalIgnoreCase))
				{
					tableCount = counterValues[i];
				}
				else if (key.Equals("cache tables", StringComparison.OrdinalIgnoreCase))
				{
					tableCount2 = counterValues[i];
				}
			}

			// Cache tables are counted within the total, so they are subtracted; for example, 12
			// tables of which 5 are cache gives 7.
			return tableCount - tableCount2;
		}
	}
}
