using System;
using System.IO;
using System.Threading.Tasks;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Json;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// What a canvas pushing images over the web socket learns from its channel when a send fails.
	/// </summary>
	public class WebSocketChannelSendTests
	{
		private sealed class BrokenSocket : IWebSocketSend
		{
			public bool WebSocketEnabled() => true;

			public Task WebSocketSend(string type, JsonBundle bundle, IReadResult data, Action<bool> ack = null)
			{
				var failed = new TaskCompletionSource<int>();
				failed.SetException(new IOException("The connection was closed."));
				return failed.Task;
			}
		}

		[Fact]
		public void FailedSendFaultsTheTaskAndFreesTheChannel()
		{
			var channel = new WebSocketChannel(new BrokenSocket(), 3);

			Task sent = channel.Send("PushRenderResult", new JsonBundle(), null);

			var error = Assert.Throws<AggregateException>(() => sent.Wait(5000));
			Assert.IsType<IOException>(error.GetBaseException());
			// The next message may go out although the previous one failed.
			Assert.Throws<AggregateException>(() => channel.Send("PushRenderResult", new JsonBundle(), null).Wait(5000));
		}
	}
}
