namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	/// <summary>
	/// Status codes for a Google authentication request.
	/// </summary>
	internal enum GoogleAuthenticationStatus
	{
		/// <summary>
		/// The authentication request succeeded.
		/// </summary>
		Authenticated = 0,

		/// <summary>
		/// The authentication request was canceled due to user action.
		/// </summary>
		Canceled = 1,

		/// <summary>
		/// The authentication request failed, but the failure is likely transient.
		/// </summary>
		Failed = 2,

		/// <summary>
		/// The authentication request failed and the failure is unlikely to resolve without user action.
		/// </summary>
		Severe = 3
	}
}
