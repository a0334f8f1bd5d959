using System.Net;
using System.Text;

namespace Elteno.Dxp.Data.Access {

	using Elteno.Dxp.Internal;

	/// <summary>
	/// Filter that adds basic authentication to a WebRequest.
	/// </summary>
	///
	[DataAccessApi]
	public sealed class BasicAuthenticationFilter : WebRequestFilter {
		private readonly string username;
		private readonly string password;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		/// <param name="username">The username.</param>
		/// <param name="password">The password.</param>
		public BasicAuthenticationFilter(string username, string password) {
			this.username = username;
			this.password = password;
		}

		/// <summary>
		/// Modifies the specified Web request to use basic authentication.
		/// </summary>
		/// <param name="request">The request to modify.</param>
		/// <param name="errorMessage">Set if the modification fails.</param>
		/// <returns>True if successful, else false, and true is returned.</returns>
		protected override bool TryModifyCore(WebRequest request, out string errorMessage) {
			// Basic credentials are the UTF-8 bytes of "username:password" in Base64. For example,
			// "a" and "b" give "a:b", which encodes to "YTpi". A colon inside the username makes
			// the split point ambiguous.
			string credentials = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(this.username + ":" + this.password));
			// Setting the header through the indexer replaces any Authorization value already on
			// the request.
			request.Headers[HttpRequestHeader.Authorization] = "Basic " + credentials;
			errorMessage = null;
			// This filter never fails, so the error message is always null.
			return true;
		}
	}
}
