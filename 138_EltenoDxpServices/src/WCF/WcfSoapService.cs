using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.WCF;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// A WCF client of one of the web services of a given server, acting for a principal. The
	/// client is built against <paramref name="server"/>'s address; the calls go through
	/// <see cref="EltenoWcfClient{TServiceClass, TServiceInterface}"/>.
	/// </summary>
	/// <typeparam name="TServiceClass">The generated WCF client class.</typeparam>
	/// <typeparam name="TServiceInterface">The generated service contract.</typeparam>
	internal abstract class WcfSoapService<TServiceClass, TServiceInterface> : EltenoWcfClient<TServiceClass, TServiceInterface>, IWebService
		where TServiceClass : ClientBase<TServiceInterface>, new()
		where TServiceInterface : class
	{
		/// <summary>
		/// Creates the client.
		/// </summary>
		/// <param name="server">The server whose service is called.</param>
		/// <param name="principal">The principal the calls are made for.</param>
		/// <param name="serviceUrlName">The name of the service, relative to the server's web services address.</param>
		/// <param name="serviceCreation">Creates the WCF client class.</param>
		/// <param name="timeout">Timeout for the calls in milliseconds; -1 for the default.</param>
		protected WcfSoapService(ServerInformation server, EltenoPrincipal principal, string serviceUrlName, Func<Binding, EndpointAddress, TServiceClass> serviceCreation, int timeout)
			: base(principal, serviceUrlName, (binding, address) => serviceCreation(binding, new EndpointAddress(ValidateServer(server).GetWebServicesUri(serviceUrlName))), timeout, true)
		{
			Server = server;
		}

		/// <summary>
		/// The server whose service is called.
		/// </summary>
		protected ServerInformation Server { get; }

		private static ServerInformation ValidateServer(ServerInformation server)
		{
			Robustness.ValidateArgumentNotNull(nameof(server), server);
			return server;
		}
	}
}
