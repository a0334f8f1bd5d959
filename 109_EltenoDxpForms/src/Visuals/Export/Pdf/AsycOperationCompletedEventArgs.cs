using System;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// Provides data for the event raised when an asynchronous operation has completed.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class AsycOperationCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public AsycOperationCompletedEventArgs(bool cancelled)
		{
			// The setter is private, so handlers can read Cancelled but cannot change it.
			Cancelled = cancelled;
		}

		/// <summary>
		/// Gets a value indicating whether this async operation has been cancelled.
		/// </summary>
		public bool Cancelled { get; private set; }
	}
}
