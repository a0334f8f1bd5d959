/*
 * Implements the client side of OAuth2 sign-in: building the browser authorization URL with a PKCE
 * challenge, catching the redirect on a local HttpListener, and exchanging an authorization code,
 * refresh token, password or client credentials for tokens at the token endpoint. Every
 * token-endpoint grant funnels through DoExecuteTokenPostRequest, which parses the JSON reply into
 * an OAuth2AuthenticationResponse and turns failures into an AuthenticationException carrying a
 * user message. A second group of methods calls a server through PerformZalviniaRequest to fetch,
 * list, extend or delete server-held tokens, wrapping failures with the server's error text. The
 * public token and server methods throw the error their private Try* helpers report through out
 * parameters. The browser flow runs in a fixed order: listener started, browser opened, callback
 * awaited, state checked, listener stopped, then the code redeemed.
 */
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Framework.Login.OAuth2
{
	/// <summary>
	/// Helper for assisting with OAuth2 Authentication.
	/// </summary>
	internal static class OAuth2AuthenticationHelper
	{
		/// <summary>
		/// Sent as code_challenge_method to say that code_challenge is the unpadded base64url
		/// SHA-256 of the verifier, which is exactly what GetAuthenticationUrl computes with Sha256
		/// and Base64UrlEncodeNoPadding; changing one side without the other makes the code
		/// exchange fail.
		/// </summary>
		private const string CodeChallengeMethod = "S256";

		/// <summary>
		/// Default content type of a OAuth2 request.
		/// </summary>
		public const string DefaultContentType = "application/x-www-form-urlencoded ;charset=UTF-8";

		/// <summary>
		/// The accept header we accept in the OAuth2 requests.
		/// </summary>
		public const string DefaultAcceptHeader = "application/json, text/plain, */*";

		/// <summary>
		/// Client secret to use in HTTP Basic authentication.
		/// </summary>
		public const string ClientSecretBasic = "client_secret_basic";

		/// <summary>
		/// Client secret to use in POST parameters.
		/// </summary>
		public const string ClientSecretPost = "client_secret_post";

		/// <summary>
		/// Client secret to use as JWT.
		/// </summary>
		public const string ClientSecretJwt = "client_secret_jwt";

		/// <summary>
		/// Access and refresh tokens pass through OAuth2Identity.GetLogStringForToken before they
		/// are written to this logger.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(OAuth2AuthenticationHelper));

		/// <summary>
		/// Get a cryptographic random string of a fixed length.
		/// </summary>
		/// <param name="length">The length of the string</param>
		/// <returns>A random string</returns>
		public static string GetCryptographicRandomString(int length)
		{
			// Negative lengths are rejected here; a length of zero gives an empty byte array and
			// therefore an empty string.
			Robustness.ValidateArgumentNotNegative("length", length);
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				// length counts random bytes, not output characters: base64 gives four characters
				// per three bytes, so 32 bytes encode to 44 characters ending in one '=', and 43
				// remain once the padding is stripped.
				var array = new byte[length];
				rng.GetBytes(array);

				// The base64url form can be placed in query strings and form bodies without
				// further escaping, which is where the state and code verifier end up.
				return Base64UrlEncodeNoPadding(array);
			}
		}

		/// <summary>
		/// Create the URL to use when the user authenticates in the default browser.
		/// </summary>
		/// <param name="authorizationEndpoint">The base URL used when the user authenticates</param>
		/// <param name="scope">The requested scope</param>
		/// <param name="useResource">Whether to send the resource</param>
		/// <param name="resource">The resource</param>
		/// <param name="clientId">The client id</param>
		/// <param name="redirectAddress">The local redirect address</param>
		/// <param name="codeVerifier">The code verifier</param>
		/// <param name="state">The state</param>
		/// <returns>Fully constructed browser URL</returns>
		public static string GetAuthenticationUrl(string authorizationEndpoint, string scope, bool useResource, string resource, string clientId, string redirectAddress, string codeVerifier, string state)
		{
			// The endpoint is inserted unencoded and followed by '?', so any query it already
			// carries is not merged; each parameter value is encoded with WebLink.EncodeUrl.
			var fullUrl = Localization.FormatInvariant("{0}?response_type=code&scope={1}&redirect_uri={2}&client_id={3}&state={4}",
				authorizationEndpoint,
				WebLink.EncodeUrl(scope),
				WebLink.EncodeUrl(redirectAddress),
				WebLink.EncodeUrl(clientId),
				WebLink.EncodeUrl(state));
			// Resource holds space-separated identifiers, each sent as its own parameter: Resource
			// "a b" with useResource true appends "&resource=a&resource=b". With useResource false
			// the value is ignored even when set.
			if (useResource && !string.IsNullOrEmpty(resource))
			{
				foreach (string appId in resource.Split(' '))
				{
					fullUrl += "&resource=" + WebLink.EncodeUrl(appId);
				}
			}
			// Without a verifier the URL carries no PKCE parameters, and the later token request
			// must omit code_verifier too, which RequestTokensFromServer does for a null or empty
			// verifier.
			if (string.IsNullOrEmpty(codeVerifier))
			{
				return fullUrl;
			}
			// The challenge is the SHA-256 of the verifier's ASCII bytes, base64url-encoded
			// without padding; a 32-byte hash always encodes to 43 characters.
			string codeChallenge = Base64UrlEncodeNoPadding(Sha256(codeVerifier));
			return Localization.FormatInvariant("{0}&code_challenge={1}&code_challenge_method={2}", fullUrl, codeChallenge, CodeChallengeMethod);
		}

		/// <summary>
		/// Get tokens from the given authentication settings using the users default browser.
		/// </summary>
		/// <param name="authenticationSettings">The details for authentication</param>
		/// <param name="responsePageHandler">The HTML content to show when authentication is complete</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>The tokens for the scope</returns>
		public static OAuth2AuthenticationResponse GetTokensUsingBrowser(OAuth2AuthenticationSettings authenticationSettings, OAuth2ResponsePageHandler responsePageHandler, CancellationToken cancellationToken)
		{
			// A fresh random state for each attempt ties the callback to this request; it is
			// compared with the state the browser brings back.
			string clientGeneratedState = GetCryptographicRandomString(32);
			// This value serves as the PKCE code verifier: its hash goes into the browser URL as
			// the challenge and the plain value goes to RequestTokensFromServer, so both steps
			// must use this same string.
			string clientGeneratedCode = GetCryptographicRandomString(32);
			// The listener is started before the browser opens so the redirect has something to
			// land on; the using block disposes it on every exit, including exceptions thrown by
			// the steps below.
			using (HttpListener httpListener = CreateHttpListener(authenticationSettings.RedirectUri))
			{
				// authenticationSettings.RedirectUri is both the listener prefix and the
				// redirect_uri in the URL, so the browser returns to this listener; the token
				// request sends the same value again.
				OpenAuthorizationRequestInDefaultBrowser(authenticationSettings.ClientId, authenticationSettings.Scope, authenticationSettings.UseResource, authenticationSettings.Resource, authenticationSettings.AuthorizationEndpoint, clientGeneratedCode, authenticationSettings.RedirectUri, clientGeneratedState);
				// Blocks until a request for the redirect path arrives, the wait times out, or it
				// is cancelled; requests to other paths are answered with 404 inside the wait.
				HttpListenerContext httpListenerContext = WaitForServerToCallback(httpListener, cancellationToken);
				// The browser is sent its response page before any of the errors below are thrown,
				// so the user sees a page whether or not the sign-in succeeds.
				ExtractAuthorizationCodeFromServerRequest(httpListenerContext, responsePageHandler, out var authorizationCode, out var stateFromServer);
				// A mismatch means the callback does not belong to this authorization request, so
				// the flow stops with InvalidOperationException before any code is redeemed.
				if (stateFromServer != clientGeneratedState)
				{
					const string message = "Received request with invalid state ({0})";
					Logger.DebugFormat(Localization.InvariantCulture, message, stateFromServer);
					throw new InvalidOperationException(Localization.FormatInvariant(message, stateFromServer));
				}
				// wait a small amount of time to allow the server to send the response data before shutting down
				Thread.Sleep(500);
				// Stopping here means no further callbacks are accepted while the token request
				// runs; disposal at the end of the using block follows.
				httpListener.Stop();
				Logger.DebugFormat("HTTP server at {0} stopped.", authenticationSettings.RedirectUri);
				// Any exception from the exchange leaves through the using block, which still
				// disposes the listener.
				return RequestTokensFromServer(authorizationCode, clientGeneratedCode, authenticationSettings);
			}
		}

		/// <summary>
		/// Exchange the given authorization code for a set of OAuth2 tokens.
		/// </summary>
		/// <param name="authorizationCode">Authorization code given from previous steps</param>
		/// <param name="authenticationSettings">The authentication settings for this connection</param>
		/// <param name="codeVerifier">The code verifier to send to the server</param>
		/// <returns>Tokens from the server</returns>
		public static OAuth2AuthenticationResponse ExchangeAuthorizationCodeForTokens(string authorizationCode, OAuth2AuthenticationSettings authenticationSettings, string codeVerifier)
		{
			// For callers that obtained the authorization code themselves rather than through
			// GetTokensUsingBrowser; codeVerifier must be the value whose challenge went into the
			// authorization URL, or null or empty if none was. The private method takes the
			// verifier before the settings, unlike this one.
			return RequestTokensFromServer(authorizationCode, codeVerifier, authenticationSettings);
		}

		/// <summary>
		/// Builds the form body for the authorization_code grant and posts it through
		/// TryExecuteTokenPostRequest, throwing the prepared error on failure. With
		/// client_secret_basic, compared case-insensitively, the body leaves out client_id and
		/// client_secret because TryExecuteTokenPostRequest sends them in a Basic Authorization
		/// header; any other TokenEndpointAuthMethod value, including null or client_secret_jwt,
		/// puts client_id and a non-empty secret in the body instead.
		/// </summary>
		private static OAuth2AuthenticationResponse RequestTokensFromServer(string authorizationCode, string codeVerifier, OAuth2AuthenticationSettings authenticationSettings)
		{
			Logger.Debug("Requesting tokens for from server...");
			string tokenRequestBody;
			// see: https://tools.ietf.org/html/rfc6749#section-2.3.1
			// The client may specify the authentication method used using the optional
			// key: 'token_endpoint_auth_method'.
			// See: https://tools.ietf.org/html/rfc7009#section-2.1
			if (ClientSecretBasic.Equals(authenticationSettings.TokenEndpointAuthMethod, StringComparison.OrdinalIgnoreCase))
			{
				// For code "c1", a redirect URI and verifier "v" this yields
				// grant_type=authorization_code&code=c1&redirect_uri=(encoded
				// redirect)&code_verifier=v; the redirect_uri must equal the one placed in the
				// authorization URL.
				tokenRequestBody = Localization.FormatInvariant("grant_type=authorization_code" +
																"&code={0}" +
																"&redirect_uri={1}" +
																"{2}",
					WebLink.EncodeUrlParameter(authorizationCode),
					WebLink.EncodeUrlParameter(authenticationSettings.RedirectUri),
					!String.IsNullOrEmpty(codeVerifier) ? $"&code_verifier={WebLink.EncodeUrlParameter(codeVerifier)}" : String.Empty);
			}
			else
			{
				// Placeholders {3} and {4} become empty strings when the secret or the verifier is
				// empty, so a client without a secret sends only client_id.
				tokenRequestBody = Localization.FormatInvariant("grant_type=authorization_code" +
																"&code={0}" +
																"&redirect_uri={1}" +
																"&client_id={2}" +
																"{3}" +
																"{4}" +
																"&",
					WebLink.EncodeUrlParameter(authorizationCode),
					WebLink.EncodeUrlParameter(authenticationSettings.RedirectUri),
					WebLink.EncodeUrlParameter(authenticationSettings.ClientId),
					!String.IsNullOrEmpty(authenticationSettings.ClientSecret) ? $"&client_secret={WebLink.EncodeUrlParameter(authenticationSettings.ClientSecret)}" : String.Empty,
					!String.IsNullOrEmpty(codeVerifier) ? $"&code_verifier={WebLink.EncodeUrlParameter(codeVerifier)}" : String.Empty);
			}
			// Resources are appended as in GetAuthenticationUrl, one parameter per space-separated
			// entry, and only when UseResource is set and Resource is non-empty.
			if (authenticationSettings.UseResource && !string.IsNullOrEmpty(authenticationSettings.Resource))
			{
				foreach (string appId in authenticationSettings.Resource.Split(' '))
				{
					tokenRequestBody += "&resource=" + WebLink.EncodeUrl(appId);
				}
			}
			// false marks this as not a password grant, so an invalid_grant reply maps to the
			// refresh-token user message rather than the username/password one.
			if (!TryExecuteTokenPostRequest(authenticationSettings, tokenRequestBody, false, out var response, out var error))
			{
				Logger.DebugFormat(CultureInfo.InvariantCulture, "Could not execute token request: '{0}'", error != null ? error.Message : null);
				// Every false return of DoExecuteTokenPostRequest sets error, so the thrown
				// exception carries the user message attached there.
				throw error;
			}
			return response;
		}

		/// <summary>
		/// Reads code, state, error and error_description from the redirect's query string, answers
		/// the browser first with the page produced by responsePageHandler, and only then
		/// validates. The page is chosen with hasError true when error is present or code or state
		/// is missing; a provider error or a malformed callback becomes an AuthenticationException
		/// with the cannot-login user message.
		/// </summary>
		private static void ExtractAuthorizationCodeFromServerRequest(HttpListenerContext httpListenerContext, OAuth2ResponsePageHandler responsePageHandler, out string authorizationCode, out string stateFromServer)
		{
			authorizationCode = httpListenerContext.Request.QueryString.Get("code");
			stateFromServer = httpListenerContext.Request.QueryString.Get("state");
			string error = httpListenerContext.Request.QueryString.Get("error");
			string errorDescription = httpListenerContext.Request.QueryString.Get("error_description");
			// Closing the stream and the response sends the page; doing it before the checks below
			// keeps the browser from waiting on a response that an exception would otherwise leave
			// unsent.
			using (HttpListenerResponse response = httpListenerContext.Response)
			{
				bool hasError = (error != null) || (authorizationCode == null) || (stateFromServer == null);
				var responseText = responsePageHandler(hasError);
				// ContentLength64 is the UTF-8 byte count, which differs from responseText.Length
				// when the page has non-ASCII characters; HttpListener expects it to match the
				// bytes written.
				var buffer = Encoding.UTF8.GetBytes(responseText);
				response.ContentLength64 = buffer.Length;

				using (var output = response.OutputStream)
				{
					output.Write(buffer, 0, buffer.Length);
					output.Close();
				}
				response.Close();
			}
			// An error parameter takes precedence over a missing code: the provider's description
			// goes into the exception text, while the user sees only the generic cannot-login
			// message.
			if (error != null)
			{
				Logger.DebugFormat(Localization.InvariantCulture, "OAuth authorization error: {0} - {1}.", error, errorDescription);
				var exception = new AuthenticationException("Could not read authorization token: " + errorDescription);
				ExceptionHelper.SetUserMessage(exception, Resources.OAuth2_Authentication_CannotLogin, true);
				throw exception;
			}
			// A callback with no error but without both code and state lands here, for example a
			// request to the redirect path with an empty query.
			if ((authorizationCode == null) || (stateFromServer == null))
			{
				Logger.Debug("Malformed authorization response");
				var exception = new AuthenticationException("Malformed authorization response.");
				ExceptionHelper.SetUserMessage(exception, Resources.OAuth2_Authentication_CannotLogin, true);
				throw exception;
			}
			Logger.Debug("OAuth authorization code received from server.");
		}

		/// <summary>
		/// Loops until a request for the redirect URI's path arrives. Each pass starts one
		/// GetContextAsync and waits either for the configured prompt timeout, when no cancellation
		/// token was given, or without a time limit until the token is cancelled. A timeout becomes
		/// PromptTimeoutException, cancellation becomes ProgressCanceledException, and a request
		/// for another path gets a 404 before the loop waits again.
		/// </summary>
		private static HttpListenerContext WaitForServerToCallback(HttpListener httpListener, CancellationToken cancellationToken)
		{
			while (true)
			{
				Task<HttpListenerContext> task = httpListener.GetContextAsync();
				try
				{
					// Only the default token, equal to CancellationToken.None, gets the timed
					// wait; any other token waits with no time limit until it is cancelled or a
					// request arrives.
					if (cancellationToken.Equals(CancellationToken.None))
					{
						// No cancellation token given, use max time.
						Logger.DebugFormat("Waiting for user input or prompt timeout ({0} s)", Settings.Default.OAuth2_PromptTimeoutSeconds);
						// The setting is in seconds; a setting of 120 gives a 120000 ms wait. This
						// Wait overload returns false on timeout instead of throwing, which the
						// IsCompleted check below picks up.
						task.Wait(Settings.Default.OAuth2_PromptTimeoutSeconds * 1000, CancellationToken.None);
					}
					else
					{
						Logger.Debug("Waiting for user input or cancelling.");
						task.Wait(cancellationToken);
					}
				}
				catch (OperationCanceledException e)
				{
					// Raised when the caller's token is cancelled during the wait, and reported as
					// a user cancellation.
					throw new ProgressCanceledException("User canceled authentication.", e);
				}
				catch (InvalidOperationException)
				{
					// Rethrown unchanged so it is not turned into a ProgressCanceledException.
					throw;
				}
				catch (AggregateException e)
				{
					// Wait throws AggregateException when the listener task faults, so a faulted
					// task is reported here as a user cancellation.
					throw new ProgressCanceledException("User canceled authentication.", e);
				}
				// Reached only when Wait returned normally; a timed-out wait leaves the task
				// neither faulted nor cancelled, so control falls through to the IsCompleted
				// check.
				if (task.IsFaulted)
				{
					throw new InvalidOperationException("Failed to get authentication callback.", task.Exception);
				}
				if (task.IsCanceled)
				{
					throw new ProgressCanceledException("User canceled authentication.");
				}
				// A false return from the timed Wait leaves GetContextAsync pending; stopping the
				// listener ends that pending call before the timeout is reported.
				if (!task.IsCompleted)
				{
					httpListener.Stop();
					throw new PromptTimeoutException("Timeout waiting for user input.");
				}
				// Checked even when a request did arrive, so a cancel in the progress UI is still
				// seen if it happened at the same moment as the callback.
				if (ProgressService.CurrentProgress.IsCanceled())
				{
					// In case the progress bar is canceled the calling thread may be blocked at HttpListenerContext.
					// Calling stop on the listener will cause any signals on the HttpListenerContext to be ignored,
					// so set a trigger to raise cancel when the user cancels in the progress bar.
					httpListener.Stop();
				}
				// Raise any cancellation request immediately in case the cancel was raised from the progress UI
				ProgressService.CurrentProgress.CheckCancel();
				// By this point the task has completed without fault or cancellation, so Result
				// returns at once.
				var context = task.Result;

				if (context.Request.Url.AbsolutePath != new Uri(httpListener.Prefixes.First()).AbsolutePath)
				{
					// The 404 response is disposed immediately and the loop starts a new
					// GetContextAsync, so requests to other paths do not end the wait.
					using (var response = context.Response)
					{
						Logger.DebugFormat("Not found: {0}", context.Request.Url);
						response.StatusCode = 404;
						response.Close();
					}
				}
				else
				{
					return context;
				}
			}
		}

		/// <summary>
		/// Rejects a missing authorization endpoint before anything is opened, then builds the PKCE
		/// URL with GetAuthenticationUrl and hands it to the default browser.
		/// </summary>
		private static void OpenAuthorizationRequestInDefaultBrowser(string clientId, string scope, bool useResource, string resource, string authorizationEndpoint, string clientGeneratedCode, string redirectBaseUri, string clientGeneratedState)
		{
			if (authorizationEndpoint == null)
			{
				throw new InvalidOperationException("Users cannot authenticate in browser when Authorization Endpoint is not set.");
			}
			// new Uri throws UriFormatException unless the built string is an absolute URI, so a
			// relative endpoint fails here before any browser is launched.
			new Uri(GetAuthenticationUrl(authorizationEndpoint, scope, useResource, resource, clientId, redirectBaseUri, clientGeneratedCode, clientGeneratedState)).OpenInDefaultBrowser();
		}

		/// <summary>
		/// Hashes the ASCII bytes of the string. Under Encoding.ASCII characters outside ASCII
		/// become '?', which never affects verifiers from GetCryptographicRandomString because
		/// base64url output is pure ASCII.
		/// </summary>
		private static byte[] Sha256(string inputString)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(inputString);
			// The hash object comes from the project's Cryptography factory and is disposed after
			// this single use.
			using (HashAlgorithm hash = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Sha256))
			{
				return hash.ComputeHash(bytes);
			}
		}

		/// <summary>
		/// Creates and starts a listener on exactly one prefix, the redirect URI, which
		/// WaitForServerToCallback later reads back through Prefixes.First() for path matching. An
		/// HttpListenerException from Add or Start, such as an address already in use, is wrapped
		/// in InvalidOperationException after the listener is disposed; other exceptions, such as
		/// an ArgumentException for a prefix that does not end in '/', propagate unwrapped.
		/// </summary>
		private static HttpListener CreateHttpListener(string redirectUri)
		{
			Logger.Debug("redirect URI: " + redirectUri);
			var server = new HttpListener();
			try
			{
				server.Prefixes.Add(redirectUri);
				server.Start();
				Logger.Debug("Listening on " + redirectUri);
			}
			catch (HttpListenerException e)
			{
				// Disposed here because a listener that failed to start is never handed to the
				// caller.
				server.DisposeIfNotNull();
				throw new InvalidOperationException("Failed to start listener", e);
			}
			return server;
		}

		/// <summary>
		/// Try to find an available port from a given set of candidate ports.
		/// </summary>
		/// <param name="ports">The candidate ports</param>
		/// <param name="port">The available port from the candidate set</param>
		/// <returns>True if an available port was found, false if not</returns>
		[SuppressMessage(
			"Potential Code Quality Issues",
			"RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.",
			Justification = "It is ok to use lambdas in a non-optimized way. See PSI AI findings.")]
		public static bool TryGetUnusedPort(IEnumerable<int> ports, out int port)
		{
			// Materialized once so the sequence is enumerated a single time for both the log line
			// and the probe loop; candidates are tried in the given order and the first that binds
			// wins.
			var portsList = ports.ToList();
			Logger.DebugFormat(
				"Trying to get an available port (ports that will be tested: [{0}]).",
				string.Join(", ", portsList));
			foreach (int candidate in portsList)
			{
				// The constructor runs inside the helper through a factory, so an out-of-range
				// candidate such as 70000 is caught there as ArgumentOutOfRangeException and
				// skipped instead of escaping this method.
				if (TryExtractPortFromTcpListener(() => new TcpListener(IPAddress.Loopback, candidate), out port))
				{
					return true;
				}
			}

			// An empty list, or one where every candidate fails, ends here with port -1.
			port = -1;
			return false;
		}

		/// <summary>
		/// Try to find a random available port.
		/// </summary>
		/// <param name="port">The available port from the candidate set</param>
		/// <returns>True if an available port was found, false if not</returns>
		[SuppressMessage(
			"Potential Code Quality Issues",
			"RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.",
			Justification = "It is ok to use lambdas in a non-optimized way. See PSI AI findings.")]
		public static bool TryGetRandomUnusedPort(out int port)
		{
			Logger.Debug("Trying to find a random available port.");
			// Port 0 asks the operating system to pick a free ephemeral port; the helper reads
			// back the chosen number after Start.
			return TryExtractPortFromTcpListener(() => new TcpListener(IPAddress.Loopback, 0), out port);
		}

		/// <summary>
		/// Starts the listener on the loopback address to prove the port can be bound, records the
		/// bound port and stops the listener again in finally, so the port is free but not held
		/// when this returns. Construction errors for invalid port numbers and a SocketException
		/// from Start, for example a port already in use, both give false with -1.
		/// </summary>
		private static bool TryExtractPortFromTcpListener(Func<TcpListener> createListener, out int port)
		{
			TcpListener tcpListener;
			try
			{
				tcpListener = createListener();
			}
			catch (Exception exception) when (exception is ArgumentNullException || exception is ArgumentOutOfRangeException)
			{
				Logger.Warn("Unable to create TCP listener.");
				port = -1;
				return false;
			}
			try
			{
				tcpListener.Start();
				// LocalEndpoint holds the port actually bound, which matters for port 0, where the
				// requested and bound ports differ.
				port = ((IPEndPoint)tcpListener.LocalEndpoint).Port;
				return true;
			}
			catch (SocketException)
			{
			}
			finally
			{
				// Runs after the successful return as well, so the probe never keeps the socket
				// open.
				tcpListener.Stop();
			}
			// Reached only after a SocketException from Start; any other exception propagates once
			// Stop has run.
			port = -1;
			return false;
		}

		/// <summary>
		/// Encode data using base 64 url encoding. This way the data are safe to use inside urls
		/// and the padding removed for a more compact encoding.
		/// </summary>
		/// <param name="buffer">The data to encode</param>
		/// <returns>The base-64 url encoded data</returns>
		private static string Base64UrlEncodeNoPadding(byte[] buffer)
		{
			// For example, bytes FB FF encode to "+/8=", which the replacements below turn into
			// "-_8".
			var base64 = Convert.ToBase64String(buffer);

			return base64
				.ReplaceOrdinal("+", "-")
				.ReplaceOrdinal("/", "_")
				.ReplaceOrdinal("=", String.Empty);
		}

		/// <summary>
		/// Get refreshed tokens for a scope using the the users default browser.
		/// </summary>
		/// <param name="authenticationSettings">The authentication settings for this connection</param>
		/// <param name="currentRefreshToken">The current refresh token that is used to get new tokens</param>
		/// <returns>The tokens for the scope</returns>
		public static OAuth2AuthenticationResponse GetNewTokensUsingRefreshToken(OAuth2AuthenticationSettings authenticationSettings, string currentRefreshToken)
		{
			Logger.Debug("Requesting OAuth2 tokens using refresh token...");
			// A typed log is used, to avoid a refresh token to leak in the log data.
			TraceLogger.Trace(Logger, "Using refresh token: " + OAuth2Identity.GetLogStringForToken(currentRefreshToken));
			// Builds the refresh_token grant body; with client_secret_basic the client credentials
			// go in the Authorization header added by TryExecuteTokenPostRequest instead of here.
			string tokenRequestBody = Localization.FormatInvariant("grant_type=refresh_token" +
														 "&refresh_token={0}",
														 WebLink.EncodeUrlParameter(currentRefreshToken));
			if (!ClientSecretBasic.Equals(authenticationSettings.TokenEndpointAuthMethod, StringComparison.OrdinalIgnoreCase))
			{
				// For every non-basic method both client_id and client_secret are appended, with
				// ClientSecret used as it stands.
				tokenRequestBody = Localization.FormatInvariant("{0}" +
													 "&client_id={1}" +
													 "&client_secret={2}",
													 tokenRequestBody,
													 WebLink.EncodeUrl(authenticationSettings.ClientId),
													 WebLink.EncodeUrl(authenticationSettings.ClientSecret));
			}
			// Only a null Resource is skipped here; an empty string splits into one empty entry
			// and adds a single empty resource parameter.
			if (authenticationSettings.UseResource && authenticationSettings.Resource != null)
			{
				foreach (string appId in authenticationSettings.Resource.Split(' '))
				{
					tokenRequestBody += "&resource=" + WebLink.EncodeUrl(appId);
				}
			}
			// false: an invalid_grant reply to this request maps to the refresh-token-invalid user
			// message.
			if (!TryExecuteTokenPostRequest(authenticationSettings, tokenRequestBody, false, out var result, out var error))
			{
				Logger.Debug("Could not execute token request: " + (error != null ? error.Message : null));
				throw error;
			}
			return result;
		}

		/// <summary>
		/// Gets tokens for a user name and password (the resource owner password grant).
		/// </summary>
		/// <param name="authenticationSettings">The details for authentication</param>
		/// <param name="username">The user name.</param>
		/// <param name="password">The password.</param>
		/// <returns>The tokens for the scope</returns>
		public static OAuth2AuthenticationResponse GetTokensUsingPassword(OAuth2AuthenticationSettings authenticationSettings, string username, string password)
		{
			Logger.Debug("Requesting OAuth2 tokens using password...");
			// A null username, password or scope is replaced by an empty string, so the body
			// always carries all three keys.
			string tokenRequestBody = Localization.FormatInvariant("grant_type=password&username={0}&password={1}&scope={2}",
				WebLink.EncodeUrlParameter(username ?? string.Empty),
				WebLink.EncodeUrlParameter(password ?? string.Empty),
				WebLink.EncodeUrlParameter(authenticationSettings.Scope ?? string.Empty));
			// For client_secret_post and any other non-basic method, client_id is always sent and
			// client_secret only when it is non-empty.
			if (!ClientSecretBasic.Equals(authenticationSettings.TokenEndpointAuthMethod, StringComparison.OrdinalIgnoreCase))
			{
				tokenRequestBody += "&client_id=" + WebLink.EncodeUrl(authenticationSettings.ClientId);
				if (!string.IsNullOrEmpty(authenticationSettings.ClientSecret))
				{
					tokenRequestBody += "&client_secret=" + WebLink.EncodeUrl(authenticationSettings.ClientSecret);
				}
			}
			// true marks a password grant, so an invalid_grant reply maps to the
			// incorrect-username-or-password user message.
			if (!TryExecuteTokenPostRequest(authenticationSettings, tokenRequestBody, true, out var result, out var error))
			{
				Logger.Debug("Could not execute token request: " + (error != null ? error.Message : null));
				throw error;
			}
			return result;
		}

		/// <summary>
		/// Attempt to get references the token error if one exists in the given exception.
		/// </summary>
		/// <param name="exception">The input exception</param>
		/// <param name="responseText">The response text</param>
		/// <param name="errorCode">The error code</param>
		/// <param name="errorDescription">The error description</param>
		/// <returns>True if exception held OAuth2 token error, otherwise false</returns>
		public static bool TryGetTokenError(Exception exception, out string responseText, out OAuth2TokenErrorCode errorCode, out string errorDescription)
		{
			// All outputs start as null: a false return for a non-HTTP exception or an empty body
			// leaves all three null, while a false return after an unparsable body still sets
			// responseText.
			responseText = null;
			errorCode = null;
			errorDescription = null;
			// Only EltenoHttpClientException carries a response body here; a null exception or any
			// other type returns false.
			var webException = exception as EltenoHttpClientException;
			if (webException == null || string.IsNullOrEmpty(webException.ResponseBody))
			{
				return false;
			}
			responseText = webException.ResponseBody;
			// True needs a JSON body with an "error" member, for example
			// {"error":"invalid_grant"}; error_description is optional and stays null when absent.
			if (JsonBundle.TryDeserialize(responseText, out var jsonResponseCode) && jsonResponseCode.TryGet("error", out string errorText))
			{
				// OAuth2TokenErrorCode.Create turns the raw text into a code object, which
				// DoExecuteTokenPostRequest compares with OAuth2TokenErrorCode.InvalidGrant.
				errorCode = OAuth2TokenErrorCode.Create(errorText);
				jsonResponseCode.TryGet("error_description", out errorDescription);
				return true;
			}
			Logger.Debug("Failed to parse response error. Response text: " + responseText);
			return false;
		}

		/// <summary>
		/// Get access token using OAuth 2.0 client credentials authentication.
		/// </summary>
		/// <param name="settings">OAuth 2.0 authentication settings</param>
		/// <returns>the token response, if successfully non-empty is returned</returns>
		public static OAuth2AuthenticationResponse GetAccessTokenWithClientCredentials(OAuth2AuthenticationSettings settings)
		{
			// The client-credentials grant authenticates with a Basic header whatever
			// TokenEndpointAuthMethod says. Id and secret are URL-encoded before being joined with
			// ':'; id "app" and secret "s" give "app:s" and the header value "Basic YXBwOnM=".
			string clientIdAndSecret = WebLink.EncodeUrl(settings.ClientId) + ":" + WebLink.EncodeUrl(settings.ClientSecret);
			string basicAuthHeaderValue = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(clientIdAndSecret));
			string tokenRequestBody = Localization.FormatInvariant
				("grant_type=client_credentials" +
				// scope is optional parameter, see: 3.3 of RFC 6749
				"&scope={0}", WebLink.EncodeUrl(settings.Scope));
			// Calls DoExecuteTokenPostRequest with its own request factory, which differs from
			// TryExecuteTokenPostRequest's in the request creation method and the unconditional
			// Basic header; false gives the non-password invalid_grant message.
			if (!DoExecuteTokenPostRequest(
				settings,
				() =>
				{
					var request = EltenoHttpRequest.CreateWithDefaultWindowsCredentialsIfAllowed(new Uri(settings.TokenEndpoint), RequestOptions.Post());
					request.ContentType = "application/x-www-form-urlencoded";
					request.Accept = "application/json";
					request.SetHeaderValue("Authorization", basicAuthHeaderValue);
					request.SetBody(tokenRequestBody);
					return request;
				},
				false,
				out var result,
				out var error))
			{
				Logger.Debug("Could not execute token request: " + (error != null ? error.Message : null));
				throw error;
			}
			return result;
		}

		/// <summary>
		/// Shared token-endpoint path for all grants: runs the request built by requestCreator,
		/// reads the body as a string and parses it as a flat string dictionary. Success needs
		/// access_token and token_type; refresh_token is kept only when UseRefreshTokens is set,
		/// expires_in becomes an absolute UTC time, and a missing scope falls back to the requested
		/// one. Every failure returns false with error set to an AuthenticationException carrying a
		/// user message, and response left null.
		/// </summary>
		private static bool DoExecuteTokenPostRequest(OAuth2AuthenticationSettings authenticationSettings, Func<EltenoHttpRequest> requestCreator, bool isPasswordRequest, out OAuth2AuthenticationResponse response, out Exception error)
		{
			response = null;
			try
			{
				// requestCreator is handed to the retry helper as a factory rather than as a built
				// request, together with RetryOptions.NoDuplicates.
				string result = EltenoHttpClient.ExecuteNonEltenoServerRequestWithRetry<string>(requestCreator, RetryOptions.NoDuplicates, tokenResponse => tokenResponse.GetBodyAsString());
				// An empty body counts as a failure with its own message rather than being parsed.
				if (string.IsNullOrEmpty(result))
				{
					error = new AuthenticationException("Could not authenticate with server to get tokens. Empty token response stream when requesting OAuth2 tokens.");
					ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
					return false;
				}

				var tokenResponse = JsonSerializer.Deserialize<Dictionary<string, string>>(result);
				// Indexing throws KeyNotFoundException when access_token is absent; that lands in
				// the general catch below as a "no response" AuthenticationException.
				string accessToken = tokenResponse["access_token"];
				// A refresh token sent by the server is discarded when UseRefreshTokens is off, so
				// the response then holds null for it.
				string refreshToken = authenticationSettings.UseRefreshTokens && tokenResponse.ContainsKey("refresh_token") ? tokenResponse["refresh_token"] : null;

				// Expiration time is in seconds, if available.
				DateTime? expires = null;
				if (tokenResponse.TryGetValue("expires_in", out string expiresInText))
				{
					// expires_in counts seconds from now: "3600" gives UtcNow plus one hour. A
					// non-numeric value throws FormatException, which the general catch handles.
					expires = DateTime.UtcNow.AddSeconds(Int32.Parse(expiresInText));
				}
				// token_type is mandatory; without it the whole exchange fails even though
				// access_token was already read.
				if (!tokenResponse.TryGetValue("token_type", out string tokenType))
				{
					error = new AuthenticationException("The token endpoint response does not contain a token type.");
					ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
					return false;
				}
				// When the server omits scope, the scope requested in the settings is reported as
				// granted.
				if (!tokenResponse.TryGetValue("scope", out string scope))
				{
					scope = authenticationSettings.Scope;
				}
				// Both tokens pass through GetLogStringForToken, so their raw values are not
				// written by this line.
				Logger.DebugFormat("Requesting OAuth2 tokens ({0},{1}) of type {2} for scope {3} was successful. Expires: '{4}'.",
					OAuth2Identity.GetLogStringForToken(accessToken), OAuth2Identity.GetLogStringForToken(refreshToken), tokenType, scope, expires);
				error = null;
				// The whole parsed dictionary is passed along with the extracted fields; Resource
				// is recorded only when UseResource is set, otherwise an empty string.
				response = new OAuth2AuthenticationResponse(accessToken, refreshToken, scope,
					authenticationSettings.UseResource ? authenticationSettings.Resource : String.Empty, expires, tokenResponse);
				return true;
			}
			catch (EltenoHttpClientException e)
			{
				// An HTTP failure: TryGetTokenError looks in the body for an OAuth2 error member
				// so a more specific message can be chosen.
				Logger.Info("Failed to get tokens from server. The token might be expired.", e);
				if (!TryGetTokenError(e, out string responseText, out var errorCode, out var errorDescription))
				{
					// A body without a parsable error member, or no body at all, gives the generic
					// cannot-login message with no error code attached.
					error = new AuthenticationException("Could not authenticate with server to get tokens (no response error).", e);
					ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
					return false;
				}
				Logger.Info($"OAuth2 authentication failed ({errorCode}): {errorDescription}.");
				error = new AuthenticationException($"Could not authenticate with server to get tokens ({errorCode}): {errorDescription}.", e);
				// Special case, if the IdP returns InvalidGrant (i.e. wrong password), we need to bail...
				string msg = Resources.OAuth2_Authentication_CannotLogin;
				// invalid_grant is the only code with its own user message: the password grant
				// reports wrong credentials, and every other grant, including the
				// authorization-code exchange, reports an invalid refresh token.
				if (errorCode == OAuth2TokenErrorCode.InvalidGrant)
				{
					msg = isPasswordRequest ? Resources.OAuth2_Authentication_UsernamePasswordIncorrect : Resources.OAuth2_Authentication_RefreshTokenInvalid;
				}
				// The error code is attached as contextual data on the exception, next to the user
				// message.
				ExceptionHelper.SetContextualData(error, errorCode);
				ExceptionHelper.SetUserMessage(error, msg, true);
				return false;
			}
			catch (Exception e)
			{
				// Anything else, including the parse errors and missing keys from the try block
				// above, is reported as having no response.
				Logger.Info("Failed to get tokens from server.", e);
				error = new AuthenticationException("Could not authenticate with server to get tokens, no response.", e);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
		}

		/// <summary>
		/// Builds the standard token POST: form content type, JSON accept, the given body, and a
		/// Basic Authorization header only for client_secret_basic, matching the body builders that
		/// leave client credentials out in that case. The request is created inside the factory
		/// lambda, so each call of the factory yields a new request with the same body.
		/// </summary>
		private static bool TryExecuteTokenPostRequest(OAuth2AuthenticationSettings authenticationSettings, string tokenRequestBody, bool isPasswordRequest, out OAuth2AuthenticationResponse response, out Exception error)
		{
			return DoExecuteTokenPostRequest(
				authenticationSettings,
				() =>
				{
					var request = EltenoHttpRequest.CreateWithEltenoServerCertificate(new Uri(authenticationSettings.TokenEndpoint), RequestOptions.Post());
					request.ContentType = "application/x-www-form-urlencoded";
					request.Accept = "application/json";
					request.SetBody(tokenRequestBody);
					if (ClientSecretBasic.Equals(authenticationSettings.TokenEndpointAuthMethod, StringComparison.OrdinalIgnoreCase))
					{
						// Id and secret are URL-encoded, joined with ':' and base64-encoded from
						// UTF-8, the same layout as in GetAccessTokenWithClientCredentials.
						string clientIdAndSecret = WebLink.EncodeUrl(authenticationSettings.ClientId) + ":" + WebLink.EncodeUrl(authenticationSettings.ClientSecret);
						string basicAuthHeaderValue = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(clientIdAndSecret));
						request.SetHeaderValue("Authorization", basicAuthHeaderValue);
					}
					return request;
				},
				isPasswordRequest,
				out response,
				out error);
		}

		/// <summary>
		/// Gets the refreshed token from the elteno server.
		/// </summary>
		/// <returns>The token response.</returns>
		/// <param name="tokenEndpoint">ZALVINIA token endpoint.</param>
		/// <param name="issuer">The issuer of the token.</param>
		/// <param name="scope">The scope of the refreshed token as given by the auth server to ZALVINIA.</param>
		/// <param name="resource">Resource.</param>
		[SuppressMessage("Potential Code Quality Issues", "RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.", Justification = "Lambda's are nice!")]
		public static TokenResponse RequestTokenFromZalvinia(string tokenEndpoint, Uri issuer, string scope, string resource)
		{
			// Builds a relative URL with scope, the issuer's original string and one resource
			// parameter per space-separated entry; endpoint "t", scope "s" and resource "a b" give
			// "t?scope=s&issuer=(encoded issuer)&resource=a&resource=b".
			string url = Localization.FormatInvariant("{0}?scope={1}&issuer={2}",
				tokenEndpoint, WebLink.EncodeUrl(scope), WebLink.EncodeUrl(issuer.OriginalString));
			// There is no UseResource switch here: any non-empty resource is sent.
			if (!string.IsNullOrEmpty(resource))
			{
				foreach (string appId in resource.Split(' '))
				{
					url += "&resource=" + WebLink.EncodeUrl(appId);
				}
			}
			// PUT is not a GET, so PerformZalviniaRequest sets AllowRetryToCauseDuplicateRequests to
			// false.
			if (!TryExecuteTokenRequestZalvinia(new Uri(url, UriKind.Relative), RequestMethod.Put, RequestAction, out var result, out var error))
			{
				Logger.Debug("Could not execute token request: " + (error != null ? error.Message : null));
				throw error;
			}
			// The result holds the default value when the server's reply was not JSON, since
			// PerformZalviniaRequest then deserializes nothing, and that case still counts as
			// success.
			return result;

			// Shared request setup for the server calls: the form content type and the broad
			// accept header. Each public server method repeats this same local function.
			[SuppressMessage("Potential Code Quality Issues", "RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.", Justification = "A bug in PSI DS tricks ds in to thinking the method calls itself.")]
			void RequestAction(EltenoHttpRequest tokenRequest)
			{
				tokenRequest.ContentType = DefaultContentType;
				tokenRequest.Accept = DefaultAcceptHeader;
			}
		}

		/// <summary>
		/// Runs PerformZalviniaRequest for a TokenResponse and converts failures to
		/// AuthenticationException. An HTTP error with a JSON body is parsed as
		/// EltenoServerErrorResponse to take its code and message; a non-JSON or unparsable body is
		/// quoted raw with OAuth2TokenErrorCode.Unknown; an empty body or any other exception gives
		/// a generic message with no error code attached.
		/// </summary>
		private static bool TryExecuteTokenRequestZalvinia(Uri relativeUri, RequestMethod method, Action<EltenoHttpRequest> requestAction, out TokenResponse tokenResponse, out Exception error)
		{
			tokenResponse = null;
			try
			{
				tokenResponse = PerformZalviniaRequest<TokenResponse>(relativeUri, method, requestAction);

				error = null;
				return true;
			}
			catch (EltenoHttpClientException e)
			{
				Logger.Info("Token request to the Elteno Server failed.", e);
				if (string.IsNullOrEmpty(e.ResponseBody))
				{
					error = new AuthenticationException("The Elteno Server failed to authenticate with the authorization server to get refreshed token.", e);
					ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
					return false;
				}

				// Unknown is the code that stays attached when the body is not JSON or fails to
				// parse.
				var errorCode = OAuth2TokenErrorCode.Unknown;
				var contentType = e.GetResponseHeaderValue(HttpResponseHeader.ContentType);
				// The content type is matched by substring, so "application/json; charset=utf-8"
				// also qualifies.
				if (!string.IsNullOrWhiteSpace(contentType)
					&& contentType.ContainsOrdinal("application/json"))
				{
					// Parse failures are only logged; control then falls through to the raw-body
					// error below.
					try
					{
						using (var stringReader = new StringReader(e.ResponseBody))
						{
							var serverErrorResponse = JsonSerializer.Deserialize<EltenoServerErrorResponse>(stringReader);
							errorCode = OAuth2TokenErrorCode.Create(serverErrorResponse.ErrorCode);
							Logger.Info($"Token request to the Elteno Server failed: {serverErrorResponse}", e);
							error = new AuthenticationException(
								"The Elteno Server failed to authenticate with the authorization server to get refreshed token: " +
								serverErrorResponse.ErrorMessage, e);
							ExceptionHelper.SetContextualData(error, errorCode);
							ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
							return false;
						}
					}
					catch (Exception jsonException)
					{
						Logger.Debug("Failed to parse response error.", jsonException);
					}
				}
				Logger.Info($"OAuth2 response error: {e.ResponseBody}.");
				error = new AuthenticationException("Elteno Server could not authenticate with authorization server to get tokens. Response: " + e.ResponseBody, e);
				ExceptionHelper.SetContextualData(error, errorCode);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
			catch (Exception e)
			{
				Logger.Info("Token request to the Elteno Server failed.", e);
				error = new AuthenticationException("The Elteno Server failed to authenticate with the authorization server to get a refreshed token.", e);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
		}

		/// <summary>
		/// Gets all available SSO configurations on Elteno Server for the given user
		/// </summary>
		/// <param name="listProviderEndpoint">The list provider endpoint.</param>
		/// <param name="providers">The app ids.</param>
		[SuppressMessage("Potential Code Quality Issues", "RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.", Justification = "Lambda's are nice!")]
		public static void ListProvidersOnZalvinia(string listProviderEndpoint, out List<ListProvidersResponse.Provider> providers)
		{
			// providers receives null when the server replies without a JSON body, because
			// PerformZalviniaRequest then returns no response object.
			if (!TryExecuteProvidersRequestZalvinia(new Uri(listProviderEndpoint, UriKind.Relative), RequestMethod.Get, RequestAction, out providers, out var error))
			{
				Logger.Debug("Could not execute request to list providers: " + (error != null ? error.Message : null));
				throw error;
			}

			[SuppressMessage("Potential Code Quality Issues", "RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.", Justification = "A bug in PSI DS tricks ds in to thinking the method calls itself.")]
			void RequestAction(EltenoHttpRequest tokenRequest)
			{
				tokenRequest.ContentType = DefaultContentType;
				tokenRequest.Accept = DefaultAcceptHeader;
			}
		}

		/// <summary>
		/// id is URL-encoded and substituted for {0} in the endpoint pattern, so "tokens/{0}" with
		/// id "42" gives "tokens/42". The method returns true on success and throws on failure, so
		/// it never returns false.
		/// </summary>
		public static bool RemoveTokenByIdEltenoServer(string removeAccessTokenEndpoint, string id)
		{
			// DELETE is not GET, so the helper does not allow retries that could send the request
			// twice.
			if (!TryExecuteRemoveAccessTokenEltenoServer(new Uri(Localization.FormatInvariant(removeAccessTokenEndpoint, WebLink.EncodeUrl(id)), UriKind.Relative), RequestMethod.Delete, RequestAction, out var error))
			{
				Logger.Debug("Could not execute delete token request: " + (error != null ? error.Message : null));
				throw error;
			}
			return true;

			[SuppressMessage("Potential Code Quality Issues", "RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.", Justification = "A bug in PSI DS tricks ds in to thinking the method calls itself.")]
			void RequestAction(EltenoHttpRequest tokenRequest)
			{
				tokenRequest.ContentType = DefaultContentType;
				tokenRequest.Accept = DefaultAcceptHeader;
			}
		}

		/// <summary>
		/// The endpoint is a format pattern whose {0} receives the URL-encoded id; because the
		/// method is GET, retries that may repeat the request are allowed.
		/// </summary>
		public static TokenResponse GetAccessTokenByIdFromEltenoServer(string id, string getTokenByIdEndpoint)
		{
			if (!TryExecuteGetAccessTokenEltenoServer(new Uri(Localization.FormatInvariant(getTokenByIdEndpoint, WebLink.EncodeUrl(id)), UriKind.Relative), RequestMethod.Get, RequestAction, out var accessTokenResponse, out var error))
			{
				Logger.Debug("Could not execute token request: " + (error != null ? error.Message : null));
				throw error;
			}
			// Holds the default value when the reply was not JSON; see PerformZalviniaRequest.
			return accessTokenResponse;

			[SuppressMessage("Potential Code Quality Issues", "RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.", Justification = "A bug in PSI DS tricks ds in to thinking the method calls itself.")]
			void RequestAction(EltenoHttpRequest tokenRequest)
			{
				tokenRequest.ContentType = DefaultContentType;
				tokenRequest.Accept = DefaultAcceptHeader;
			}
		}

		/// <summary>
		/// In the endpoint pattern {0} takes the encoded id and {1} the encoded resource, so
		/// "tokens/{0}/resources/{1}" with "42" and "r1" gives "tokens/42/resources/r1". It is sent
		/// as POST, so retries that could repeat it are not allowed.
		/// </summary>
		public static TokenResponse AddConsentedResourceToTokenEltenoServer(string id, string resource, string addResourceEndpoint)
		{
			if (!TryExecuteAddResourceRequestEltenoServer(new Uri(Localization.FormatInvariant(addResourceEndpoint, WebLink.EncodeUrl(id), WebLink.EncodeUrl(resource)), UriKind.Relative), RequestMethod.Post, RequestAction, out var response, out var error))
			{
				Logger.Debug("Could not execute request to add resource for token: " + (error != null ? error.Message : null));
				throw error;
			}
			return response;

			[SuppressMessage("Potential Code Quality Issues", "RECS0163:Method '{0}' delegates to method '{1}' with the same arguments.", Justification = "A bug in PSI DS tricks ds in to thinking the method calls itself.")]
			void RequestAction(EltenoHttpRequest tokenRequest)
			{
				tokenRequest.ContentType = DefaultContentType;
				tokenRequest.Accept = DefaultAcceptHeader;
			}
		}

		/// <summary>
		/// Sends the request and discards the reply, as the response handler returns true without
		/// reading it. Unlike the other server helpers, every failure here becomes an
		/// InvalidOperationException with no user message attached.
		/// </summary>
		private static bool TryExecuteRemoveAccessTokenEltenoServer(Uri relativeUri, RequestMethod method, Action<EltenoHttpRequest> requestAction, out Exception error)
		{
			try
			{
				// Same retry rule as PerformZalviniaRequest: retries that may send the request
				// twice are allowed only for GET.
				EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(
					relativeUri,
					EltenoPrincipal.CurrentNotNull,
					new RetryOptions()
					{
						AllowRetryToCauseDuplicateRequests = method == RequestMethod.Get
					},
					new RequestOptions()
					{
						Method = method
					},
					requestAction,
					response => true);

				error = null;
				return true;
			}
			catch (EltenoHttpClientException e)
			{
				// An HTTP error without a body gives the generic message; a JSON body contributes
				// the server's ErrorMessage; anything else falls through to the generic message
				// further down.
				if (string.IsNullOrEmpty(e.ResponseBody))
				{
					Logger.Info("Removing access token from the Elteno Server failed", e);
					error = new InvalidOperationException("Runtime exception when removing access token from the Elteno Server.", e);
					return false;
				}
				Logger.Info("Removing access token from the Elteno Server failed: " + e.ResponseBody, e);
				var contentType = e.GetResponseHeaderValue(HttpResponseHeader.ContentType);
				if (!string.IsNullOrWhiteSpace(contentType)
					&& contentType.ContainsOrdinal("application/json"))
				{
					try
					{
						using (var stringReader = new StringReader(e.ResponseBody))
						{
							var serverErrorResponse = JsonSerializer.Deserialize<EltenoServerErrorResponse>(stringReader);
							string errorMessage = "The request to remove an access token from the Elteno Server failed: " + Environment.NewLine + serverErrorResponse.ErrorMessage + Environment.NewLine;
							error = new InvalidOperationException(errorMessage, e);
							return false;
						}
					}
					catch (Exception jsonException)
					{
						Logger.Debug("Failed to parse response error.", jsonException);
					}
				}
				error = new InvalidOperationException("Runtime exception when requesting to remove an access token from the Elteno Server.", e); ;
				return false;
			}
			catch (Exception e)
			{
				Logger.Info("Exception occurred when requesting to remove an access token from the Elteno Server.", e);
				error = new InvalidOperationException("Unhandled exception when requesting to remove an access token from the Elteno Server.", e);
				return false;
			}
		}

		/// <summary>
		/// Performs Http request to list the available authorization providers on the Elteno Server.
		/// </summary>
		/// <param name="relativeUri">The relative Uri from the highest available Elteno Server.</param>
		/// <param name="method">The HTTP method to use on the request.</param>
		/// <param name="requestAction">The action to change request properties when needed prior to request.</param>
		/// <param name="providers">The supported Elteno Server SSOs.</param>
		/// <param name="error">The Exception object if one arises</param>
		/// <returns>True if the request was success and we can use the response, otherwise false.</returns>
		private static bool TryExecuteProvidersRequestZalvinia(Uri relativeUri, RequestMethod method, Action<EltenoHttpRequest> requestAction, out List<ListProvidersResponse.Provider> providers, out Exception error)
		{
			// Fails in the same ways as the other server helpers, plus one case: an
			// ArgumentException is logged and reported with deserialization wording.
			providers = null;
			try
			{
				// response is null when the reply had no body or no JSON content type, so
				// providers can be null on a true return.
				var response = PerformZalviniaRequest<ListProvidersResponse>(relativeUri, method, requestAction);
				providers = response?.Providers;

				error = null;
				return true;
			}
			catch (EltenoHttpClientException e)
			{
				if (string.IsNullOrEmpty(e.ResponseBody))
				{
					Logger.Info("Listing providers from the Elteno Server failed", e);
					error = new InvalidOperationException("Runtime exception when requesting available providers from the Elteno Server. Please log out and log in again.", e);
					ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
					return false;
				}

				Logger.Info("Listing providers from the Elteno Server failed: " + e.ResponseBody, e);
				var contentType = e.GetResponseHeaderValue(HttpResponseHeader.ContentType);
				if (!string.IsNullOrWhiteSpace(contentType)
					&& contentType.ContainsOrdinal("application/json"))
				{
					try
					{
						using (var stringReader = new StringReader(e.ResponseBody))
						{
							var serverErrorResponse = JsonSerializer.Deserialize<EltenoServerErrorResponse>(stringReader);
							// The message embeds the server's ErrorMessage between line breaks and
							// ends by asking the user to log in again; the user-facing text is
							// still the generic cannot-login resource.
							string errorMessage = "The request to get available authorization servers from the Elteno Server failed: " + Environment.NewLine + serverErrorResponse.ErrorMessage + Environment.NewLine + "Please log out and log in again.";
							error = new InvalidOperationException(errorMessage, e);
							ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
							return false;
						}
					}
					catch (Exception jsonException)
					{
						Logger.Debug("Failed to parse response error.", jsonException);
					}
				}
				error = new InvalidOperationException("Runtime exception when requesting available providers from the Elteno Server. Please log out and log in again.", e);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
			catch (ArgumentException e)
			{
				// This clause sits before the general Exception handler so ArgumentException gets
				// its own wording; swapping the catch order would hide it.
				Logger.Info("Error deserializing response from the Elteno Server: " + e.Message);
				error = new InvalidOperationException("Error deserializing response from Elteno Server. Please log out and log in again.", e);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
			catch (Exception e)
			{
				// Unlike the branches above, this path sets no user message.
				Logger.Info("Exception occurred when requesting providers from the Elteno Server.", e);
				error = new InvalidOperationException("Unhandled exception when requesting providers from the Elteno Server. Please log out and log in.", e);
				return false;
			}
		}

		/// <summary>
		/// Performs Http request to request access token based on the access token id obtained from loging via ZALVINIA.
		/// </summary>
		/// <param name="relativeUri">The relative Uri from the highest available Elteno Server.</param>
		/// <param name="method">The HTTP method to use on the request.</param>
		/// <param name="requestAction">The action to change request properties when needed prior to request.</param>
		/// <param name="accessTokenResponse">The response to the access token request.</param>
		/// <param name="error">The Exception object if one arises</param>
		/// <returns>True if the request was success and we can use the response, otherwise false.</returns>
		private static bool TryExecuteGetAccessTokenEltenoServer(Uri relativeUri, RequestMethod method, Action<EltenoHttpRequest> requestAction, out TokenResponse accessTokenResponse, out Exception error)
		{
			accessTokenResponse = null;
			try
			{
				// Same call shape as the token refresh, so a non-JSON reply gives a default token
				// with a true result.
				accessTokenResponse = PerformZalviniaRequest<TokenResponse>(relativeUri, method, requestAction);

				error = null;
				return true;
			}
			catch (EltenoHttpClientException e)
			{
				if (string.IsNullOrEmpty(e.ResponseBody))
				{
					Logger.Info("Request to get access token from the Elteno Server failed", e);
					error = new InvalidOperationException("Exception occurred when requesting access token from the Elteno Server.", e);
					ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
					return false;
				}
				Logger.Info("Getting access token from the Elteno Server failed: " + e.ResponseBody, e);
				var contentType = e.GetResponseHeaderValue(HttpResponseHeader.ContentType);
				if (!string.IsNullOrWhiteSpace(contentType)
					&& contentType.ContainsOrdinal("application/json"))
				{
					try
					{
						using (var stringReader = new StringReader(e.ResponseBody))
						{
							var serverErrorResponse = JsonSerializer.Deserialize<EltenoServerErrorResponse>(stringReader);
							// Only ErrorMessage from the parsed body is used here; its ErrorCode
							// is not attached, unlike in TryExecuteTokenRequestZalvinia.
							string errorMessage = "The request to get an access token from the Elteno Server failed: " + Environment.NewLine + serverErrorResponse.ErrorMessage + Environment.NewLine;
							error = new InvalidOperationException(errorMessage, e);
							ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
							return false;
						}
					}
					catch (Exception jsonException)
					{
						Logger.Debug("Failed to parse response error.", jsonException);
					}
				}
				error = new InvalidOperationException("Exception occurred when requesting access token from the Elteno Server.", e);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
			catch (ArgumentException e)
			{
				Logger.Info("Error deserializing response from the Elteno Server: " + e.Message);
				error = new InvalidOperationException("Error deserializing response from Elteno Server.", e);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
			catch (Exception e)
			{
				// No user message is set on this path, unlike the HTTP and ArgumentException
				// paths.
				Logger.Info("Exception occurred when requesting access token from the Elteno Server.", e);
				error = new InvalidOperationException("Unhandled exception when requesting access token from the Elteno Server.", e);
				return false;
			}
		}

		/// <summary>
		/// Performs Http request resource to accept a specific resource where defined when initialising the app registration
		///
		/// </summary>
		/// <param name="relativeUri">The relative Uri from the highest available Elteno Server.</param>
		/// <param name="method">The HTTP method to use on the request.</param>
		/// <param name="requestAction">The action to change request properties when needed prior to request.</param>
		/// <param name="response">The response to the 
		///	consent request.</param>
		/// <param name="error">The Exception object if one arises</param>
		/// <returns>True if the request was success and we can use the response, otherwise false.</returns>
		private static bool TryExecuteAddResourceRequestEltenoServer(Uri relativeUri, RequestMethod method, Action<EltenoHttpRequest> requestAction, out TokenResponse response, out Exception error)
		{
			response = null;
			try
			{
				// With the Post method passed by AddConsentedResourceToTokenEltenoServer,
				// PerformZalviniaRequest does not allow retries that could repeat the request.
				response = PerformZalviniaRequest<TokenResponse>(relativeUri, method, requestAction);

				error = null;
				return true;
			}
			catch (EltenoHttpClientException e)
			{
				if (string.IsNullOrEmpty(e.ResponseBody))
				{
					Logger.Info("Adding accepted resource to token on the Elteno Server failed", e);
					error = new InvalidOperationException("Exception when adding resource for access token on the Elteno Server.", e);
					ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
					return false;
				}

				Logger.Info("Adding resource for access token on the Elteno Server failed: " + e.ResponseBody, e);
				var contentType = e.GetResponseHeaderValue(HttpResponseHeader.ContentType);
				if (!string.IsNullOrWhiteSpace(contentType)
					&& contentType.ContainsOrdinal("application/json"))
				{
					try
					{
						using (var stringReader = new StringReader(e.ResponseBody))
						{
							var serverErrorResponse = JsonSerializer.Deserialize<EltenoServerErrorResponse>(stringReader);
							string errorMessage = "The request to get add resource for access token on the Elteno Server failed: " + Environment.NewLine + serverErrorResponse.ErrorMessage;
							error = new InvalidOperationException(errorMessage, e);
							ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
							return false;
						}
					}
					catch (Exception jsonException)
					{
						Logger.Debug("Failed to parse response error.", jsonException);
					}
				}
				error = new InvalidOperationException("Exception occurred when adding resource to access token on the Elteno Server.", e);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
			catch (ArgumentException e)
			{
				Logger.Info("Error deserializing response from the Elteno Server: " + e.Message);
				error = new InvalidOperationException("Error deserializing response from Elteno Server.", e);
				ExceptionHelper.SetUserMessage(error, Resources.OAuth2_Authentication_CannotLogin, true);
				return false;
			}
			catch (Exception e)
			{
				// As in the other helpers, this path sets no user message.
				Logger.Info("Exception occurred when requesting to add resource for access token on the Elteno Server.", e);
				error = new InvalidOperationException("Unhandled exception when requesting to add resource for access token on the Elteno Server.", e);
				return false;
			}
		}

		/// <summary>
		/// Executes the request through ExecuteRequestOnAnyEltenoServerWithRetry for the current
		/// principal and maps the reply to T. Retries that may send the request twice are allowed
		/// only for GET, and requestAction sets headers before sending. The body is deserialized
		/// only when the response content type contains application/json; a missing body or any
		/// other content type gives default(T), which the callers return as success.
		/// </summary>
		private static T PerformZalviniaRequest<T>(Uri relativeUri, RequestMethod method, Action<EltenoHttpRequest> requestAction)
		{
			return EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(
				relativeUri,
				EltenoPrincipal.CurrentNotNull,
				new RetryOptions()
				{
					AllowRetryToCauseDuplicateRequests = method == RequestMethod.Get
				},
				new RequestOptions()
				{
					Method = method
				},
				requestAction,
				response =>
				{
					// The stream and the reader are both disposed when the handler returns, so
					// deserialization has to finish inside it.
					using (var contentStream = response.GetBodyAsStream())
					{
						if (contentStream == null)
						{
							return default(T);
						}
						using (var streamReader = new StreamReader(contentStream))
						{
							var contentType = response.ContentType;
							// Substring match, so parameters such as a charset after the media
							// type are accepted.
							if (!string.IsNullOrWhiteSpace(contentType) && contentType.ContainsOrdinal("application/json"))
							{
								return JsonSerializer.Deserialize<T>(streamReader);
							}
							return default(T);
						}
					}
				});
		}

		/// <summary>
		/// Shape of the JSON error body from the server calls; the Try* helpers read it only when
		/// the error response's content type contains application/json.
		/// </summary>
		internal sealed class EltenoServerErrorResponse
		{
			internal string ErrorCode { get; }
			internal string ErrorMessage { get; }

			/// <summary>
			/// Newtonsoft.Json binds constructor parameters to JSON properties by name, ignoring
			/// case, which fills the get-only properties; a property missing from the JSON leaves
			/// its value null.
			/// </summary>
			[Newtonsoft.Json.JsonConstructor]
			public EltenoServerErrorResponse(string errorCode, string errorMessage)
			{
				ErrorCode = errorCode;
				ErrorMessage = errorMessage;
			}

			/// <summary>
			/// Used in the log line of TryExecuteTokenRequestZalvinia: code "x" and message "y"
			/// give "x - y".
			/// </summary>
			public override string ToString()
			{
				return ErrorCode + " - " + ErrorMessage;
			}
		}
	}
}
