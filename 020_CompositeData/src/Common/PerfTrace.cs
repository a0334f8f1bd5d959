/*
 * Measures wall-clock time between paired start and end calls keyed by a message string and prints
 * the result to standard output. Locking the type object serializes all access to the shared map,
 * and every call does nothing while tracing is disabled. Times are stored as milliseconds since
 * the Unix epoch, derived from DateTime.Now ticks. A stored 0 counts as no start, so an end
 * without a start prints a warning instead of a time.
 */
namespace Composite.Data.Common
{

	internal class PerfTrace
	{
		private static bool enabled = false;
		private static System.Collections.Hashtable timeMap = null;
		
		public static bool Enabled
		{
			set
			{
                lock (typeof(PerfTrace))
				{
					enabled = value;
					if (value && timeMap == null)
						timeMap = new System.Collections.Hashtable();
				}
			}
			
			get
			{
                lock (typeof(PerfTrace))
				{
					return enabled;
				}
			}

		}
		
		public static void  start(System.String msg)
		{
            lock (typeof(PerfTrace))
			{
				if (!enabled)
					return ;
				object prev = timeMap[msg];
				long oldval = (prev == null) ? 0 : (long) prev;
				timeMap[msg] = ((System.DateTime.Now.Ticks - 621355968000000000L) / 10000);
				if (oldval != 0)
                    System.Console.Out.WriteLine("PERF -> prev start value: " + msg);
			}
		}
		
		public static void  end(System.String msg)
		{
            lock (typeof(PerfTrace))
			{
				end(msg, 0);
			}
		}
		
		public static void  end(System.String msg, long overhead)
		{
            lock (typeof(PerfTrace))
			{
				if (!enabled)
					return ;
				object prev = timeMap[msg];
				timeMap.Remove(msg);
				long val = (prev == null) ? 0 : (long) prev;
				if (val == 0)
				{
                    System.Console.Out.WriteLine("PERF -> missing start value: " + msg);
					return ;
				}
				long cur = ((System.DateTime.Now.Ticks - 621355968000000000L) / 10000);
                // For example, start at 1000, end at 1250 and overhead 50 print "PERF -> 200ms
                // (ovrhd 50ms) msg".
                System.Console.Out.WriteLine("PERF -> " + ((cur - val - overhead)).ToString() + "ms " + ((overhead != 0)?"(ovrhd " + overhead + "ms) ":"") + msg);
			}
		}
	}
}
