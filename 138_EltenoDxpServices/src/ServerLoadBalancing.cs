using System;
using System.Net;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// Load balancing of the requests of the SOAP clients built on <see cref="System.Web.Services.Protocols.SoapHttpClientProtocol"/>
	/// for one server: sends a request to the least loaded registered server and feeds each answer
	/// back into <see cref="Servers"/>.
	/// </summary>
	internal sealed class ServerLoadBalancing
	{
		private readonly ServerInformation serverInformation;

		public ServerLoadBalancing(ServerInformation serverInformation)
		{
			Robustness.ValidateArgumentNotNull(nameof(serverInformation), serverInformation);

			this.serverInformation = serverInformation;
		}

		/// <summary>
		/// Moves a request for this server to the server chosen by load balancing, keeping path and
		/// query. Requests for other hosts, or while load balancing is off, stay as they are.
		/// </summary>
		public Uri LoadBalanceRequest(Uri uri)
		{
			Robustness.ValidateArgumentNotNull(nameof(uri), uri);

			if (!uri.IsAbsoluteUri || !Servers.LoadBalancingEnabled || Servers.TryGetSpecificServerInformation(uri) == null
				|| Uri.Compare(uri, this.serverInformation.Uri, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
			{
				return uri;
			}

			return Servers.LoadBalanceUri(new Uri(uri.PathAndQuery, UriKind.Relative));
		}

		/// <summary>
		/// Feeds a response's utilization headers into load balancing, and clears the server's errors.
		/// </summary>
		public void UpdateLoadBalancingInformation(WebResponse response)
		{
			if (response is HttpWebResponse httpResponse)
			{
				Servers.UpdateLoadBalancingInformation(httpResponse);
			}
		}

		/// <summary>
		/// Feeds a failed request into load balancing: counts an error unless the server answered.
		/// </summary>
		public void UpdateLoadBalancingInformation(WebException exception)
		{
			Robustness.ValidateArgumentNotNull(nameof(exception), exception);

			Servers.UpdateLoadBalancingInformation(exception, exception.Response?.ResponseUri);
		}
	
		/// <summary>
		/// Tells whether a failed request was turned away by a load balancer that names another
		/// address for it (a redirect or "service unavailable" with a Location header); gives that
		/// address and the HTTP status.
		/// </summary>
		public static bool TryGetRequestUri(WebException exception, out Uri requestUri, out int statusCode)
		{
			requestUri = null;
			statusCode = 0;
			if (!(exception?.Response is HttpWebResponse response))
				return false;

			statusCode = (int)response.StatusCode;
			string location = response.Headers[HttpResponseHeader.Location];
			bool rejected = (statusCode >= 300 && statusCode < 400) || response.StatusCode == HttpStatusCode.ServiceUnavailable;
			return rejected && !string.IsNullOrEmpty(location) && Uri.TryCreate(response.ResponseUri, location, out requestUri);
		}
	}
}
