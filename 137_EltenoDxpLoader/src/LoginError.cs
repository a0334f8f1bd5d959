using System;
using System.Security.Authentication;

using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Loader.Properties;

using SisEnv = System.Environment;


namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Encapsulates error information for an operation failure.
	/// </summary>
	internal class LoginError
	{
		/// <summary>
		/// The message that can be shown to the end-user, but possibly too short
		/// to contain all the details.
		/// </summary>
		public String LocalizedMessage { get; }

		/// <summary>
		/// An optional caption, that can be shown in a message box title or similar.
		/// </summary>
		public String Caption { get; }

		/// <summary>
		/// An optional text containting detailed error information.
		/// </summary>
		public String ExtendedMessage { get; }

		/// <summary>
		/// An optional exception instance that was thrown and represented an error.
		/// </summary>
		public Exception Exception { get; }

		/// <summary>
		/// Details count only when both caption and extended text are present, so a report from
		/// CreateLocalized never has details.
		/// </summary>
		public bool HasDetails => !String.IsNullOrEmpty(Caption) && !String.IsNullOrEmpty(ExtendedMessage);


		/// <summary>
		/// Creates an instance with optional detailed error information.
		/// </summary>
		/// <param name="localizedMessage">A localized message that can be shown to the end-user.</param>
		/// <param name="caption">A localized caption.</param>
		/// <param name="extendedMessage">An additional localized message containing details about the error.</param>
		/// <param name="exception">An exception instance matching the error</param>
		private LoginError(String localizedMessage, String caption = null, String extendedMessage = null, Exception exception = null)
		{
			// Every report must carry a user message; a null or empty one is rejected here.
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(localizedMessage), localizedMessage);

			LocalizedMessage = localizedMessage;
			Caption = caption;
			ExtendedMessage = extendedMessage;
			Exception = exception;
		}

		/// <summary>
		/// Creates a non-localized error instance. Prefer to use the factory methods taking localized strings.
		/// </summary>
		/// <param name="message">The message text.</param>
		/// <returns>The created instance.</returns>
		public static LoginError CreateNonLocalized(String message)
		{
			// The raw text becomes the details, while the general error text serves as both
			// message and caption.
			return CreateExtended(Resources.ErrorMessage_GeneralError, message);
		}

		/// <summary>
		/// Creates a localized instance.
		/// </summary>
		/// <param name="localizedMessage">The localized message.</param>
		/// <returns>The created instance.</returns>
		public static LoginError CreateLocalized(String localizedMessage)
		{
			return new LoginError(localizedMessage, null, null);
		}

		/// <summary>
		/// Creates a localized error instance containing extended information.
		/// </summary>
		/// <param name="localizedMessage">The localized message.</param>
		/// <param name="extendedMessage">The extended message.</param>
		/// <returns>The created instance.</returns>
		public static LoginError CreateExtended(String localizedMessage, String extendedMessage)
		{
			// The message doubles as the caption, so reports built this way always have details
			// when the extended text is non-empty.
			return new LoginError(localizedMessage, localizedMessage, extendedMessage);
		}

		/// <summary>
		/// Creates a localized error instance containing a caption and extended information.
		/// </summary>
		/// <param name="localizedMessage">The localized message.</param>
		/// <param name="caption">The caption text.</param>
		/// <param name="extendedMessage">The extended message.</param>
		/// <returns>The created instance.</returns>
		public static LoginError CreateExtended(String localizedMessage, String caption, String extendedMessage)
		{
			return new LoginError(localizedMessage, caption, extendedMessage);
		}

		/// <summary>
		/// Creates a localized error instance containing a caption, extended information and the source exception.
		/// </summary>
		/// <param name="localizedMessage">The localized message.</param>
		/// <param name="caption">The caption text.</param>
		/// <param name="extendedMessage">The extended message.</param>
		/// <param name="exception">An exception instance.</param>
		/// <returns>The created instance.</returns>
		public static LoginError CreateExtended(String localizedMessage, String caption, String extendedMessage, Exception exception)
		{
			return new LoginError(localizedMessage, caption, extendedMessage, exception);
		}

		/// <summary>
		/// Creates a localized error instance containing a caption, extended information and the source exception.
		/// </summary>
		/// <param name="exception">An exception instance.</param>
		/// <returns>The created instance.</returns>
		public static LoginError CreateFromException(Exception exception)
		{
			Robustness.ValidateArgumentNotNull(nameof(exception), exception);

			switch (exception)
			{
				// A cancellation is not a failure to report: callers receive null and should show
				// nothing.
				case CanceledException _:
					return null;
				// Only an aggregate with an inner exception is unwrapped; an empty one falls
				// through and is reported with its own message.
				case AggregateException aggregateExc when aggregateExc.InnerException != null:
					// The check spans the inner chain, so a cancellation nested at any depth also
					// yields null instead of an error.
					return ExceptionHelper.IsOfType(typeof(CanceledException), aggregateExc.InnerException, true) ?
						null :
						CreateFromException(aggregateExc.InnerException);
			}

			// HTTP client failures get the communication caption, credential failures the
			// bad-credentials text, and anything else the unknown-error caption.
			var caption = exception is EltenoHttpClientException ?
				Resources.ErrorCaption_CommunicationError :
				exception is AuthenticationException ?
					Resources.ErrorMessage_BadCredentials :
					Resources.ErrorCaption_UnknownError;

			// Falls back to the general error text when the exception carries no user message, so
			// the constructor's non-empty check passes.
			var messageLocalized = ExceptionHelper.GetuserMessageOrDefault(exception, Resources.ErrorMessage_GeneralError);

			// Details repeat the caption above the raw exception message, for example the
			// communication caption, a new line, then the HTTP error text.
			var messageExtended = $"{caption}{SisEnv.NewLine}{exception.Message}";

			return new LoginError(messageLocalized, caption, messageExtended, exception);
		}
	}
}
