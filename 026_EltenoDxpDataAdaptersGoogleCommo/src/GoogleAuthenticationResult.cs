/*
 * Holds the outcome of one authentication attempt: either a credential on success, or a status
 * with optional short and detailed messages.
 */
namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal class GoogleAuthenticationResult
	{
		#region Public Properties

		public GoogleUserCredential Result { get; }
		public string DetailedMessage { get; }
		public string Message { get; }
		public GoogleAuthenticationStatus Status { get; }

		#endregion

		#region Constructors

		public GoogleAuthenticationResult(
			GoogleUserCredential result,
			GoogleAuthenticationStatus status,
			string message,
			string detailedMessage)
		{
			this.Result = result;
			this.Status = status;
			this.Message = message;
			this.DetailedMessage = detailedMessage;
		}
		/// <summary>
		/// A success result always carries Authenticated and no messages.
		/// </summary>
		public GoogleAuthenticationResult(GoogleUserCredential result)
			: this(
				  result,
				  GoogleAuthenticationStatus.Authenticated,
				  message: null,
				  detailedMessage: null)
			{ }

		/// <summary>
		/// Results built through this constructor carry no credential.
		/// </summary>
		public GoogleAuthenticationResult(
			GoogleAuthenticationStatus status,
			string message = null,
			string detailedMessage = null)
			: this(
				result: null,
				status: status,
				message: message,
				detailedMessage: detailedMessage)
			{ }
		#endregion Constructors
	}
}
