namespace Elteno.Dxp.Services
{
	/// <summary>
	/// Marks a client of one of the server's web services, so that <see cref="WebServiceCache"/>
	/// can create and keep one instance of it per server.
	/// </summary>
	internal interface IWebService
	{
	}
}
