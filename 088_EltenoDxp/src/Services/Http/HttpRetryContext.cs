using System;
using System.Net;
using System.Threading;

namespace Elteno.Dxp.Services.Http
{
	/// <summary>
	/// Decides whether a failed request to the server is tried again, and waits between the tries.
	/// A request that may already have reached the server is only tried again when duplicate
	/// requests are allowed.
	/// </summary>
	internal class HttpRetryContext
	{
		private const int MaxRetries = 3;
		private const int RetryDelayMilliseconds = 1000;
		private const int CancelCheckMilliseconds = 100;

		private readonly bool allowDuplicateRequests;
		private readonly Action checkCancelAction;
		private int retries;

		/// <summary>
		/// Creates a retry context for one call.
		/// </summary>
		/// <param name="allowDuplicateRequests">Whether a request that may have reached the server may be sent again.</param>
		/// <param name="checkCancelAction">Called while waiting; it throws to stop the wait.</param>
		public HttpRetryContext(bool allowDuplicateRequests, Action checkCancelAction)
		{
			this.allowDuplicateRequests = allowDuplicateRequests;
			this.checkCancelAction = checkCancelAction;
		}

		/// <summary>
		/// True when the failure is likely transient and fewer than the allowed number of retries
		/// have been made; each true answer counts as one retry.
		/// </summary>
		public bool ShouldRetry(HttpWebRequest request, Exception exception)
		{
			if (retries >= MaxRetries || !(exception is WebException webException))
			{
				return false;
			}

			bool retry;
			switch (webException.Status)
			{
				// The request never reached the server, so sending it again duplicates nothing.
				case WebExceptionStatus.ConnectFailure:
				case WebExceptionStatus.NameResolutionFailure:
				case WebExceptionStatus.ProxyNameResolutionFailure:
				case WebExceptionStatus.SendFailure:
					retry = true;
					break;
				case WebExceptionStatus.Timeout:
				case WebExceptionStatus.ReceiveFailure:
				case WebExceptionStatus.ConnectionClosed:
				case WebExceptionStatus.KeepAliveFailure:
					retry = allowDuplicateRequests;
					break;
				case WebExceptionStatus.ProtocolError:
					HttpStatusCode? status = (webException.Response as HttpWebResponse)?.StatusCode;
					retry = status == HttpStatusCode.ServiceUnavailable ||
						(allowDuplicateRequests && (status == HttpStatusCode.BadGateway || status == HttpStatusCode.GatewayTimeout));
					break;
				default:
					retry = false;
					break;
			}

			if (retry)
			{
				retries++;
			}

			return retry;
		}

		/// <summary>
		/// How long the next wait lasts: longer after each retry.
		/// </summary>
		public int DelayMilliseconds => RetryDelayMilliseconds * Math.Max(1, retries);

		/// <summary>
		/// Waits longer after each retry, checking for cancellation while waiting.
		/// </summary>
		public void WaitBeforeNextRetry()
		{
			int remaining = DelayMilliseconds;
			while (remaining > 0)
			{
				checkCancelAction?.Invoke();
				int step = Math.Min(CancelCheckMilliseconds, remaining);
				Thread.Sleep(step);
				remaining -= step;
			}
		}
	}
}
