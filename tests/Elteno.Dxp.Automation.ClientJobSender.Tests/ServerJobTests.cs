/*
 * Checks that EltenoServerJobExecutor.StartJob posts the job XML to the start endpoint and turns
 * the JSON reply into an ExecutionStatus. A local HttpListener on a free loopback port serves
 * exactly one request on a background task. It records the method, raw URL and body into locals
 * that the test reads only after that task ends. The executor builds requests through a factory
 * delegate. The test therefore chooses the base address and timeout, while the executor supplies
 * the relative path and a callback that sets method and body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Elteno.Dxp.Automation.JobBuilder;
using Elteno.Dxp.Web.Worker.Automation;
using Xunit;

namespace Elteno.Dxp.Automation.ClientJobSender.Tests
{
	/// <summary>
	/// The calls the sender makes to the server's automation services, against a small server on
	/// 127.0.0.1 that records each request and answers with a job status.
	/// </summary>
	public class ServerJobTests
	{
		/// <summary>
		/// Binding a listener to port 0 makes the system pick an unused port. The listener is
		/// stopped so that HttpListener can bind the same number.
		/// </summary>
		private static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void StartedJobIsPostedAndItsStatusRead()
		{
			int port = FreePort();
			var baseUri = new Uri("http://127.0.0.1:" + port + "/");
			using (var server = new HttpListener())
			{
				server.Prefixes.Add(baseUri.ToString());
				server.Start();
				string method = null, path = null, body = null;
				// GetContext blocks until the executor's request arrives. The task answers only
				// that one request and then ends.
				Task serving = Task.Run(() =>
				{
					HttpListenerContext context = server.GetContext();
					method = context.Request.HttpMethod;
					path = context.Request.RawUrl;
					using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
					{
						body = reader.ReadToEnd();
					}
					// A fixed JSON reply whose three fields the asserts below expect to find in
					// the returned ExecutionStatus.
					byte[] answer = Encoding.UTF8.GetBytes("{\"StatusCode\":\"Queued\",\"Message\":\"accepted\",\"JobId\":\"job-7\"}");
					context.Response.ContentType = "application/json";
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				});

				// The delegate gets the relative URL, a callback that configures the request, and
				// a flag that this factory does not use.
				var executor = new EltenoServerJobExecutor((relative, apply, duplicates) =>
				{
					var request = (HttpWebRequest)WebRequest.Create(new Uri(baseUri, relative));
					request.Timeout = 10000;
					apply(request);
					return (HttpWebResponse)request.GetResponse();
				});

				// The library path holds a space and an ampersand to show that the path query
				// value is percent-encoded, as /Jobs/Q1%20a%26b in the expected raw URL confirms.
				ExecutionStatus status = executor.StartJob("<as:Job xmlns:as=\"urn:tibco:elteno.dxp.automation\" />", "/Jobs/Q1 a&b", false);

				// Waiting on the task before any assert makes the task's writes to the captured
				// locals visible. The 10000 limit keeps a request that never arrives from hanging
				// the run.
				Assert.True(serving.Wait(10000));
				Assert.Equal("POST", method);
				Assert.Equal("/elteno/rest/as/job/start?path=/Jobs/Q1%20a%26b", path);
				Assert.Contains("urn:tibco:elteno.dxp.automation", body);
				Assert.Equal(ExecutionStatusCode.Queued, status.StatusCode);
				Assert.Equal("job-7", status.JobId);
				Assert.Equal("accepted", status.Message);
			}
		}
	}
}
