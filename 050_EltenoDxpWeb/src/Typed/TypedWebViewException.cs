using System;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Typed
{
	/// <summary>
	/// An exception that when thrown from a typed webview will be sent to the client as a localized error.
	/// Also contains an additional, more developer oriented, error message that is a sensitive error detail.
	/// </summary>
	sealed class TypedWebViewException : Exception
	{
		/// <summary>
		/// Null means no details were given; otherwise it holds the text and whether it is
		/// sensitive.
		/// </summary>
		readonly (string details, bool sensitive)? details;

		/// <summary>
		/// Creates a new typed webview exception.
		/// </summary>
		/// <param name="message">The English exception message.</param>
		/// <param name="shortLocalizedMessage">The short localized message.</param>
		/// <param name="details">The additional details and a flag indicating whether or not they are sensitive.</param>
		public TypedWebViewException(string message, [LocalizationRequired(true)] string shortLocalizedMessage, (string, bool)? details) : base(message)
		{
			// The short message is what the client shows, so it must not be null.
			Robustness.ValidateArgumentNotNull(nameof(shortLocalizedMessage), shortLocalizedMessage);
			ShortLocalizedMessage = shortLocalizedMessage;
			this.details = details;
			// Also attached as the user message so other error handling can display it.
			this.SetUserMessage(shortLocalizedMessage, true);
		}

		/// <summary>
		/// The localized message.
		/// </summary>
		public string ShortLocalizedMessage { get; }

		/// <summary>
		/// Retrieves the details. If the exception was created without details, or if sensitive information
		/// should be excluded and the details are sensitive, <c>null</c> is returned.
		/// </summary>
		/// <param name="includeSensitiveInformation">Whether to include sensitive information.</param>
		public string GetDetails(bool includeSensitiveInformation)
		{
			if (details == null)
			{
				return null;
			}

			// Sensitive details are returned only when the caller allows them; other details are
			// always returned.
			if (includeSensitiveInformation || !details.Value.sensitive)
			{
				return details.Value.details;
			}

			return null;
		}
	}
}
