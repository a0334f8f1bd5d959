namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// The kinds of websocket channel a plot canvas opens; each value is the number of messages
	/// the channel may leave unacknowledged by the client, as
	/// <see cref="IWebAnalysis.CreateWebsocketChannel"/> takes it.
	/// </summary>
	internal static class WebsocketChannelType
	{
		/// <summary>
		/// Rendered plot images: a few frames may be in flight so rendering can run ahead of the
		/// client.
		/// </summary>
		public const int PlotRender = 3;

		/// <summary>
		/// Linked highlight and details images: only the newest one matters, so one at a time.
		/// </summary>
		public const int PlotLinkedHighlight = 1;
	}
}
