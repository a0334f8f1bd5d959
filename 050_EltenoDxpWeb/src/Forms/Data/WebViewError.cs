/*
 * Holds a title, a message and optional details in the shape the UI expects for an error. The
 * values are fixed at construction and exposed through read-only properties.
 */
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// A simple class for communicating errors with the UI. It thus follows the structure
	/// that is expected in the UI. It cannot be used in serialization and should not impact
	/// the final payload size.
	/// </summary>
	internal class WebViewError
	{
		private readonly string title;
		private readonly string message;
		private readonly string details;

		/// <summary>
		/// Creates an instance of this error object
		/// </summary>
		/// <param name="title">The title of the error.</param>
		/// <param name="message">The message associated with the error</param>
		/// <param name="details">The optional details associated with the error.</param>
		public WebViewError(string title, string message, string details)
		{
			// The title and message must not be null. Details are not checked, so they may be
			// null.
			Robustness.ValidateArgumentNotNull("title", title);
			Robustness.ValidateArgumentNotNull("message", message);
			this.title = title;
			this.message = message;
			this.details = details;
		}

		/// <summary>
		/// The title of the error.
		/// </summary>
		public string Title
		{
			// All three properties return the constructor's values unchanged, and no setter
			// exists, so an instance never changes after creation.
			get { return this.title; }
		}

		/// <summary>
		/// The message associated with the error
		/// </summary>
		public string Message
		{
			get { return this.message; }
		}

		/// <summary>
		/// The optional details associated with the error.
		/// </summary>
		public string Details
		{
			get { return this.details; }
		}
	}
}
