/*
 * Runs the interactive OAuth authorization-code sign-in through a local HTTP listener that
 * receives the browser redirect. On its first call, Authenticate starts the listener, trying each
 * redirect address built from the client settings' template and ports. It then stores a fresh
 * random state and waits for one callback request. An async method runs synchronously until its
 * first pending await, so the listener and state are in place once Authenticate returns its task;
 * GetAuthenticationUrl must be called only after that. The callback gets a cobranded page, its
 * code and state are checked, and GoogleAuthorizationBroker exchanges the code, with failures
 * returned as GoogleAuthenticationResult values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google;
using Google.Apis.Util.Store;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.GoogleCommon.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	internal sealed class GoogleAuthentication : IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(GoogleAuthentication));
		/// <summary>
		/// Used when no template is configured; the {0} placeholder receives the port number.
		/// </summary>
		private const string DefaultLocalRedirectAddressTemplate = "http://localhost:{0}/authorize/code";

		private readonly GoogleAuthorizationBroker authorizationBroker;
		private readonly GoogleOAuthSettings clientSettings;
		private readonly IConnectorCobrandingService cobrandingService;

		/// <summary>
		/// Created lazily by Authenticate and reused by later calls until Dispose clears it.
		/// </summary>
		private GoogleHttpListener listener;

		/// <summary>
		/// The state sent in the authorization URL; the callback must echo it back exactly.
		/// </summary>
		private string clientState;

		public GoogleAuthentication(GoogleOAuthSettings clientSettings, IConnectorCobrandingService cobrandingService)
		{
			this.clientSettings = clientSettings;
			this.authorizationBroker = new GoogleAuthorizationBroker(this.clientSettings);
			this.cobrandingService = cobrandingService;
		}

		public string GetAuthenticationUrl()
		{
			// Together these checks mean Authenticate must already have created and started the
			// listener.
			Robustness.Validate(this.listener != null, "The HTTP listener must be initialized.");
			Robustness.Validate(this.listener.IsListening, "The HTTP listener must be started.");
			return this.authorizationBroker.BuildAuthUrl(this.listener.RedirectAddress, this.clientState);
		}

		public async Task<GoogleAuthenticationResult> Authenticate(CancellationToken cancellationToken)
		{
			if (this.listener == null)
			{
				try
				{
					this.listener = this.CreateAndStartHttpListener();
				}
				catch (InvalidOperationException e)
				{
					// Only InvalidOperationException is expected here: it is thrown when no free
					// port can be found or when none of the redirect addresses could be bound.
					return new GoogleAuthenticationResult(
						GoogleAuthenticationStatus.Severe,
						Resources.StartAuthError,
						ExceptionHelper.GetUserMessage(e));
				}
			}
			// sizeof(int) * 8 gives 32 random bytes, which encode to 43 base64url characters once
			// padding is removed. A new value is made on every call, so a URL built before this
			// call carries the old state and fails the comparison below.
			this.clientState = GoogleAuthorizationBroker.GetRandomBase64Url(sizeof(int) * 8);
			try
			{
				var context = await this.ListenForCallback(cancellationToken).ConfigureAwait(false);
				// By the time this returns, the browser has already received the result page for
				// this request.
				if (!this.TryGetAuthorizationCodeFromServerRequest(context, out var authorizationCode, out var returnedState))
				{
					Logger.Debug("Could not extract authorization code from request.");
					return new GoogleAuthenticationResult(GoogleAuthenticationStatus.Failed, Resources.UnknownErrorMessage, Resources.AuthorizationResponseError);
				}
				if (returnedState != this.clientState)
				{
					Logger.DebugFormat("Received request with invalid state ('{0}').", returnedState);
					return new GoogleAuthenticationResult(GoogleAuthenticationStatus.Failed, Resources.UnknownErrorMessage, Resources.AuthorizationResponseError);
				}
				var result = await authorizationBroker.GetUserCredentialFromAuthCodeAsync(
					authorizationCode,
					listener.RedirectAddress,
					cancellationToken).ConfigureAwait(false);

				return new GoogleAuthenticationResult(result);
			}
			catch (OperationCanceledException)
			{
				// Caught before the general handler, so cancellation raised either by
				// ListenForCallback or by the broker is reported as Canceled rather than Failed.
				return new GoogleAuthenticationResult(GoogleAuthenticationStatus.Canceled);
			}
			catch (Exception e)
			{
				// Every other failure, including listener errors and Google API errors, becomes
				// Failed with only the generic message.
				Logger.Error("An error occurred while authenticating the Google connection.", e);
				return new GoogleAuthenticationResult(GoogleAuthenticationStatus.Failed, Resources.UnknownErrorMessage);
			}
		}

		public void Dispose()
		{
			// Clearing the field lets a later Authenticate call create and start a new listener.
			this.listener?.Dispose();
			this.listener = null;
		}

		private static IReadOnlyList<int> ExtractPortNumbers(string portNumbersString)
		{
			var ports = new List<int>();
			// Example: "8080;abc,9090" yields 8080 and 9090 and logs "abc". Empty entries, such as
			// one after a trailing separator, also fail to parse and are logged.
			var rawPorts = portNumbersString.Split(new[] { ';', ',' });
			foreach (var rawPort in rawPorts)
			{
				if (int.TryParse(rawPort, NumberStyles.Integer, CultureInfo.InvariantCulture, out var portNumber))
				{
					ports.Add(portNumber);
				}
				else
				{
					Logger.ErrorFormat("The port number '{0}' is not a valid integer. Change the LocalRedirectPorts preference.", rawPort);
				}
			}
			return ports;
		}
		/// <summary>
		/// Returns one address per parsed port, in the given order; an empty list leaves the caller
		/// with no listener to try.
		/// </summary>
		private static IReadOnlyList<string> CreateRedirectAddresses(string redirectAddressTemplate, string redirectPortsString)
		{
			redirectAddressTemplate = string.IsNullOrWhiteSpace(redirectAddressTemplate)
				? DefaultLocalRedirectAddressTemplate
				: redirectAddressTemplate;

			// A blank port list means one free port chosen by the OS; finding it can throw
			// InvalidOperationException, which reaches Authenticate.
			redirectPortsString = string.IsNullOrWhiteSpace(redirectPortsString)
				? GetRandomUnusedPort()
				: redirectPortsString;

			var addresses = new List<string>();
			var ports = ExtractPortNumbers(redirectPortsString);

			if (ports.Count == 0)
			{
				Logger.Error("Failed to create local redirect URIs because no redirect ports are defined.");
				return addresses;
			}
			try
			{
				// Example: ports 8080 and 8081 give two addresses that differ only where the
				// template has {0}. A template that cannot be formatted already fails on the first
				// port, so the list stays empty.
				addresses.AddRange(ports
					.Select(port => string.Format(
						CultureInfo.InvariantCulture, redirectAddressTemplate, port))
					);
			}
			catch (FormatException exception)
			{
				if (Logger.IsErrorEnabled)
				{
					var message = string.Format(
						CultureInfo.InvariantCulture,
						"Failed to create local redirect URIs using redirect address template '{0}' and port numbers '{1}'",
						redirectAddressTemplate,
						string.Join(",", ports));

					Logger.Error(message, exception);
				}
			}
			return addresses.AsReadOnly();
		}

		private static string GetRandomUnusedPort()
		{
			// Binding port 0 on loopback makes the OS assign a free port. The listener is stopped
			// right away, which releases the port for the HTTP listener.
			var listener = new TcpListener(IPAddress.Loopback, 0);

			try
			{
				listener.Start();
				var port = ((IPEndPoint)listener.LocalEndpoint).Port;
				Logger.Debug(string.Format("Found an unused port: '{0}'", port));
				listener.Stop();
				return port.ToString(CultureInfo.InvariantCulture);
			}
			catch (SocketException)
			{
				throw new InvalidOperationException("Could not find an unused port.");
			}
		}

		private GoogleHttpListener CreateAndStartHttpListener()
		{
			// Create redirect addresses:
			var redirectAddresses = CreateRedirectAddresses(
				this.clientSettings.LocalRedirectAddressTemplate,
				this.clientSettings.LocalRedirectPorts);

			GoogleHttpListener listener = null;
			// Addresses are tried in order and the first listener that starts is returned; a
			// listener that fails to start is disposed before the next address is tried.
			foreach (var redirectAddress in redirectAddresses)
			{
				// Create HTTP listener using redirect address:
				try
				{
					listener = new GoogleHttpListener(redirectAddress);
					listener.Start();
					return listener;
				}
				catch (HttpListenerException e)
				{
					listener?.Dispose();

					#region Diagnostics

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug(
							string.Format(
								"Failed to start HTTP listener with redirect address: '{0}' (error code: {1})",
								redirectAddress,
								e.ErrorCode),
							e);
					}

					#endregion
				}
			}

			#region Diagnostics

			// Reached when every address failed or the list was empty; the thrown exception
			// carries a user message listing the addresses tried.
			var concatenatedRedirectAddresses = string.Join(", ", redirectAddresses);

			var message = $"Failed to start HTTP listener using the defined local redirect addresses: '{concatenatedRedirectAddresses}'";
			Logger.Error(message);
			throw ExceptionHelper.SetUserMessage(new InvalidOperationException(message), Localization.FormatInvariant(
				Resources.StartAuthIncorrectPortsErrorDetailsFormat,
				concatenatedRedirectAddresses));
			#endregion
		}

		/// <summary>
		/// The token is not passed to GetContextAsync and is checked only after the wait fails. A
		/// failure while cancellation is requested therefore surfaces as OperationCanceledException
		/// and is reported as Canceled; any other failure rethrows the original exception.
		/// </summary>
		private async Task<HttpListenerContext> ListenForCallback(CancellationToken cancellationToken)
		{
			try
			{
				return await this.listener.GetContextAsync().ConfigureAwait(false);
			}
			catch (HttpListenerException e)
			{
				cancellationToken.ThrowIfCancellationRequested();

				#region Diagnostics

				Logger.Debug(
					string.Format(
						"Failed to get context from HTTP listener (redirect address: '{0}', is listening: '{1}'). Error code: '{2}'.",
						this.listener.RedirectAddress,
						this.listener.IsListening,
						e.ErrorCode),
					e);

				#endregion

				throw;
			}
			catch (InvalidOperationException e)
			{
				cancellationToken.ThrowIfCancellationRequested();

				#region Diagnostics

				Logger.Debug(
					string.Format(
						"Failed to get context from HTTP listener (redirect address: '{0}', is listening: '{1}').",
						this.listener.RedirectAddress,
						this.listener.IsListening),
					e);

				#endregion

				throw;
			}
		}

		private bool TryGetAuthorizationCodeFromServerRequest(
			HttpListenerContext context,
			out string authorizationCode,
			out string serverState)
		{
			// Get returns null for an absent query parameter, and the checks below rely on that.
			authorizationCode = context.Request.QueryString.Get("code");
			serverState = context.Request.QueryString.Get("state");
			var error = context.Request.QueryString.Get("error");
			var errorDescription = context.Request.QueryString.Get("error_description");

			// The nested usings flush the writer before the stream and response are closed, so the
			// whole page is sent before the values are validated.
			using (var response = context.Response)
			using (var stream = response.OutputStream)
			using (var streamWriter = new StreamWriter(stream))
			{
				// The page variant depends only on these parameters; whether the state matches is
				// checked afterwards by Authenticate.
				bool authenticationFailure = error != null ||
											   serverState == null ||
											   authorizationCode == null;
				var html = this.cobrandingService.GetOAuthAuthenticationResponsePage(authenticationFailure);
				streamWriter.WriteLine(html);
			}

			#region Diagnostics

			/////
			// Handle authorization errors.
			///
			if (error != null)
			{
				// The checks run in this order, so a response carrying an error is logged as that
				// error even if it also lacks a state or code.
				Logger.Error("OAuth authorization error: '" + error + "' - '" + errorDescription + "'");
				return false;
			}

			///
			// Handle malformed authorization responses.
			///
			if (serverState == null)
			{
				Logger.Error("Malformed OAuth authorization response.");
				return false;
			}

			///
			// Handle unavailable authorization code.
			///
			if (authorizationCode == null)
			{
				Logger.Error("OAuth authorization code not available.");
				return false;
			}

			Logger.Debug("OAuth authorization code received from server.");

			return true;

			#endregion
		}
	}
}
