/*
 * Serves exactly one HTTP request on a free loopback port on a background task. It stores the
 * request body and replies with the given SOAP body wrapped in an envelope. Callers use
 * WaitForRequest before reading RequestBody, because the body is set on the serving task.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Elteno.Dxp.Services.Tests
{
	/// <summary>
	/// A one-request SOAP server on 127.0.0.1 for the tests: it keeps the body the client sent
	/// and answers with a given SOAP body (or a fault).
	/// </summary>
	internal sealed class SoapServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		private readonly Task serving;

		public SoapServer(string responseBody, int statusCode = 200)
		{
			// A TcpListener bound to port 0 gets a free port from the system; it is stopped at
			// once so the HttpListener can take that port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			this.Address = $"http://127.0.0.1:{port}/elteno/ws/";
			this.listener.Prefixes.Add(this.Address);
			this.listener.Start();
			this.serving = Task.Run(() =>
			{
				HttpListenerContext context = this.listener.GetContext();
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					this.RequestBody = reader.ReadToEnd();
				}
				byte[] bytes = Encoding.UTF8.GetBytes(
					"<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" + responseBody + "</s:Body></s:Envelope>");
				context.Response.StatusCode = statusCode;
				context.Response.ContentType = "text/xml; charset=utf-8";
				// The content length comes from the encoded bytes, not from the string's character
				// count.
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			});
		}

		public string Address { get; }

		public string RequestBody { get; private set; }

		/// <summary>
		/// Returns once the serving task ends or after ten seconds, whichever comes first.
		/// </summary>
		public void WaitForRequest() => this.serving.Wait(TimeSpan.FromSeconds(10));

		public void Dispose()
		{
			this.listener.Close();
		}
	}
}
