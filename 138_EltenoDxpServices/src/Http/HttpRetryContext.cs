using System;
using System.Net;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Services.Http
{
	/// <summary>
	/// Retry logic for http connections in <see cref="EltenoHttpClient"/>.
	/// </summary>
	internal class HttpRetryContext
	{
		protected static readonly ILog Log = LogManager.GetLogger(typeof(HttpRetryContext));
		private static readonly int RetryJitterMs = HttpSettings.RetryAttemptJitterMilliseconds;
		private static readonly int DefaultRetryDelayMs = HttpSettings.RetryAttemptDelayMilliseconds;
		private static readonly int DefaultMaxRetry = HttpSettings.NoOfRetries;
		private readonly RetryOptions options;
		private Random random;
		private int retryDelayFromServerSeconds = -1;

		/// <summary>
		/// A set RetryDelay overrides the configured default; values above int range in
		/// milliseconds would overflow the cast.
		/// </summary>
		private int RetryDelayMs => options == null || !options.IsRetryDelaySet ? DefaultRetryDelayMs : (int)options.RetryDelay.TotalMilliseconds;
		public bool AllowRetryToCauseDuplicateRequests => options != null && options.AllowRetryToCauseDuplicateRequests;
		protected int MaxRetries => options == null || !options.IsMaxNoOfRetrySet ? DefaultMaxRetry : options.MaxNoOfRetry;
		public string RequestLoggingFunctionNameExtra => String.IsNullOrEmpty(options?.RequestLoggingFunctionName) ? null : " '" + options?.RequestLoggingFunctionName + "'";
		/// <summary>
		/// Property used internally to know how many retries have been done.
		/// </summary>
		protected int Retries { get; set; }
		/// <summary>
		/// Request Id that should be used in the actual retry that succeeds.
		/// </summary>
		public string RequestIdOfOriginalRequest { get; private set; }

		/// <summary>
		/// Creates a new retry context.
		/// </summary>
		/// <param name="options">Retry options</param>
		public HttpRetryContext(RetryOptions options)
		{
			this.options = options;
		}

		/// <summary>
		/// Waits a (backed off) amount of time before making a new attempt.
		/// </summary>
		public void WaitBeforeNextRetry(EltenoHttpRequest request)
		{
			if (request != null)
				RequestIdOfOriginalRequest = request.Id;
			options?.OnRetryAction?.Invoke();
			int noOfMilliSeconds;
			if (retryDelayFromServerSeconds >= 0)
			{
				noOfMilliSeconds = retryDelayFromServerSeconds * 1000;
				// A server delay applies to one wait only, then back-off resumes.
				retryDelayFromServerSeconds = -1;
			}
			else
			{
				// The first retry counted by ShouldRetry waits nothing unless the server sent
				// Retry-After; Retries is never 0 here after a normal retry.
				if (Retries == 0)
					return;
				// Linear back-off: with a 2000 ms delay, the third retry waits up to 4000 ms plus
				// jitter.
				noOfMilliSeconds = (Retries - 1) * RetryDelayMs;
			}

			this.random ??= new Random();
			// The wait is random in [0, delay + jitter), so the back-off value is an upper bound,
			// not a minimum. A server Retry-After is likewise randomized downwards.
			SleepWhileCheckCancel(this.random.Next(noOfMilliSeconds + RetryJitterMs));
		}

		/// <summary>
		/// Get the retry delay time in the queue in the Exception.
		/// </summary>
		/// <param name="exception"></param>
		protected void SetRetryAfterTimeTimeFromServerIfOne(EltenoHttpClientException exception)
		{
			var retryAfterHeaderValue = exception?.ResponseHeaders?.GetValueIfExistOrNull(HttpResponseHeader.RetryAfter);
			if (!String.IsNullOrEmpty(retryAfterHeaderValue) && RetryConditionHeaderValue.TryParse(retryAfterHeaderValue, out var retryCondition))
			{
				// -1 marks no usable delay; a Retry-After date already in the past yields a
				// negative span and is ignored.
				var retryDelay = TimeSpan.FromSeconds(-1);
				if (retryCondition.Delta.HasValue)
					retryDelay = retryCondition.Delta.Value;
				else if (retryCondition.Date.HasValue)
					retryDelay = retryCondition.Date.Value.UtcDateTime - DateTime.UtcNow;
				// Fractions are truncated: 2.9 seconds becomes 2.
				if (retryDelay.TotalSeconds is >= 0 and < Int32.MaxValue)
				{
					if (IsDebugEnabled)
						DebugLog($"Got a retry timeout {retryDelay.TotalSeconds}s from the server, using {retryAfterHeaderValue}.");
					retryDelayFromServerSeconds = (int)retryDelay.TotalSeconds;
					return;
				}
			}
			// Reset so a previous response's delay never leaks into a retry for a response without
			// one.
			retryDelayFromServerSeconds = -1;
		}

		/// <summary>
		/// Handles whether to again try the web request.
		/// </summary>
		/// <param name="request">The request.</param>
		/// <param name="exception">The resonse</param>
		/// <returns>True if a new attempt should be made.</returns>
		public virtual bool ShouldRetry(EltenoHttpRequest request, EltenoHttpClientException exception)
		{
			// Runs before the retry decision so even a refused retry clears any stale server
			// delay.
			SetRetryAfterTimeTimeFromServerIfOne(exception);
			// Proxy authentication is never retryable as a standard case, so it is only reached
			// through this branch.
			if (!CanRetryStandardRequest(exception.RequestUri, exception.WebStatus, exception.HttpStatus))
			{
				if (exception.HttpStatus == HttpStatusCode.ProxyAuthenticationRequired && HandleProxyAuthenticationError(request, exception))
				{
					// Make sure that retry is always allowed when we get proxy authentication response.
					// Note that this may trigger other kinds of authentication requests in a chain, but since connection to proxy was refused, it should be allowed to retry without risk of creating duplicate requests.
					Retries = 0;
					InfoLog($"Retry after proxy auth for request{RequestLoggingFunctionNameExtra} to {exception.RequestUri}... {Retries} retries, {exception.WebStatus} ({exception.HttpStatus}), {exception.Message}.");
					return true;
				}
				DebugLog($"Cannot retry call{RequestLoggingFunctionNameExtra} to {exception.RequestUri}.", exception);
				return false;
			}

			// Retries counts attempts already granted; with MaxRetries 3 the fourth call returns
			// false.
			if (Retries >= MaxRetries)
			{
				DebugLog($"Too many retries in call{RequestLoggingFunctionNameExtra} to {exception.RequestUri}.", exception);
				return false;
			}

			Retries++;

			InfoLog($"Retry request{RequestLoggingFunctionNameExtra} to {exception.RequestUri}... {Retries} retries, {exception.WebStatus} ({exception.HttpStatus}), {exception.Message}.");
			return true;
		}

		/// <summary>
		/// Checks if a retry should be made on this status code or not.
		/// </summary>
		/// <param name="requestUri">Request that is tried to be retried, for debug logging</param>
		/// <param name="webExceptionStatus">A web exception status.</param>
		/// <param name="httpStatusCode">Http status code if that is known.</param>
		/// <returns>True if the exception is likely transient.</returns>
		public bool CanRetryStandardRequest(Uri requestUri, WebExceptionStatus webExceptionStatus, HttpStatusCode? httpStatusCode)
		{
			bool LogAndReturn(bool returnValue, string logText)
			{
				if (returnValue)
					DebugLog(logText + $" On call{RequestLoggingFunctionNameExtra} to {requestUri}, with {webExceptionStatus} ({httpStatusCode}).");
				return returnValue;
			}

			switch (webExceptionStatus)
			{
				case WebExceptionStatus.ConnectFailure: // No connection could be made.
				case WebExceptionStatus.SendFailure: // A network error occurred when sending data.
				// These mean no request reached the server, so a retry cannot duplicate work.
				case WebExceptionStatus.RequestCanceled: // Other side cancelled request/connection
					// Can potentially retry on these cases. Connection to the server has supposedly failed during socket connect, which means no data has been sent, 
					// so retry should be safe.
					return LogAndReturn(true, "Can retry on web status code.");
				case WebExceptionStatus.ProtocolError: // Server returned a protocol error.
					// A protocol error without a status code gives nothing to judge transience by.
					if (httpStatusCode == null)
						return LogAndReturn(false, "Cannot retry, no HTTP status code.");
					switch (httpStatusCode)
					{
						// Transient server errors, likely can retry.
						case HttpStatusCode.RequestTimeout:       // 408 REQUEST TIMEOUT
						case (HttpStatusCode)425:                 // Too early
						case (HttpStatusCode)429:                 // Too many requests
						case HttpStatusCode.ServiceUnavailable:   // 503 SERVICE UNAVAILABLE
							// Non standard transient http status statuses, will not normally cause duplicate requests.
							return LogAndReturn(true, "Can retry on HTTP status code.");

						// Request could not be proxied, redo request will not help as long as creds are still wrong.
						case HttpStatusCode.ProxyAuthenticationRequired:
							return LogAndReturn(false, "Can not retry on http status code.");

						// Generic web server errors, likely cannot retry here.
						case HttpStatusCode.InternalServerError:  // 500 INTERNAL SERVER ERROR
						case HttpStatusCode.BadGateway:           // 502 BAD GATEWAY
						case HttpStatusCode.GatewayTimeout:       // 504 GATEWAY TIMEOUT
							// The server may have acted on the request before failing, so retrying
							// is opt-in.
							if (AllowRetryToCauseDuplicateRequests)
								return LogAndReturn(true, "Can retry on with http status code (could create duplicate requests).");
							return LogAndReturn(false, "Can not retry on http status (no duplicates allowed).");
					}

					return LogAndReturn(false, "Can not retry on http status code.");

				case WebExceptionStatus.ReceiveFailure: // A network error occurred when receiving data.
				case WebExceptionStatus.PipelineFailure: // Pipelining errors during data transfer.
				case WebExceptionStatus.ConnectionClosed: // A connection was closed before transmission was complete.

				case WebExceptionStatus.ServerProtocolViolation: // The server response was not a valid Http response.
				case WebExceptionStatus.KeepAliveFailure: // A connection that was not expected to be closed was closed by the server.
				case WebExceptionStatus.Timeout: // No response was received during the time-out period. Timeout in our code.
				case WebExceptionStatus.UnknownError: // An unknown response was received from the server.
					// Retry is normally safe on much of these requests but sometimes they are used on important requests like commit service indication that a changeset was completed correctly.
					// Approach is to not allow retry if duplicate request can occur, instead the Task level is responsible for handing reconnect according to retry policy, i.e we manually do re-try at the Task level using other retry options.
					if (AllowRetryToCauseDuplicateRequests)
						return LogAndReturn(true, "Can retry on web status code (could create duplicate requests).");
					return LogAndReturn(false, "Can not retry on web status code (duplicates not allowed).");
			}

			return LogAndReturn(false, "Can not retry on web status code.");
		}
		/// <summary>
		/// Sleeps in slices of at most one second so CheckCancel can abort a long wait. A zero wait
		/// still calls CheckCancel once.
		/// </summary>
		private void SleepWhileCheckCancel(int noOfMs)
		{
			if (IsTraceEnabled)
				DebugLog($"Wait {noOfMs}ms before retrying again...");
			var delayLeft = noOfMs;
			do
			{
				options?.CheckCancel?.Invoke();
				Thread.Sleep(Math.Min(delayLeft, 1000));
				// With 2500 ms this sleeps 1000, 1000, 500.
				delayLeft -= 1000;
			} while (delayLeft > 0);
		}

		private static bool IsDebugEnabled => Log.IsDebugEnabled;
		private static bool IsTraceEnabled => EltenoHttpClient.HttpTraceEnabled(Log);
		/// <summary>
		/// Special places to log debug and trace, where exceptions are expected.
		/// </summary>
		private static void DebugLog(string text)
		{
			Log.Debug(text);
		}
		/// <summary>
		/// Special place to log debug, where exceptions are expected.
		/// </summary>
		private static void DebugLog(string text, Exception exception)
		{
			Log.Debug(text, exception);
		}
		/// <summary>
		/// Special place to log info, where exceptions are expected.
		/// </summary>
		private static void InfoLog(string text)
		{
			Log.Info(text);
		}

		#region Specialized handling of some exceptions, user interaction and exception transforms.

		// Handles a SecureChannelFailure by re-prompting. It is crucial that the state of the certificate in the global CredentialCache has been updated before a retry.
		// NOTE: This will return true also when there will be prompts asking about how handle server certificates with untrusted roots.
		// Also, there is a possibility of returning true, but prompting on certificate errors will not solve the api error.
		public static bool CheckAndPromptForClientCertificateAuthenticationError(Uri requestUri, EltenoHttpClientException httpException)
		{
			var promptForCertificateAuthentication = EltenoHttpClient.Instance.Settings.PromptForClientCertificateAuthentication;
			if (promptForCertificateAuthentication == null
				|| httpException.WebStatus != WebExceptionStatus.SecureChannelFailure)
				return false;

			InfoLog($"Prompting for client certificate for url {requestUri}.");
			var certificate = promptForCertificateAuthentication(requestUri);
			if (certificate == null)
			{
				InfoLog("User cancelled selecting a certificate.");
				return false;
			}

			InfoLog("User selected certificate: " + X509CertificateInformation.GetCertificateDebugInformation(certificate) + ".");

			// Stored per authority, so the chosen certificate is reused for every request to the
			// same host and port.
			EltenoHttpClient.Instance.Settings.SetClientCertificate(requestUri, certificate);
			return true;
		}

		/// <summary>
		/// Handles proxy authentication errors by instruction the client to retry with supported authentication method or handling basic authentication by prompting the user for user credentials.
		/// </summary>
		protected static bool HandleProxyAuthenticationError(EltenoHttpRequest request, EltenoHttpClientException httpException)
		{
			var httpSettings = EltenoHttpClient.Instance.Settings;
			if (request == null || httpException.ResponseHeaders == null)
			{
				DebugLog($"No retry for proxy authentication error on '{httpException.RequestUri}', no response or no request ({request}).");
				return false;
			}
			// Once Negotiate or Ntlm was chosen, a second 407 means it failed, so stop to avoid a
			// loop.
			if (httpSettings.ProxyAuthenticationSchemes == AuthenticationSchemes.Negotiate || httpSettings.ProxyAuthenticationSchemes == AuthenticationSchemes.Ntlm)
			{
				DebugLog($"No retry for proxy authentication error on '{httpException.RequestUri}', is has already re-tried for {httpSettings.ProxyAuthenticationSchemes}.");
				return false;
			}

			var proxyUri = request.Proxy?.GetProxy(request.Uri);
			if (EltenoHttpClient.IsHttpTraceEnabled)
				DebugLog($"Proxy authentication error request '{httpException.RequestUri}', on proxy '{proxyUri}', Header: '{httpException.GetResponseHeaderValue(HttpResponseHeader.ProxyAuthenticate)}', Response: '{httpException.ResponseBody}'");

			if (!EltenoHeaderCollection.TryGetAuthenticationScheme(httpException.GetResponseHeaderValues(HttpResponseHeader.ProxyAuthenticate), out var authenticationScheme, out var authenticationParameter))
			{
				InfoLog($"Cannot retry proxy authentication error on '{httpException.RequestUri}', no '{HttpResponseHeader.ProxyAuthenticate}' header ({httpException.GetResponseHeaderValue(HttpResponseHeader.ProxyAuthenticate)}).");
				return false;
			}

			InfoLog($"Enable '{authenticationScheme}' authentication on proxy.");

			// Set settings to get correct default credentials on the current call.
			httpSettings.ProxyAuthenticationSchemes = authenticationScheme;

			switch (authenticationScheme)
			{
				// Let client handle retry. Assume that we will never try more than once with the same authentication scheme, since credential handling is handled below.
				case AuthenticationSchemes.Negotiate:
					return true;
				case AuthenticationSchemes.Ntlm:
					return true;
				case AuthenticationSchemes.Basic:
					// Handle authentication of basic server headers by (globally) prompting for user credentials. Note that this is too late to set credentials in a current call, 
					// and therefore we explicitly have to check in client for missing credentials on retries.

					// Add credentials to global credentials and then let the http client class do the retry.
					if (!EltenoHttpClient.Instance.Settings.IsInteractiveClient)
					{
						InfoLog($"Cannot retry proxy authentication error on '{httpException.RequestUri}', prompting not allowed in client. Use configuration to set BASIC username and password.");
						return false;
					}

					if (httpSettings.PromptForProxyUsernamePassword == null)
					{
						InfoLog($"Cannot retry proxy BASIC authentication error, no prompting dialog.");
						return false;
					}

					// Prepare for prompting.
					var promptingInformation = new HttpSettings.ProxyPromptInformation(httpException.RequestUri, proxyUri);
					if (!String.IsNullOrEmpty(authenticationParameter))
					{
						var realm = authenticationParameter;
						// Extracts the quoted realm: realm="corp" gives corp. An unterminated
						// quote leaves Realm null.
						var realmStart = realm.IndexOf("realm=\"", StringComparison.InvariantCultureIgnoreCase);
						if (realmStart >= 0)
						{
							realm = realm.Substring(realmStart + "realm=\"".Length);
							var realmEnd = realm.IndexOfOrdinal('\"');
							if (realmEnd >= 0)
								promptingInformation.Realm = realm.Substring(0, realmEnd);
						}
					}

					// If not realm was present, add the entire authentication parameter and the response text.
					if (promptingInformation.Realm == null)
					{
						promptingInformation.AuthenticateHeaderParameter = authenticationParameter;
						if (!String.IsNullOrEmpty(httpException.ResponseBody))
							promptingInformation.ResponseText = Regex.Replace(httpException.ResponseBody, "<[a-zA-Z/].*?>", String.Empty);
					}

					InfoLog($"Prompt for basic proxy authentication: {promptingInformation}.");
					var credentialsOrNull = httpSettings.PromptForProxyUsernamePassword(promptingInformation);
					if (credentialsOrNull == null)
					{
						InfoLog("User cancelled basic proxy authentication prompt.");
						return false;
					}

					// Credentials are set globally since the current call's credentials can no
					// longer be changed.
					EltenoHttpClient.SetGlobalProxyCredentials(credentialsOrNull);
					InfoLog("Adding basic authentication to proxy.");
					return true;
				default:
					InfoLog($"Cannot retry proxy authentication error, unknown server authentication scheme '{authenticationScheme}'.");
					return false;
			}
		}

		#endregion
	}
}
