namespace Elteno.Dxp.Services
{
	/// <summary>
	/// A principal that acts for a user trusted by login name alone (a back-end service acting for
	/// that user), and so carries the name the user logs in with.
	/// </summary>
	internal interface ITrustLoginNamePrincipal
	{
		/// <summary>
		/// The login name of the user the principal acts for.
		/// </summary>
		string TrustLoginName { get; }
	}
}
