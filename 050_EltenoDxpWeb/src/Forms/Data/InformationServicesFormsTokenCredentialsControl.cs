/*
 * Runs an OAuth2 sign-in for a data source from the Forms UI. When the page script calls Read with
 * "SignIn", AuthenticateUsingBrowser builds an initiate URL on the server's public address, with a
 * loopback redirect on a random free port. It opens that URL with the shell and waits on an
 * HttpListener for the browser's callback. The callback's error and error_description query values
 * decide the returned error and the page sent back to the browser. Only one attempt runs at a
 * time: a lock-guarded busy flag with Monitor.Wait and PulseAll makes a new attempt cancel and
 * wait for the previous one, and Dispose cancels any pending wait.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Login.OAuth2;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

#pragma warning disable ELTENO_INTERNAL
namespace Elteno.Dxp.Web.Forms.Data
{
	using Properties = global::Elteno.Dxp.Data.Access.Properties;

	/// <summary>
	/// A control that allows an Information Services data source
	/// to authenticate via the Forms UI. The user authenticates via an oauth2 login page opened in a browser.
	/// </summary>
	internal class InformationServicesFormsTokenCredentialsControl : InformationServicesTokenCredentialsControl
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(InformationServicesFormsTokenCredentialsControl));
		/// <summary>
		/// Base redirect address on the IPv4 loopback with no port; CreateRedirectUri copies it and
		/// sets a free port for each attempt.
		/// </summary>
		private static readonly Uri DefaultFormsRedirectAddress = new Uri(Localization.FormatInvariant("http://{0}/", IPAddress.Loopback));

		private readonly InformationServicesTokenCredentialsPromptModel model;

		/// <summary>
		/// Placeholders are {0} issuer, {1} scope, {2} an optional "&amp;resource=..." fragment or
		/// nothing, and {3} the redirect URI; all values are URL-encoded before they are inserted.
		/// </summary>
		private const string ZalviniaAuthenticationEndpoint = @"/elteno/auth/oauth2/v1/initiate?iss={0}&scope={1}{2}&target_uri={3}";

		/// <summary>
		/// Read and written only under authenticationLock; every exit from AuthenticateUsingBrowser
		/// resets it to false and calls PulseAll so that waiting attempts can proceed.
		/// </summary>
		private bool isAuthenticating;

		/// <summary>
		/// Replaced at the start of each attempt; a newer attempt or Dispose cancels it to end the
		/// current wait.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Set by Dispose under the lock; a later SignIn then throws OperationCanceledException,
		/// which Read turns into null.
		/// </summary>
		private bool disposed;
		private readonly object authenticationLock = new object();

		public InformationServicesFormsTokenCredentialsControl(InformationServicesTokenCredentialsPromptModel model)
			: base(model)
		{
			this.model = model;
		}

		///  <inheritdoc />
		public override void Initialize(Guid viewId, StringBuilder scriptBuilder)
		{
			var configuration = ToBundle(model, HelpTopicId, HelpTopicId);
			// Emits one init call carrying the view id and the configuration JSON; HelpTopicId
			// serves as both the forms and the web help id.
			string script = Invariant($"Elteno.Data.Access.OAuth2TokenCredentialsControl.init('{viewId}', {configuration.ToJson()}, true, false);");
			scriptBuilder.AppendLine(script);
		}

		/// <summary>
		/// The help topic id.
		/// </summary>
		internal override string HelpTopicId
		{
			get { return "209010"; }
		}

		/// <summary>
		/// The help context id.
		/// </summary>
		internal override string HelpContextId
		{
			get { return "209010"; }
		}

		/// <inheritdoc />
		public override string Title
		{
			get { return WebControlResources.InformationServicesDataSourceLogin_Title; }
		}

		/// <inheritdoc />
		public override object Read(string method, string args)
		{
			// Only "SignIn" is handled here and other methods go to the base class. A canceled
			// attempt returns null, and an InvalidOperationException (a listener that fails to
			// start, or a faulted callback) becomes an error bundle that uses the exception
			// message as details.
			try
			{
				if (method == "SignIn")
				{
					var error = AuthenticateUsingBrowser();

					if (error != null)
					{
						return OnError(error);
					}

					return new JsonBundle
					{
						["success"] = true
					};
				}
			}
			catch (OperationCanceledException)
			{
				return null;
			}
			catch (InvalidOperationException e)
			{
				return OnError(
					new InformationServicesAuthenticationError(
						Properties.Resources.OAuth2Login_ConnectErrorDetailsTitle,
						e.Message));
			}

			return base.Read(method, args);
		}

		/// <summary>
		/// Press the login button in the forms UI
		/// </summary>
		/// <returns>The authentication error, or null if no error occurred.</returns>
		private InformationServicesAuthenticationError AuthenticateUsingBrowser()
		{
			CancellationToken cancellationToken;

			// Cancel any ongoing authentication and wait for it to finish.
			lock (authenticationLock)
			{
				// Each pass cancels the running attempt and releases the lock until that attempt
				// pulses on exit; the loop re-checks because PulseAll wakes every waiter, and
				// another caller may already have started.
				while (isAuthenticating)
				{
					cancellationTokenSource.Cancel();
					Monitor.Wait(authenticationLock);
				}

				// Checked after waiting, so a Dispose that happens while this caller waits
				// prevents a new attempt.
				if (disposed)
				{
					throw new OperationCanceledException("Disposed");
				}

				// The old source is disposed only once the previous attempt has finished, so its
				// token is no longer being waited on.
				cancellationTokenSource.Dispose();
				cancellationTokenSource = new CancellationTokenSource();
				cancellationToken = cancellationTokenSource.Token;

				isAuthenticating = true;
			}

			try
			{
				var baseUri = model.TokenAuthenticationService.GetServerPublicUri();
				// A null server address ends the attempt with no error; the busy flag is reset
				// before returning.
				if (baseUri == null)
				{
					lock (authenticationLock)
					{
						isAuthenticating = false;
						Monitor.PulseAll(authenticationLock);
					}

					return null;
				}

				// Returns an error only when no free port was found; in that case the busy flag is
				// reset before returning.
				InformationServicesAuthenticationError error = CreateRedirectUri(out string redirectUri);
				if (error != null)
				{
					lock (authenticationLock)
					{
						isAuthenticating = false;
						Monitor.PulseAll(authenticationLock);
					}

					return error;
				}

				// For example, Resource "api" adds "&resource=api", while an empty Resource adds
				// nothing, so scope is followed directly by "&target_uri=".
				var authResource = !string.IsNullOrEmpty(model.TokenAuthenticationSettings.Resource)
					? $"&resource={WebLink.EncodeUrlParameter(model.TokenAuthenticationSettings.Resource)}"
					: string.Empty;
				string authenticationPath = Localization.FormatInvariant(ZalviniaAuthenticationEndpoint,
					WebLink.EncodeUrlParameter(model.TokenAuthenticationSettings.Issuer.OriginalString),
					WebLink.EncodeUrlParameter(model.TokenAuthenticationSettings.Scope.ToString()),
					authResource,
					WebLink.EncodeUrlParameter(redirectUri));
				// The path begins with "/", so it replaces any path on baseUri and keeps only its
				// scheme, host and port.
				var uri = new Uri(baseUri, authenticationPath);

				// The listener is started before the browser opens, so the callback cannot arrive
				// before anything is listening.
				using (HttpListener httpListener = CreateHttpListener(redirectUri))
				{
					Process.Start(uri.AbsoluteUri);

					// Blocks until a request arrives on the redirect path, or until the wait is
					// canceled.
					HttpListenerContext context = WaitForServerToCallback(httpListener, cancellationToken);

					// Sends an HTTP response to the browser.
					var error_string = context.Request.QueryString.Get("error");
					var error_description = context.Request.QueryString.Get("error_description");
					using (HttpListenerResponse response = context.Response)
					{
						// Only the presence of the "error" query value marks a failure; without
						// it, error is still the null returned by CreateRedirectUri.
						bool loginHasError = error_string != null;
						StringBuilder consoleError = null;
						if (loginHasError)
						{
							var errorCode = OAuth2TokenErrorCode.Create(error_string);
							consoleError = new StringBuilder("Error authenticating with the authorization server");
							if (!string.IsNullOrEmpty(error_description))
							{
								consoleError.Append(": " + error_description);
							}

							var loggerError = new StringBuilder("Error authenticating with the authorization server. " + Environment.NewLine +
																string.Format("Error code: {0}", errorCode));
							if (!string.IsNullOrEmpty(error_description))
							{
								loggerError.Append(Environment.NewLine + "Error description: " + error_description);
							}

							// Errors are not that rare, and the details might help diagnosing the issue.
							Logger.Info(loggerError.ToString());

							// This error becomes the method's return value unless cancellation is
							// raised later.
							error = new InformationServicesAuthenticationError(
								Properties.Resources.OAuth2Login_ConnectErrorDetailsTitle,
								Localization.Format(Properties.Resources.OAuth2PromptModelInformationServices_AuthenticationError,
									model.TokenAuthenticationSettings.Issuer.ToString(), errorCode));
						}

						// The model builds the HTML page shown in the browser from the failure
						// flag and the optional message.
						var responseString = model.ResponsePageHandler(loginHasError, consoleError != null ? consoleError.ToString() : null);

						byte[] buffer = Encoding.UTF8.GetBytes(responseString);
						// The content length is set before the body is written.
						response.ContentLength64 = buffer.Length;
						using (System.IO.Stream output = response.OutputStream)
						{
							output.Write(buffer, 0, buffer.Length);
							output.Close();
						}

						response.Close();
					}

					Thread.Sleep(500); // Pause a little before stopping the HTTP server.
					httpListener.Stop();
					Logger.DebugFormat("HTTP server at {0} stopped.", redirectUri);
				}

				// If the user cancelled, throw a cancel exception.
				cancellationToken.ThrowIfCancellationRequested();

				lock (authenticationLock)
				{
					isAuthenticating = false;
					Monitor.PulseAll(authenticationLock);
				}

				return error;
			}
			catch
			{
				// The busy flag is reset and waiters are woken before rethrowing; otherwise a
				// caller in the wait loop would block forever.
				lock (authenticationLock)
				{
					isAuthenticating = false;
					Monitor.PulseAll(authenticationLock);
				}

				throw;
			}
		}

		private static InformationServicesAuthenticationError CreateRedirectUri(out string redirectUri)
		{
			Logger.Debug("Creating redirect address.");

			int port;
			var success = OAuth2AuthenticationHelper.TryGetRandomUnusedPort(out port);
			if (success)
			{
				Logger.DebugFormat("Found unused port: {0}.", port);
				redirectUri = new UriBuilder(DefaultFormsRedirectAddress) { Port = port }
								  .ToString();

				return null;
			}

			var error = new InformationServicesAuthenticationError(
					Properties.Resources.OAuth2Login_ConnectErrorDetailsTitle,
					Properties.Resources.DataAdapterTokenError_CouldNotFindUnusedPort);
			Logger.Error("Could not create a valid redirect address (no available port found).");
			redirectUri = null;

			return error;
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// The flag is set and the token is canceled under the lock, so this cannot interleave
			// with the token-source swap in AuthenticateUsingBrowser.
			base.Dispose(disposing);

			if (disposing)
			{
				lock (authenticationLock)
				{
					disposed = true;
					cancellationTokenSource.Cancel();
					cancellationTokenSource.Dispose();
				}
			}
		}

		/// <summary>
		/// On HttpListenerException, for example a port taken between the check and Start, the
		/// listener is disposed and the failure is rethrown as InvalidOperationException, which
		/// Read reports as an error bundle.
		/// </summary>
		public static HttpListener CreateHttpListener(string redirectUri)
		{
			Logger.Debug("redirect URI: " + redirectUri);
			var httpListener = new HttpListener();
			try
			{
				httpListener.Prefixes.Add(redirectUri);
				httpListener.Start();
				Logger.Debug("Listening on " + redirectUri);
				return httpListener;
			}
			catch (HttpListenerException ex)
			{
				httpListener.DisposeIfNotNull();
				throw new InvalidOperationException("Failed to start listener", ex);
			}
		}

		public static HttpListenerContext WaitForServerToCallback(HttpListener httpListener, CancellationToken cancellationToken)
		{
			// For prefixes from CreateRedirectUri this path is "/".
			var pathName = new Uri(httpListener.Prefixes.First()).AbsolutePath;
			// Each pass accepts one request; requests for any other path get a 404 and the loop
			// waits again.
			while (true)
			{
				var getContextTask = httpListener.GetContextAsync();

				try
				{
					// With no real token, the wait is bounded by the timeout setting times 1000
					// ms, so 300 s waits 300000 ms; a token from a CancellationTokenSource, as
					// AuthenticateUsingBrowser passes, takes the untimed branch.
					if (Equals(cancellationToken, CancellationToken.None))
					{
						Logger.DebugFormat("Waiting for user input or prompt timeout ({0} s)",
										   Dxp.Framework.Properties.Settings.Default.OAuth2_PromptTimeoutSeconds);
						getContextTask.Wait(Dxp.Framework.Properties.Settings.Default.OAuth2_PromptTimeoutSeconds * 1000, CancellationToken.None);
					}
					else
					{
						Logger.Debug("Waiting for user input or cancelling.");
						getContextTask.Wait(cancellationToken);
					}
				}
				catch (OperationCanceledException e)
				{
					throw new ProgressCanceledException("User canceled authentication.", e);
				}
				catch (InvalidOperationException)
				{
					throw;
				}
#pragma warning disable CA1031
				catch (AggregateException e)
				{
					throw new ProgressCanceledException("User canceled authentication.", e);
				}

				if (getContextTask.IsFaulted)
				{
					throw new InvalidOperationException("Failed to get authentication callback.", getContextTask.Exception);
				}

				if (getContextTask.IsCanceled)
				{
					throw new ProgressCanceledException("User canceled authentication.");
				}

				// A timed Wait returns false when time runs out, leaving the task incomplete.
				if (!getContextTask.IsCompleted)
				{
					httpListener.Stop();
					throw new PromptTimeoutException("Timeout waiting for user input.");
				}

				// User pushed the Cancel authentication button.
				if (ProgressService.CurrentProgress.IsCanceled())
				{
					// Stopping the listener is the only action taken here; CheckCancel below
					// handles the canceled progress.
					httpListener.Stop();
				}

				ProgressService.CurrentProgress.CheckCancel();

				var context = getContextTask.Result;

				// Only AbsolutePath is compared, so "/?code=abc" matches "/" while a request such
				// as "/favicon.ico" does not.
				if (context.Request.Url.AbsolutePath == pathName)
				{
					// Handle expected request path.
					return context;
				}

				// Unexpected request path. Send Not Found and try again.
				using (HttpListenerResponse response = context.Response)
				{
					Logger.DebugFormat("Not found: {0}", context.Request.Url);
					response.StatusCode = 404;
					response.Close();
				}
			}
		}
	}
}
#pragma warning restore ELTENO_INTERNAL
