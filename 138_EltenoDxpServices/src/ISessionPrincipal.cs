namespace Elteno.Dxp.Services
{
	/// <summary>
	/// A principal bound to one server session, whose id is logged with each SOAP call it makes.
	/// </summary>
	internal interface ISessionPrincipal
	{
		/// <summary>
		/// The id of the server session the principal acts in.
		/// </summary>
		string SessionId { get; }
	}
}
