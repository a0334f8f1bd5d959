using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The web server's proxy for the cloud folders (tsc, synergy, ...) that the web client's page
	/// reads through it.
	/// The proxy makes its requests with the process's HTTP client, as the program creates it.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class WebServerMeshProxyTests : IClassFixture<LibraryTests.HttpClients>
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
		/// A server on this machine that answers every request with its name and counts them.
		/// </summary>
		private static HttpListener Serve(string name, int port, List<string> requests)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext context = listener.GetContext();
						lock (requests)
						{
							requests.Add(name + " " + context.Request.Url.PathAndQuery);
						}
						byte[] body = Encoding.UTF8.GetBytes(name);
						context.Response.OutputStream.Write(body, 0, body.Length);
						context.Response.Close();
					}
				}
				catch (Exception)
				{
					// The listener was stopped.
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		private static string Get(string url, string meshServer)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Proxy = null;
			if (meshServer != null)
			{
				request.Headers["X-Mesh-Server"] = meshServer;
			}
			request.Headers["Authorization"] = "Bearer token";
			try
			{
				using (var response = request.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream()))
				{
					return reader.ReadToEnd();
				}
			}
			catch (WebException e)
			{
				return e.Status + " " + (e.Response as HttpWebResponse)?.StatusCode;
			}
		}

		/// <summary>
		/// A request to a cloud folder reaches the cloud server the client was given, and not a
		/// server that the request itself names.
		/// </summary>
		[Fact]
		public void MeshProxy_ForwardsToTheClientsCloudServerOnly()
		{
			Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(typeof(WebServer).Assembly.Location), "WebView"));
			var requests = new List<string>();
			int cloudPort = FreePort();
			int otherPort = FreePort();
			using (var cloud = Serve("cloud", cloudPort, requests))
			using (var other = Serve("other", otherPort, requests))
			using (var server = new WebServer(new WebViewRegistry(), new WebViewResources(), new ModulesService(new ClientModule[0]), new UploadFileManager()))
			{
				server.SetCloudResourceServer(new Uri("http://localhost:" + cloudPort + "/"));
				var prefixes = (IReadOnlyList<Uri>)typeof(WebServer)
					.GetField("prefixes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(server);
				string baseUrl = prefixes[0].ToString().TrimEnd('/');

				Assert.Equal("cloud", Get(baseUrl + "/tsc/app.js", null));
				Assert.Equal("cloud", Get(baseUrl + "/synergy/api", "http://localhost:" + cloudPort));
				Assert.NotEqual("other", Get(baseUrl + "/tsc/app.js", "http://localhost:" + otherPort));

				lock (requests)
				{
					Assert.Equal(new[] { "cloud /tsc/app.js", "cloud /synergy/api" }, requests);
				}
			}
		}
	}
}
