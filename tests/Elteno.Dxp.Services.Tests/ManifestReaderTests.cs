using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Elteno.Dxp.Services.Http;
using Xunit;

namespace Elteno.Dxp.Services.Tests
{
	/// <summary>
	/// Sets up the process-wide HTTP client once for the manifest tests.
	/// </summary>
	public sealed class HttpClientFixture : IDisposable
	{
		private readonly IDisposable client = ConnectorsHttpClientIntegration.InitializeHttpClientForTests();

		public void Dispose() => this.client.Dispose();
	}

	public class ManifestReaderTests : IClassFixture<HttpClientFixture>
	{
		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Answers one request under /elteno/ on 127.0.0.1 with the given XML and keeps the path asked for.
		/// </summary>
		private static Task<string> ServeOnce(int port, string xml)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add($"http://127.0.0.1:{port}/elteno/");
			listener.Start();
			return Task.Run(() =>
			{
				try
				{
					HttpListenerContext context = listener.GetContext();
					byte[] bytes = Encoding.UTF8.GetBytes(xml);
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.ContentLength64 = bytes.Length;
					// Mono's listener, closed below while the client may still read, writes a second
					// empty response on a kept-alive connection, which Mono's client reads as body.
					context.Response.KeepAlive = false;
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
					return context.Request.Url.PathAndQuery;
				}
				finally
				{
					listener.Close();
				}
			});
		}

		[Fact]
		public void GetReader_DownloadsAndReadsTheServerManifest()
		{
			int port = FreePort();
			Task<string> served = ServeOnce(port,
				"<manifest><server-info><version>40.1</version><product-version>14.0.2</product-version><display-name>Sales server</display-name>" +
				"<authentication-modes><web-sso/><username-and-password/></authentication-modes></server-info>" +
				"<client-login><allow-save-information>False</allow-save-information><offline-days-permitted>7</offline-days-permitted>" +
				"<show-login-dialog>always</show-login-dialog></client-login>" +
				"<monitoring-commit-period>soon</monitoring-commit-period>" +
				"<logging-categories><logging-category>audit</logging-category></logging-categories></manifest>");

			ServerInformation server = ManifestReader.GetReader(new Uri($"http://127.0.0.1:{port}/")).ServerInformation;

			Assert.True(served.Wait(TimeSpan.FromSeconds(10)));
			Assert.Equal("/elteno/manifest", served.Result);
			Assert.Equal(new Version(40, 1), server.TechnicalVersion);
			Assert.Equal("14.0.2", server.ProductVersion);
			Assert.Equal("Sales server", server.DisplayName);
			// The first known authentication mode counts; unknown ones are skipped.
			Assert.Equal(AuthenticationScheme.Basic, server.Authentication);
			Assert.False(server.IsRememberMeAllowed);
			Assert.Equal(7, server.OfflineDaysPermitted);
			Assert.Equal(LoginFormShowStyle.Always, server.LoginFormShowStyle);
			// A value that can't be read and one that is missing both take their defaults.
			Assert.Equal(TimeSpan.FromSeconds(600), server.MonitoringCommitPeriod);
			Assert.True(server.IsUserProvidedCredentialsAllowed);
			Assert.Equal(new[] { "audit" }, server.ServerLoggingCategories);
		}

		[Fact]
		public void GetReader_FailsOnAnUnreachableServerOrADocumentWithoutVersion()
		{
			int port = FreePort();
			ServeOnce(port, "<manifest><server-info><authentication-modes><username-and-password/></authentication-modes></server-info></manifest>");
			var noVersion = Assert.Throws<ManifestReader.ManifestWebException>(() => ManifestReader.GetReader(new Uri($"http://127.0.0.1:{port}/")));
			Assert.IsType<XmlException>(noVersion.InnerException);

			var unreachable = Assert.Throws<ManifestReader.ManifestWebException>(() => ManifestReader.GetReader(new Uri($"http://127.0.0.1:{FreePort()}/")));
			Assert.IsType<EltenoHttpClientException>(unreachable.InnerException);
			// The user message is the resource with the server address filled in.
			Assert.Contains(unreachable.Data.Values.Cast<object>(), v => v is string s && s.StartsWith(Properties.Resources.ManifestCouldNotConnect.Split('{')[0], StringComparison.Ordinal));
		}
	}
}
