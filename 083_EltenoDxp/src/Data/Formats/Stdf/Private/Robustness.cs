using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Elteno.Dxp.Data.Formats.Stdf.Private {
	[DoNotUseOutsideAssembly]
	internal sealed class Robustness {
		/// <summary>
		/// Constructs an ArgumentException with the given message.
		/// </summary>
		/// <param name="message">The localizable string to embed in the exception. </param>
		/// <param name="args">The format params.</param>
		/// <returns>An ArgumentException.</returns>
		public static ArgumentException ArgumentException(string message, params object[] args) {
			// Messages are formatted with the invariant culture, so the same text results whatever
			// the thread culture is. Braces in the message must be valid format placeholders, or
			// string.Format throws.
			return new ArgumentException(string.Format(CultureInfo.InvariantCulture, message, args));
		}

		/// <summary>
		/// Constructs an InvalidOperationException with the given message.
		/// </summary>
		/// <param name="message">The localizable string to embed in the exception.</param>
		/// <param name="args">The format params.</param>
		/// <returns>An InvalidOperationException.</returns>
		public static InvalidOperationException InvalidOperationException(string message, params object[] args) {
			return new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, message, args));
		}

		/// <summary>
		/// Constructs a FormatException with the given message.
		/// </summary>
		/// <param name="message">The localizable string to embed in the exception.</param>
		/// <param name="args">The format params.</param>
		/// <returns>A FormatException.</returns>
		public static FormatException FormatException(string message, params object[] args) {
			return new FormatException(string.Format(CultureInfo.InvariantCulture, message, args));
		}

		/// <summary>
		/// Constructs an ObjectDisposedException with the given message.
		/// </summary>
		/// <param name="message">The localizable string to embed in the exception.</param>
		/// <param name="args">The format params.</param>
		/// <returns>An ObjectDisposedException</returns>
		public static ObjectDisposedException ObjectDisposedException(string message, params object[] args) {
			return new ObjectDisposedException(string.Format(CultureInfo.InvariantCulture, message, args));
		}

		/// <summary>
		/// Throws ArgumentNullException with the given parameter name, which should match the
		/// caller's actual parameter.
		/// </summary>
		public static void ValidateNotNull(string paramName, object param) {
			if (param == null) {
				throw new ArgumentNullException(paramName);
			}
		}

		/// <summary>
		/// Both null and empty input throw a plain ArgumentException. The name is passed as the
		/// message, not as ParamName.
		/// </summary>
		public static void ValidateNotNullOrEmpty(string paramName, string param) {
			if (string.IsNullOrEmpty(param)) {
				throw new ArgumentException(paramName);
			}
		}
	}
}
