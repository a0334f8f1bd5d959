/*
 * Wraps an HTTP content object and optional header strings as a read result; the content is
 * disposed with this result only if it was never handed out through GetContentCore.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
	internal sealed class HttpContentReadResult : ReadResult
	{
		public HttpContentReadResult(HttpContent content)
		{
			disposeTracker = DisposeTrackerLog<HttpContentReadResult>.CreateDisposeTracker();
			this.content = Robustness.ValidateNotNull(content);
			headers = Array.Empty<string>();
		}

		public HttpContentReadResult(HttpContent content, string[] headers)
		{
			disposeTracker = DisposeTrackerLog<HttpContentReadResult>.CreateDisposeTracker();
			this.content = Robustness.ValidateNotNull(content);
			// Null headers become an empty array, so HttpHeaders never returns null.
			this.headers = headers ?? System.Array.Empty<string>();
		}

		public override string[] HttpHeaders => headers;

		protected override void Dispose(bool disposing)
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);

			if(!getContentCalled)
			{
				((IDisposable)content)?.Dispose();
			}
			
			base.Dispose(disposing);
		}

		protected override HttpContent GetContentCore()
		{
			// Once handed out, the content belongs to the caller, which is why Dispose then leaves
			// it alone.
			getContentCalled = true;
			return content;
		}

		private readonly Elteno.Dxp.Application.HttpContent content;
		private readonly string[] headers;
		private bool getContentCalled;
		private DisposeTracker disposeTracker;
	}
}
