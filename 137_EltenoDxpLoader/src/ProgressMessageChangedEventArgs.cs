using System;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Carries the new start-up progress message of a <see cref="MessageProgressWorker"/>.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class ProgressMessageChangedEventArgs : EventArgs
	{
		public ProgressMessageChangedEventArgs(string message)
		{
			Message = message;
		}

		/// <summary>
		/// The progress message to show.
		/// </summary>
		public string Message { get; }
	}
}
