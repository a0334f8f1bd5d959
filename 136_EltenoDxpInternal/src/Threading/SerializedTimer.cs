using System;
using System.Threading;

namespace Elteno.Dxp.Internal.Threading
{
	/// <summary>
	/// Creates timers whose callbacks never run at the same time: a tick that comes while the
	/// callback of an earlier tick is still running is skipped.
	/// </summary>
	internal static class SerializedTimer
	{
		/// <summary>
		/// Creates a timer that calls <paramref name="callback"/> one call at a time.
		/// </summary>
		/// <param name="callback">The work to do on each tick.</param>
		/// <param name="state">Passed to the callback.</param>
		/// <param name="dueTime">Milliseconds before the first tick; -1 keeps the timer stopped.</param>
		/// <param name="period">Milliseconds between ticks; -1 for a single tick.</param>
		/// <returns>The timer; dispose it to stop it.</returns>
		internal static Timer Create(TimerCallback callback, object state, int dueTime, int period)
		{
			return new Timer(Serialize(callback), state, dueTime, period);
		}

		/// <summary>
		/// Creates a timer that calls <paramref name="callback"/> one call at a time.
		/// </summary>
		/// <param name="callback">The work to do on each tick.</param>
		/// <param name="state">Passed to the callback.</param>
		/// <param name="dueTime">Time before the first tick; -1 ms keeps the timer stopped.</param>
		/// <param name="period">Time between ticks; -1 ms for a single tick.</param>
		/// <returns>The timer; dispose it to stop it.</returns>
		internal static Timer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
		{
			return new Timer(Serialize(callback), state, dueTime, period);
		}

		private static TimerCallback Serialize(TimerCallback callback)
		{
			if (callback == null)
			{
				throw new ArgumentNullException(nameof(callback));
			}

			var running = new object();
			return state =>
			{
				if (!Monitor.TryEnter(running))
				{
					return;
				}

				try
				{
					callback(state);
				}
				finally
				{
					Monitor.Exit(running);
				}
			};
		}
	}
}
