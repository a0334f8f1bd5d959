/*
 * Checks that a WebServer given a port range of one port listens on exactly that port. The test
 * picks a free port and sets the three port settings on the shared Settings.Default. It then reads
 * the server's private prefixes field by reflection and puts the old settings back afterward.
 */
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
using Settings = Elteno.Dxp.Application.Properties.Settings;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The port range an administrator gives the client's web server (WebServerPortFrom to
	/// WebServerPortTo), which includes both ends.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class WebServerPortRangeTests
	{
		[Fact]
		public void WebServer_GivenARangeOfOnePort_ListensOnThatPort()
		{
			System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(WebServer).Assembly.Location), "WebView"));
			// Binding to port 0 lets the system choose a free port; the listener is stopped at
			// once so the server can take that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			var settings = Settings.Default;
			// The old values are saved so the finally block can restore them for the other tests
			// in the same collection.
			object from = settings["WebServerPortFrom"], to = settings["WebServerPortTo"], count = settings["WebServerPortAllocationCount"];
			// From and To are equal, so the range, which includes both ends, holds exactly one
			// port.
			settings["WebServerPortFrom"] = port;
			settings["WebServerPortTo"] = port;
			// The allocation count is set to one to match the single port in the range.
			settings["WebServerPortAllocationCount"] = 1;
			try
			{
				using (var server = new WebServer(new WebViewRegistry(), new WebViewResources(), new ModulesService(new ClientModule[0]), new UploadFileManager()))
				{
					var prefixes = (System.Collections.Generic.IReadOnlyList<Uri>)typeof(WebServer)
						.GetField("prefixes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
					// There must be exactly one prefix, and it must be on the chosen port.
					Assert.Equal(new[] { port }, prefixes.Select(uri => uri.Port).ToArray());
				}
			}
			finally
			{
				settings["WebServerPortFrom"] = from;
				settings["WebServerPortTo"] = to;
				settings["WebServerPortAllocationCount"] = count;
			}
		}
	}
}
