using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Access.Libraries {

	/// <summary>Represents an error that occurs in a data library item. This is the literal type used in the public API for throwing errors (in the same way <see cref="ArgumentException"/> is used in many public APIs).</summary>
	[DataAccessApi]
	public sealed class AdapterLibraryException : Exception {

		/// <summary>Initializes a new instance of the <see cref="AdapterLibraryException"/> class.</summary>
		public AdapterLibraryException() : this((string)null) {
		}

		/// <summary>Initializes a new instance of the <see cref="AdapterLibraryException"/> class.</summary>
		/// <param name="message">An error message.</param>
		public AdapterLibraryException(string message) : this(message, null) {
		}

		/// <summary>Initializes a new instance of the <see cref="AdapterLibraryException"/> class.</summary>
		/// <param name="message">An error message.</param>
		/// <param name="innerException">The exception that is the root of the current exception, if any. This parameter is optional.</param>
		public AdapterLibraryException(string message, Exception innerException) : this((AdapterLibraryError)AdapterLibraryError.Create(message ?? string.Empty), innerException) {
		}

		/// <summary>Initializes a new instance of the <see cref="AdapterLibraryException"/> class.</summary>
		/// <param name="error">An error.</param>
		public AdapterLibraryException(AdapterLibraryError error) : this(error, null) {
		}

		/// <summary>Initializes a new instance of the <see cref="AdapterLibraryException"/> class.</summary>
		/// <param name="error">An error.</param>
		/// <param name="innerException">The exception that is the root of the current exception, if any. This parameter is optional.</param>
		public AdapterLibraryException(AdapterLibraryError error, Exception innerException) : base(error.Message, innerException) {
			// The localized short message becomes the user-facing text, while the base Message
			// keeps the raw message, which may be sensitive.
			ExceptionHelper.SetUserMessage(this, error.LocalizedShortMessage, true);
			// A null error fails before this line, because the base constructor call reads
			// error.Message first.
			Error = error;
		}

		/// <summary>Gets the error associated with all the info of the error, sensitive and non-sensitive/localized.</summary>
		public AdapterLibraryError Error { get; }
	}
}
