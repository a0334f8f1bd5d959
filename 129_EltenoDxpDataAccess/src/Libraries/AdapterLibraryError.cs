using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Represents data library errors that cannot be represented as exceptions.</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryError {

		internal AdapterLibraryError(string message, string localizedShortMessage, string localizedShortDescription, AdapterLibraryErrorSeverity severity, string helpLinkUrl, string localizedHelpLinkText) {
			Message = message;
			// An empty or null localized short message falls back to the default resource text, so
			// LocalizedShortMessage is never empty unless that resource is.
			LocalizedShortMessage = string.IsNullOrEmpty(localizedShortMessage) ? Elteno.Dxp.Data.Access.Properties.Resources.AdapterLibraryError_DefaultShortMessage : localizedShortMessage;
			LocalizedShortDescription = localizedShortDescription;
			Severity = severity;
			HelpLinkUrl = helpLinkUrl;
			LocalizedHelpLinkText = localizedHelpLinkText;
		}

		/// <summary>Gets a short message describing the error, mark potentially sensitive data.</summary>
		public string Message {
			get;
		}

		/// <summary>Gets a localized short message describing the error.</summary>
		public string LocalizedShortMessage {
			get;
		}

		/// <summary>Gets a localized short description describing the error.</summary>
		public string LocalizedShortDescription {
			get;
		}

		/// <summary>Gets the severity of the error.</summary>
		public AdapterLibraryErrorSeverity Severity {
			get;
		}

		/// <summary>Gets a URL to a help page with more information about the error.</summary>
		public string HelpLinkUrl {
			get;
		}

		/// <summary>Gets a localized text for the help link.</summary>
		public string LocalizedHelpLinkText {
			get;
		}

		/// <summary>Initializes a new instance of the <see cref="Builder"/> class.</summary>
		/// <param name="message"><see cref="Message"/>.</param>
		public static Builder Create(string message) {
			// Only the message is required; every other field may stay null and the severity
			// defaults to Error.
			Robustness.ValidateArgumentNotNull(nameof(message), message);
			return new Builder(message);
		}

		/// <summary>Builds a <see cref="AdapterLibraryError"/> instance.</summary>
		[DataAccessApi]
		public sealed class Builder {
			private readonly string message;
			private string localizedShortMessage;
			private string localizedShortDescription;
			private string helpLinkUrl;
			private string localizedHelpLinkText;
			/// <summary>
			/// Severity starts at Error, so an error built without calling Severity is treated as
			/// Error.
			/// </summary>
			private AdapterLibraryErrorSeverity severity = AdapterLibraryErrorSeverity.Error;

			internal Builder(string message) {
				this.message = message;
			}

			/// <summary>Builds a <see cref="AdapterLibraryError"/> instance using the current properties.</summary>
			public AdapterLibraryError Build() {
				// Each call creates a new error from the current builder state, so later setter
				// calls do not change errors that were already built.
				return new AdapterLibraryError(message, localizedShortMessage, localizedShortDescription, severity, helpLinkUrl, localizedHelpLinkText);
			}

			/// <summary>Creates an <see cref="AdapterLibraryException"/> instance using the current properties. This method exists as a convenience feature if you'd rather want to throw an exception instead of returning an error.</summary>
			public AdapterLibraryException ToException() {
				// The exception carries the built error, and its user message comes from the
				// error's localized short message.
				return new AdapterLibraryException(Build());
			}

			/// <summary>Sets the <see cref="AdapterLibraryError.LocalizedShortMessage"/>.</summary>
			/// <param name="message"><see cref="AdapterLibraryError.LocalizedShortMessage"/>.</param>
			public Builder LocalizedShortMessage(string message) {
				// The null or empty check runs at build time, so passing null here still yields
				// the default short message.
				localizedShortMessage = message;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryError.LocalizedShortDescription"/>.</summary>
			/// <param name="message"><see cref="AdapterLibraryError.LocalizedShortDescription"/>.</param>
			public Builder LocalizedShortDescription(string message) {
				localizedShortDescription = message;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryError.HelpLinkUrl"/> and <see cref="AdapterLibraryError.LocalizedHelpLinkText"/>.</summary>
			/// <param name="link"><see cref="AdapterLibraryError.HelpLinkUrl"/>.</param>
			/// <param name="localizedText"><see cref="AdapterLibraryError.LocalizedHelpLinkText"/>.</param>
			public Builder HelpLink(string link, string localizedText) {
				// The URL and its text are set together so that a link never gets text meant for a
				// different link.
				helpLinkUrl = link;
				localizedHelpLinkText = localizedText;
				return this;
			}

			/// <summary>Sets the <see cref="AdapterLibraryError.Severity"/>. Default value is <see cref="AdapterLibraryErrorSeverity.Error"/>.</summary>
			/// <param name="severity"><see cref="AdapterLibraryError.Severity"/>.</param>
			public Builder Severity(AdapterLibraryErrorSeverity severity) {
				this.severity = severity;
				return this;
			}

			/// <summary>
			/// With this conversion, a method that returns an error can return the builder directly
			/// without calling Build.
			/// </summary>
			[DataAccessApi]
			public static implicit operator AdapterLibraryError(Builder b) {
				return b.Build();
			}

			/// <summary>
			/// With this conversion, a builder can be thrown directly, because it becomes an
			/// AdapterLibraryException.
			/// </summary>
			[DataAccessApi]
			public static implicit operator AdapterLibraryException(Builder b) {
				return b.ToException();
			}
		}
	}
}
