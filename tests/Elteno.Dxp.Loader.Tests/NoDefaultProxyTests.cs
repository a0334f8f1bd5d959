/*
 * Checks that an EltenoHttpRequest can be created while proxy credentials are set and
 * WebRequest.DefaultWebProxy is null. Both process-wide values are saved first and restored in the
 * finally block, so later tests see them unchanged even when the assertion fails.
 */
using System;
using System.Net;
using Elteno.Dxp.Services.Http;
using Xunit;

namespace Elteno.Dxp.Loader.Tests
{
	/// <summary>
	/// Requests made with proxy credentials set while the process has no default proxy.
	/// </summary>
	public partial class LoaderTests
	{
		[Fact]
		public void RequestWithProxyCredentialsIsCreatedWithoutADefaultProxy()
		{
			IWebProxy defaultProxy = WebRequest.DefaultWebProxy;
			ICredentials proxyCredentials = EltenoHttpClient.Instance.Settings.ProxyCredentials;
			try
			{
				WebRequest.DefaultWebProxy = null;
				EltenoHttpClient.Instance.Settings.ProxyCredentials = new NetworkCredential("proxyuser", "proxypassword");

				using (EltenoHttpRequest request = EltenoHttpRequest.Create(new Uri("http://127.0.0.1/elteno/manifest")))
				{
					Assert.Equal(new Uri("http://127.0.0.1/elteno/manifest"), request.Uri);
				}
			}
			finally
			{
				EltenoHttpClient.Instance.Settings.ProxyCredentials = proxyCredentials;
				WebRequest.DefaultWebProxy = defaultProxy;
			}
		}
	}
}
