using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The client's own web server, which serves its web views on ports searched from the
	/// configured start port (8000 by default).
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class WebServerTests
	{
		private static int[] Ports(WebServer server)
		{
			var prefixes = (System.Collections.Generic.IReadOnlyList<Uri>)typeof(WebServer)
				.GetField("prefixes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
			return prefixes.Select(uri => uri.Port).ToArray();
		}

		/// <summary>
		/// A client whose first port another program holds starts its web server on the ports
		/// after it.
		/// </summary>
		[Fact]
		public void WebServer_WhoseFirstPortIsTaken_TakesTheNextOnes()
		{
			// The web server serves its pages from the WebView folder beside the application.
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(WebServer).Assembly.Location), "WebView"));
			var modules = new ModulesService(new ClientModule[0]);
			int first;
			using (var probe = new WebServer(new WebViewRegistry(), new WebViewResources(), modules, new UploadFileManager()))
			{
				first = Ports(probe)[0];
			}
			var other = new TcpListener(IPAddress.Loopback, first);
			other.Start();
			try
			{
				using (var server = new WebServer(new WebViewRegistry(), new WebViewResources(), modules, new UploadFileManager()))
				{
					int[] ports = Ports(server);
					Assert.NotEmpty(ports);
					Assert.True(ports.Min() > first);
					// It answers on its own port.
					using (var client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, ports[0]);
						Assert.True(client.Connected);
					}
				}
			}
			finally
			{
				other.Stop();
			}
		}
	}
}
