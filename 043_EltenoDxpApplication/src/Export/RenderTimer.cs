/*
 * Timeout clock for rendering: Start records the window, and every member locks on the instance.
 * Before Start is called, TimedOut already reads true.
 */
using System;

namespace Elteno.Dxp.Application.Export
{
	internal sealed class RenderTimer
	{
		private int durationMs = 0;
		private DateTime start = DateTime.MinValue;
		private DateTime until = DateTime.MinValue;

		public double ElapsedMs
		{
			get
			{
				lock (this)
				{
					return (DateTime.UtcNow - start).TotalMilliseconds;
				}
			}
		}

		public bool TimedOut
		{
			get
			{
				lock (this)
				{
					return DateTime.UtcNow >= until;
				}
			}
		}

		public int TimeoutDuration
		{
			get
			{
				lock (this)
				{
					return durationMs;
				}
			}
		}

		public void Start(int timeoutMs)
		{
			lock (this)
			{
				durationMs = timeoutMs;
				start = DateTime.UtcNow;
				// Start(500) makes TimedOut true 500 ms later; a zero or negative timeout is
				// reached at once.
				until = start.AddMilliseconds(timeoutMs);
			}
		}
	}
}
