using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// The event args for the <see cref="WebView.BusyIndicatorChanged"/> event.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class WebBusyIndicatorChangedEventArgs : EventArgs
	{
		/// <summary>
		/// True asks to increase the busy indicator, false asks to decrease it, so handlers count
		/// rather than switch it on or off.
		/// </summary>
		private readonly bool increaseBusyStatus;

		/// <summary>
		/// Initializes a new instance of the <see cref="WebBusyIndicatorChangedEventArgs"/> class.
		/// </summary>
		/// <param name="increaseBusyStatus">Whether to increment the busy indicator or not.</param>
		public WebBusyIndicatorChangedEventArgs(bool increaseBusyStatus)
		{
			this.increaseBusyStatus = increaseBusyStatus;
		}

		/// <summary>
		/// Gets a value indicating whether to increment the busy indicator or not.
		/// </summary>
		public bool IncreaseBusyStatus
		{
			get
			{
				return this.increaseBusyStatus;
			}
		}
	}
}
