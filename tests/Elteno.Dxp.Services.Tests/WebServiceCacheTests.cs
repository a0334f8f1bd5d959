/*
 * Checks that each WebServiceCache creates services bound to the server it was built for, and that
 * it hands back the same instance on repeated requests. ServerBoundService has only a non-public
 * constructor taking the cache and the server, so the cache itself has to reach that constructor.
 */
using System;
using Xunit;

namespace Elteno.Dxp.Services.Tests
{
	public class WebServiceCacheTests
	{
		private sealed class ServerBoundService : IWebService
		{
			private ServerBoundService(WebServiceCache cache, ServerInformation server)
			{
				Server = server;
			}

			public ServerInformation Server { get; }
		}

		private static ServerInformation Server(string address)
		{
			// The address is passed both as the Uri and as a later string argument.
			return new ServerInformation(
				new Uri(address), new Version(40, 0), AuthenticationScheme.Basic, default(AuthenticationSchemeSubType),
				true, false, false, default(LoginFormShowStyle), 0, null, null, null, 0, 0, null, null, null, null, false, null, address, null);
		}

		[Fact]
		public void EachCacheGivesClientsOfItsOwnServer()
		{
			ServerInformation first = Server("http://first.localhost/");
			ServerInformation second = Server("http://second.localhost/");
			var firstCache = new WebServiceCache(first);
			var secondCache = new WebServiceCache(second);

			Assert.Same(first, firstCache.GetWebService<ServerBoundService>().Server);
			Assert.Same(second, secondCache.GetWebService<ServerBoundService>().Server);
			Assert.Same(secondCache.GetWebService<ServerBoundService>(), secondCache.GetWebService<ServerBoundService>());
		}
	}
}
