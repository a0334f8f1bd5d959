using System;

namespace Elteno.Dxp.Forms.Framework.Layout
{
	/// <summary>
	/// Tells that something is busy, with the delay after which a busy indicator is shown.
	/// </summary>
	internal sealed class BusyEventArgs : EventArgs
	{
		/// <summary>
		/// The busy arguments with the default delay, which busy indicators start with.
		/// </summary>
		public static readonly BusyEventArgs DefaultDelay = new BusyEventArgs(500);

		/// <summary>
		/// Creates busy arguments whose indicator shows after <paramref name="delayMilliseconds"/>.
		/// </summary>
		public BusyEventArgs(int delayMilliseconds)
		{
			DelayMilliseconds = delayMilliseconds;
		}

		/// <summary>
		/// Gets the delay, in milliseconds, after which a busy indicator is shown.
		/// </summary>
		public int DelayMilliseconds { get; }
	}
}
