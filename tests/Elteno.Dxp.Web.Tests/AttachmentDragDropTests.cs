using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Web.Forms.Visuals;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// A bookmark dropped on a page or visual, which the page names by the address of the
	/// attachment it was dragged from.
	/// </summary>
	public class AttachmentDragDropTests
	{
		/// <summary>
		/// The process's HTTP client, which the loader creates once before anything downloads.
		/// </summary>
		private static void CreateHttpClient()
		{
			Assembly services = Assembly.Load("Elteno.Dxp.Services");
			Type httpClient = services.GetType("Elteno.Dxp.Services.Http.HttpClient", true);
			if (httpClient.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) != null)
			{
				return;
			}
			Type clientType = services.GetType("Elteno.Dxp.Services.Http.EltenoHttpClient+ClientType", true);
			object settings = Activator.CreateInstance(services.GetType("Elteno.Dxp.Services.Http.HttpSettings", true),
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { Enum.Parse(clientType, "Professional") }, null);
			httpClient.GetMethod("Create", BindingFlags.Public | BindingFlags.Static).Invoke(null, new[] { settings });
		}

		/// <summary>
		/// The bookmark is fetched from a web server on this machine, and not from an address
		/// of another host.
		/// </summary>
		[Fact]
		public void InsertBookmark_FetchesFromThisMachineOnly()
		{
			// An address of this machine that is not its loopback one stands for another host.
			IPAddress outward = NetworkInterface.GetAllNetworkInterfaces()
				.Where(nic => nic.OperationalStatus == OperationalStatus.Up)
				.SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
				.Select(unicast => unicast.Address)
				.FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address));
			Assert.NotNull(outward);
			CreateHttpClient();

			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();

			var requests = new List<string>();
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add("http://*:" + port + "/");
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
								requests.Add(context.Request.Url.Query);
							}
							// An empty answer: nothing is inserted.
							context.Response.Close();
						}
					}
					catch (Exception)
					{
						// The listener was stopped.
					}
				}) { IsBackground = true }.Start();

				Assert.True(AttachmentDragDrop.HandleAttachmentDragDropModify(null, "InsertBookmark",
					"{\"bookmarkUri\":\"http://" + outward + ":" + port + "/?attachment=outward\"}", (bytes, args) => { }));
				Assert.True(AttachmentDragDrop.HandleAttachmentDragDropModify(null, "InsertBookmark",
					"{\"bookmarkUri\":\"http://localhost:" + port + "/?attachment=local\"}", (bytes, args) => { }));

				var watch = Stopwatch.StartNew();
				while (watch.ElapsedMilliseconds < 10000)
				{
					lock (requests)
					{
						if (requests.Contains("?attachment=local"))
						{
							break;
						}
					}
					Thread.Sleep(50);
				}
				// The address dropped first has had time to arrive too.
				Thread.Sleep(1000);

				lock (requests)
				{
					Assert.Equal(new[] { "?attachment=local" }, requests);
				}
			}
		}
	}
}
