/*
 * Real-clock time provider: Now is local time, and Timer fires once after dueTime milliseconds and
 * is returned so it can be disposed.
 */
using System;
using System.Threading;

namespace Elteno.Dxp.Application.WebView
{
	internal class TimeProvider : ITimeProvider
	{
		public DateTime Now => DateTime.Now;

		public IDisposable Timer(TimerCallback onTimer, int dueTime)
		{
			return new System.Threading.Timer(onTimer, null, dueTime, Timeout.Infinite);
		}
	}
}
