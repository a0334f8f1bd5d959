namespace Elteno.Dxp.Data.Adapters.Odbc {
	/// <summary>
	/// A simple wrapper around a string that contains a sanitized odbc connection string, i.e. no passwords. The
	/// implicit operator makes it transparently compatible with normal string usage.
	/// </summary>
	internal sealed class SanitizedConnectionString {
		/// <summary>
		/// Callers pass a string that has already been sanitized; the constructor does no
		/// sanitizing itself.
		/// </summary>
		public SanitizedConnectionString(string sanitizedString) {
			this.sanitizedString = sanitizedString;
		}

		/// <summary>
		/// Lets the wrapper be used wherever a string is expected, without an explicit unwrap.
		/// </summary>
		public static implicit operator string(SanitizedConnectionString obj) {
			return obj.sanitizedString;
		}

		private readonly string sanitizedString;
	}
}
