using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Keeps the values added during the last <c>window</c> of time and reports the largest of
	/// them, so a counter shows the worst case seen recently.
	/// </summary>
	internal sealed class WorstCaseSinceCounter
	{
		private readonly TimeSpan window;
		private readonly LinkedList<KeyValuePair<DateTime, long>> values = new LinkedList<KeyValuePair<DateTime, long>>();
		private readonly object syncRoot = new object();

		internal WorstCaseSinceCounter(TimeSpan window)
		{
			this.window = window;
		}

		/// <summary>
		/// Adds <paramref name="value"/> and returns the largest value added within the window.
		/// </summary>
		internal long Add(long value)
		{
			lock (syncRoot)
			{
				var now = DateTime.UtcNow;
				values.AddLast(new KeyValuePair<DateTime, long>(now, value));
				while (values.First != null && now - values.First.Value.Key > window)
				{
					values.RemoveFirst();
				}

				long worst = long.MinValue;
				foreach (var entry in values)
				{
					worst = Math.Max(worst, entry.Value);
				}
				return worst;
			}
		}
	}
}
