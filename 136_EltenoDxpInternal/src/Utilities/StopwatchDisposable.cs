using System;
using System.Diagnostics;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Times a block of code: it starts a stopwatch when created and, when disposed, stops it and
	/// hands itself to a callback that can read the elapsed time.
	/// </summary>
	internal sealed class StopwatchDisposable : IDisposable
	{
		private readonly Stopwatch stopwatch;
		private readonly Action<StopwatchDisposable> onStopped;
		private bool disposed;

		private StopwatchDisposable(Action<StopwatchDisposable> onStopped)
		{
			this.onStopped = onStopped;
			this.stopwatch = Stopwatch.StartNew();
		}

		/// <summary>
		/// Gets the milliseconds measured so far, or in all once disposed.
		/// </summary>
		public long ElapsedMs
		{
			get { return this.stopwatch.ElapsedMilliseconds; }
		}

		/// <summary>
		/// Creates a started stopwatch that calls <paramref name="onStopped"/> when it is disposed.
		/// </summary>
		/// <param name="onStopped">Called with the stopped stopwatch on dispose.</param>
		/// <returns>The running stopwatch.</returns>
		public static StopwatchDisposable CreateAndStart(Action<StopwatchDisposable> onStopped)
		{
			return new StopwatchDisposable(onStopped);
		}

		/// <summary>
		/// Stops the stopwatch and calls the callback, once.
		/// </summary>
		public void Dispose()
		{
			if (this.disposed)
			{
				return;
			}

			this.disposed = true;
			this.stopwatch.Stop();
			this.onStopped?.Invoke(this);
		}
	}
}
