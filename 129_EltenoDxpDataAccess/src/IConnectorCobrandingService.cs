using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Provides access to co-branding services for connectors.
	/// </summary>
	[DataAccessApi]
	public interface IConnectorCobrandingService {

		/// <summary>
		/// Gets the OAuth authentication response page that should be used for the response sent at the end of the OAuth handshake.
		/// </summary>
		/// <param name="hasError">If true, the caller is indicating the response page should reflect that the OAuth authentication
		/// encountered some kind of error.</param>
		/// <returns>Contents of the web page.</returns>
		string GetOAuthAuthenticationResponsePage(bool hasError);
	}
}
