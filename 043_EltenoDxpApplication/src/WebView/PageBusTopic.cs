using Newtonsoft.Json;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// A message from the web view middleware to the page server to publish on its bus.
	/// </summary>
	internal sealed class PageBusTopic
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PageBusTopic" /> class.
		/// </summary>
		/// <param name="subject">The topic subject.</param>
		/// <param name="message">The message.</param>
		private PageBusTopic(string subject, string message)
		{
			this.Subject = subject;
			this.Message = message;
		}

		/// <summary>
		/// Gets the message.
		/// </summary>
		public string Message { get; }

		/// <summary>
		/// Gets the topic subject.
		/// </summary>
		public string Subject { get; }

		/// <summary>
		/// Parses a page bus topic message.
		/// </summary>
		/// <param name="json">The JSON text.</param>
		/// <returns>A page bus topic message. Can be <c>null</c> if json text is incorrect.</returns>
		public static PageBusTopic FromJson(string json)
		{
			// Invalid JSON gives null instead of an exception, so callers must check the result.
			if (JsonBundle.TryDeserialize(json, out JsonBundle bundle))
			{
				// The subject is read from "subj" and the message from "msg". A missing key gives
				// whatever GetString returns for it.
				return new PageBusTopic(bundle.GetString("subj"), bundle.GetString("msg"));
			}

			return null;
		}
	}
}
