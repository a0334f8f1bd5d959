namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// One row recorded by <see cref="Timing"/>: its message ("BEGIN name", "END name" or an
	/// event) and the stopwatch tick at which it was recorded.
	/// </summary>
	internal sealed class TimingLogEntry
	{
		internal TimingLogEntry(string message, long tick)
		{
			Message = message;
			Tick = tick;
		}

		internal string Message { get; }

		internal long Tick { get; }
	}
}
