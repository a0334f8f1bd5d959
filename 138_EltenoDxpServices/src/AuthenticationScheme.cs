namespace Elteno.Dxp.Services
{
	/// <summary>
	/// The way a client signs in to the server, as the server manifest names it under
	/// authentication-modes.
	/// </summary>
	internal enum AuthenticationScheme
	{
		/// <summary>User name and password ("username-and-password").</summary>
		Basic,

		/// <summary>Windows integrated sign-in ("kerberos", "ntlm" or "integrated-authentication").</summary>
		IntegratedWindowsAuthentication,

		/// <summary>A client certificate ("client-certificate").</summary>
		ClientCertificate,

		/// <summary>The server's own OAuth2 sign-in through a browser ("sf-oauth2").</summary>
		EltenoOAuth2,

		/// <summary>The server's own OAuth2 sign-in with a password grant ("sf-password-oauth2").</summary>
		EltenoOAuth2Password,

		/// <summary>OAuth2 through the cloud security service ("sf-tsc-oauth2").</summary>
		EltenoTscOAuth2,

		/// <summary>Trust between back-end services ("sf-backend-trust").</summary>
		EltenoBackendTrust,

		/// <summary>A cluster of servers ("cluster"): users log in through one of its public endpoints.</summary>
		Cluster
	}
}
