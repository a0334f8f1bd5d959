using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Tracing;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using log4net;

using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services.Http
{
	/// <summary>
	/// A class for communicating over HTTP with the WebPlayer server, Professional server and Elteno.dxp services.
	/// </summary>
	internal class HttpClient
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (HttpClient));

		private static HttpClient instance;

		/// <summary>
		/// Gets the settings for the HttpClient.
		/// </summary>
		public HttpSettings Settings { get; }

		/// <summary>
		/// Gets the existing instance of HttpClient. Make sure this is previously initialized by calling
		/// <see cref="Create(HttpSettings)"/> once.
		/// </summary>
		/// <exception cref="InvalidOperationException">HttpClient has not been created yet.</exception>
		public static HttpClient Instance
		{
			get
			{
				if (instance == null)
				{
					throw new InvalidOperationException("Cannot use HttpClient before object has been initialized");
				}
				return instance;
			}
		}

		/// <summary>
		/// Determines if HTTP requests/responses should be logged.
		/// </summary>
		private static bool HttpLoggingEnabled
		{
			get { return HttpSettings.HttpLoggingEnabled; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HttpClient"/> class.
		/// </summary>
		/// <param name="settings">
		/// The settings for the HttpClient. <see cref="HttpSettings.SetDownloadTimeout"/> should previously
		/// be called.
		/// </param>
		private HttpClient(HttpSettings settings)
		{
			Robustness.ValidateArgumentNotNull("settings", settings);

			Settings = settings;
		}

		/// <summary>
		/// Returns <c>true</c> if trace or HTTP logging is enabled for all logs.
		/// </summary>
		public static bool IsHttpTraceEnabled
		{
			get { return TraceLogger.IsTraceEnabled(Log) || HttpLoggingEnabled; }
		}

		/// <summary>
		/// Returns <c>true</c> if either trace logging is enabled for the specified log or HTTP logging is enabled for all logs.
		/// </summary>
		public static bool HttpTraceEnabled(ILog log)
		{
			return TraceLogger.IsTraceEnabled(log) || HttpLoggingEnabled;
		}

		/// <summary>
		/// Returns true if the specified log is in debug mode or HTTP logging is enabled for all logs.
		/// </summary>
		public static bool HttpDebugEnabled(ILog log)
		{
			return log.IsDebugEnabled || HttpLoggingEnabled;
		}

		/// <summary>
		/// Initializes the main HttpClient of the process.
		/// </summary>
		public static void Create(HttpSettings settings)
		{
			// Create may run only once per process. It overwrites process-wide ServicePointManager
			// state and subscribes a callback, so a second call would stack another handler and
			// reset global limits.
			if (instance != null)
			{
				throw new InvalidOperationException("HttpClient cannot be initialized more than once.");
			}

			Log.Info($"{nameof(Create)}(): Settings: {settings}");
			// Assigned before the global settings are applied, so the callback registered next and
			// any code using Instance can already see a valid object.
			instance = new HttpClient(settings);

			if (settings.ProxyCredentials != null && WebRequest.DefaultWebProxy != null)
			{
				Log.Debug(string.Format("Adding global proxy credentials to {0}.", WebRequest.DefaultWebProxy));
				// Changes the shared default proxy, so every WebRequest in the process sends these
				// credentials, not only requests from this client.
				WebRequest.DefaultWebProxy.Credentials = settings.ProxyCredentials;
			}

			// Uses += so any callback already registered stays in the invocation list. With
			// several handlers, only the last one's return value decides the outcome, so anything
			// added later can override this check.
			ServicePointManager.ServerCertificateValidationCallback += instance.RemoteCertificateValidationCallback;

			ServicePointManager.SecurityProtocol = HttpSettings.AllowedTlsTypes;
			// Turns off the Expect: 100-continue handshake for every request in the process, so
			// bodies are sent without waiting for an interim response.
			ServicePointManager.Expect100Continue = false;
			ServicePointManager.DefaultConnectionLimit = settings.MaxConnections;
			// ServicePointManager takes milliseconds. For example, 90 seconds becomes 90000. Very
			// large second values would overflow int.
			ServicePointManager.MaxServicePointIdleTime = settings.ConnectionIdleTimeoutSeconds * 1000;

			EltenoRequest.Init(GetUserAgentString(settings.ClientType));

			NetHttpLogging.InitHttpLogging();

			Log.Info("Global settings: " + GetDotNetHttpSettings());
		}

		/// <summary>
		/// Checks if global http settings have been modified (since HttpClient was created) and logs a warning if so.
		/// </summary>
		public static void CheckAndLogGlobalHttpSettings()
		{
			if (instance == null)
			{
				Log.Error("Instance should not be null.");
				return;
			}

			// Compares by delegate equality, which matches only when the current callback is
			// exactly this instance's method with no other handler combined into it. Any extra
			// subscriber, even one added alongside ours, makes the check fail and logs a warning.
			if ((Delegate)ServicePointManager.ServerCertificateValidationCallback != (Delegate)new RemoteCertificateValidationCallback(Instance.RemoteCertificateValidationCallback))
			{
				Log.Warn($"Global HTTPS certificate callback check (ServicePointManager.ServerCertificateValidationCallback) " +
					$"has been modified: {ServicePointManager.ServerCertificateValidationCallback?.Method.DeclaringType}." +
					$"{ServicePointManager.ServerCertificateValidationCallback?.Method.Name}");
			}

			if (ServicePointManager.SecurityProtocol != HttpSettings.AllowedTlsTypes)
			{
				Log.Warn($"Global HTTPS protocols (ServicePointManager.SecurityProtocol) " +
					$"has been modified: {ServicePointManager.SecurityProtocol} ({HttpSettings.AllowedTlsTypes}).");
			}

			if (ServicePointManager.DefaultConnectionLimit != Instance.Settings.MaxConnections)
			{
				Log.Warn($"Global HTTP Connection Limit (ServicePointManager.DefaultConnectionLimit) " +
					$"has been modified: {ServicePointManager.DefaultConnectionLimit} ({instance.Settings.MaxConnections}).");
			}

			// This uses the same seconds-to-milliseconds conversion as Create. The warning prints
			// the configured value in seconds, not milliseconds.
			if (ServicePointManager.MaxServicePointIdleTime != Instance.Settings.ConnectionIdleTimeoutSeconds * 1000)
			{
				Log.Warn($"Global HTTP service point idle timeout (ServicePointManager.MaxServicePointIdleTime) " +
					$"has been modified: {ServicePointManager.MaxServicePointIdleTime} ({instance.Settings.ConnectionIdleTimeoutSeconds}).");
			}
		}

		public ClientWebSocket CreateWebSocketWithProxyAndClientCertificate(Uri socketUri)
		{
			ClientWebSocket socket = new ClientWebSocket();

			socket.Options.Proxy = WebRequest.DefaultWebProxy;
			if (Settings.ProxyCredentials != null && socket.Options.Proxy != null)
			{
				if (IsHttpTraceEnabled)
				{
					Log.Debug("Appending proxy credentials to socket.");
				}
				// Sets credentials on the shared default proxy object, the same one changed in
				// Create, rather than on a copy owned by this socket.
				socket.Options.Proxy.Credentials = Settings.ProxyCredentials;
			}

			// Only URIs for which the settings supply a certificate get one. Otherwise the socket
			// connects without a client certificate.
			if (Settings.TryGetClientCertificate(socketUri, out X509Certificate2 clientCertificate))
			{
				if (IsHttpTraceEnabled)
				{
					Log.Debug("Appending certificate to socket.");
				}
				socket.Options.ClientCertificates.Add(clientCertificate);
			}

			return socket;
		}

		/// <summary>
		/// Gets called during HTTPS communication.
		/// </summary>
		/// <remarks>
		/// This method has to be public to be able to verify anything, since that
		/// is how the API is designed.
		/// </remarks>
		public bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			// Certificate is ok
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			// Certificate is not ok

			// Something bad happening here, report
			if (IsHttpTraceEnabled)
			{
				Log.Debug(Localization.FormatInvariant("Cert warning when testing zalvinia server.\nInfo: '{0}' for " +
					"'{1}'.\nCertificate with problem: {2}", sslPolicyErrors,
					GetSenderInformation(sender),
					X509CertificateInformation.GetCertificateDebugInformation(certificate)));
			}

			// Check if the client has allowed the cert anyway
			if (Settings.AllowCertificateErrors(certificate, sslPolicyErrors))
			{
				return true;
			}

			// The flags are tested one by one and not as if/else, because one handshake can report
			// several errors and each one is logged.
			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
			{
				Log.Error(
					Localization.FormatInvariant("Certificate validation error.\n" +
						"Chain error ({0}) found on '{1}'.\n" +
						"Chain error: {2}.\n" +
						"Certificate with problem: {3}.\n" +
						"Certificate chain with problem: {4}.", sslPolicyErrors, GetSenderInformation(sender), GetChainError(chain),
						X509CertificateInformation.GetCertificateDebugInformation(certificate),
						X509CertificateInformation.GetCertificateChainInformation(chain)));
			}
			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
			{
				Log.Error(
					Localization.FormatInvariant("Certificate host name error.\nError ({0}) found on '{1}'." +
						"\nCertificate with problem: {2}", sslPolicyErrors, GetSenderInformation(sender),
						X509CertificateInformation.GetCertificateDebugInformation(certificate)));
			}
			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
			{
				Log.Error(
					Localization.FormatInvariant("Remote certificate not available error.\n" +
						"Error ({0}) found on '{1}'.\nCertificate with problem: {2}", sslPolicyErrors,
						GetSenderInformation(sender), X509CertificateInformation.GetCertificateDebugInformation(certificate)));
			}

			// Can this ever happen?
			if ((sslPolicyErrors & ~(SslPolicyErrors.RemoteCertificateNotAvailable | SslPolicyErrors.RemoteCertificateNameMismatch |
				SslPolicyErrors.RemoteCertificateChainErrors)) != 0)
			{
				Log.Error(
					Localization.FormatInvariant("Unknown certificate error.\nError ({0}) found on '{1}'." +
						"\nCertificate with problem: {2}", sslPolicyErrors, GetSenderInformation(sender),
						X509CertificateInformation.GetCertificateDebugInformation(certificate)));
			}

			// Returning false makes the platform reject the connection.
			return false;
		}

		/// <summary>
		/// Returns <code>true</code> if the class <code>exception</code> has been thrown due to unauthorized access and as a side
		/// effect sets the uri to the <code>requestUri</code>
		/// </summary>
		/// <param name="exception">
		/// The exception that might have been thrown.
		/// </param>
		/// <param name="requestUri">
		/// Returns requestUri if this is an exception does represent the specified unauthorized.
		/// </param>
		/// <returns>
		/// <c>true</c> if access was denied. <c>False</c> otherwise.
		/// <example>
		/// The <paramref name="requestUri"/> has been sent with HTTP GET and has responded with 401 Unauthorized when using an
		/// anonymous client.
		/// </example>
		/// </returns>
		internal static bool IsUnauthorized(Exception exception, out Uri requestUri)
		{
			// Cleared up front so every false path leaves requestUri null. On a true result it
			// holds the response URI, which may differ from the URI requested after redirects.
			requestUri = null;
			WebException webException = ExceptionHelper.GetAs<WebException>(exception);
			if (webException == null)
			{
				return false;
			}

			//Unfortunately, the server will return an WebResponse Unauthorized when access is denied
			if (webException.Status != WebExceptionStatus.ProtocolError ||
				webException.Response == null)
			{
				return false;
			}
			if (!TryGetRequestUri(webException, out requestUri, out int statusCode))
			{
				return false;
			}
			return statusCode == (int)HttpStatusCode.Unauthorized;
		}

		/// <summary>
		/// Attempts to read the response text of a <see cref="WebException"/>.
		/// </summary>
		public static bool TryGetResponseText(WebException wex, out string responseText)
		{
			Robustness.ValidateArgumentNotNull("wex", wex);
			var response = wex.Response as HttpWebResponse;
			if (response != null)
			{
				try
				{
					// Reading the stream can throw, for example when it is already consumed or the
					// connection is broken. Such errors become a false result instead of
					// propagating.
					return TryGetResponseText(response, out responseText);
				}
				catch (Exception ex)
				{
					Log.Debug("Could not read response text.", ex);
				}
			}

			responseText = null;
			return false;
		}

		/// <summary>
		/// Attempts to read the response text of a <see cref="HttpWebResponse"/>.
		/// </summary>
		public static bool TryGetResponseText(HttpWebResponse response, out string responseText)
		{
			responseText = null;

			Robustness.ValidateArgumentNotNull("response", response);

			// The response stream is always disposed, so the body can be read only once. A second
			// call on the same response will not get the text.
			using (Stream stream = response.GetResponseStream())
			{
				if (stream == null || !stream.CanRead)
				{
					return false;
				}

				// Always decodes as UTF-8 and ignores the response charset.
				using (var reader = new StreamReader(stream, Encoding.UTF8))
				{
					responseText = reader.ReadToEnd();
					return true;
				}
			}
		}

		/// <summary>
		/// Gets the status code of a <see cref="WebResponse"/>.
		/// </summary>
		/// <returns>
		/// The status code of the response.
		/// </returns>
		public static HttpStatusCode GetStatusCode(WebResponse response)
		{
			var httpResponse = response as HttpWebResponse;
			// Returns 0 for null or non-HTTP responses. 0 is not a member of HttpStatusCode, so
			// callers must compare with 0 rather than treating it as a real code.
			return httpResponse != null ? httpResponse.StatusCode : 0;
		}

		/// <summary>
		/// Gets the status code of a <see cref="WebException"/>.
		/// </summary>
		/// <returns>
		/// The status code of the response.
		/// </returns>
		public static HttpStatusCode GetStatusCode(WebException exception)
		{
			return GetStatusCode(exception?.Response);
		}

		/// <summary>
		/// Tries to get the requested URI.
		/// </summary>
		/// <returns>
		/// Returns <c>true</c> if the URI is set.
		/// </returns>
		public static bool TryGetRequestUri(WebException webException, out Uri uri, out int statusCode)
		{
			statusCode = 0;
			uri = null;

			if (webException == null)
			{
				return false;
			}

			var httpWebResponse = webException.Response as HttpWebResponse;
			if (httpWebResponse != null)
			{
				statusCode = (int)httpWebResponse.StatusCode;
				uri = httpWebResponse.ResponseUri;
				return true;
			}

			// Not http web response
			return false;
		}

		/// <summary>
		/// Writes a warning message to the log, also logging information from the <paramref name="exception"/> if it is a <see cref="WebException"/> containing response information.
		/// </summary>
		/// <external-api stability="prerelease"/>
		/// <param name="functionName">The calling function name to print in the log message.</param>
		/// <param name="errorMessage">A message describing what went wrong.</param>
		/// <param name="exception">The exception to log.</param>
		/// <param name="request">The request that was made. The request URI will be logged if the exception URI cannot be retrieved.</param>
		/// <param name="logResponseText">Whether to log actual response text. This might contain sensitive information, but can be very useful for troubleshooting.</param>
		public static void LogHttpWarningException(string functionName, string errorMessage, Exception exception, HttpWebRequest request, bool logResponseText = false)
		{
			WebException webException = exception as WebException;
			string webExceptionDescription = string.Empty;
			var requestUri = request?.RequestUri;

			if (webException != null)
			{
				var exceptionMessage = string.Empty;
				if (logResponseText)
				{
					// On failure exceptionMessage is set to null, so the log shows an empty
					// Response. "---" marks that reading was skipped on purpose.
					TryGetResponseText(webException, out exceptionMessage);
				}
				else
				{
					exceptionMessage = "---";
				}

				webExceptionDescription = $" Status: {webException.Status}, HResult: {webException.HResult}, Response: {exceptionMessage}.";

				// The response URI takes priority over the request URI, which is used only when
				// the exception has no response.
				if (webException.Response != null)
				{
					requestUri = webException.Response.ResponseUri;
				}
			}

			// Logs any drift in global settings right before the warning, so the same log shows
			// whether a changed setting could explain the failure.
			CheckAndLogGlobalHttpSettings();
			Log.Warn($"{functionName}({requestUri}, RequestId {EltenoRequest.TryGetRequestId(request)}, " +
				$"User {EltenoPrincipal.Current}):\n {errorMessage}{webExceptionDescription}\n " +
				$"{GetDotNetHttpSettings()}", exception);
		}

		/// <summary>
		/// Tries to get the the <see cref="AuthenticationSchemes"/> and the parameter used to authenticate. Returns false if no AuthenticationSchemes could be extracted from the <paramref name="wex"/>.
		/// </summary>
		public static bool TryGetAuthenticationScheme(WebException wex, string headerName, out AuthenticationSchemes authenticationSchemes, out string parameter)
		{
			authenticationSchemes = AuthenticationSchemes.None;
			parameter = null;
			// wex must not be null here, because it is dereferenced without a check.
			HttpWebResponse webResponse = wex.Response as HttpWebResponse;
			if (webResponse == null)
			{
				Log.Debug("Cannot get authentication scheme, no response.");
				return false;
			}

			string[] wwwAuthenticateHeaderValues = webResponse.Headers.GetValues(headerName);
			if (wwwAuthenticateHeaderValues == null || wwwAuthenticateHeaderValues.Length == 0)
			{
				Log.Debug("Cannot get authentication scheme, no '" + headerName + "' header in response.");
				return false;
			}

			// The first header value with a known scheme wins. Unknown schemes are skipped, and
			// later values are not looked at once a match is found.
			foreach (string i in wwwAuthenticateHeaderValues)
			{
				// Parse throws FormatException on a malformed header value, and this method does
				// not catch it.
				var autheticateInfo = AuthenticationHeaderValue.Parse(i);
				if ("Basic".Equals(autheticateInfo.Scheme, StringComparison.OrdinalIgnoreCase))
				{
					authenticationSchemes = AuthenticationSchemes.Basic;
				}
				else if ("Negotiate".Equals(autheticateInfo.Scheme, StringComparison.OrdinalIgnoreCase))
				{
					authenticationSchemes = AuthenticationSchemes.Negotiate;
				}
				else if ("Ntlm".Equals(autheticateInfo.Scheme, StringComparison.OrdinalIgnoreCase))
				{
					authenticationSchemes = AuthenticationSchemes.Ntlm;
				}
				else
				{
					Log.Debug("Unknown authentication scheme '" + autheticateInfo.Scheme + "'.");
					continue;
				}

				parameter = autheticateInfo.Parameter;
				break;
			}

			if (authenticationSchemes == AuthenticationSchemes.None)
			{
				Log.Debug("No (known) authentication scheme found for '" + headerName + "' in '" + webResponse.Headers[headerName] +
					"'.");
			}

			return authenticationSchemes != AuthenticationSchemes.None;
		}

		public static string GetDotNetHttpSettings()
		{
			string serverCertificateValidationCallbackDeclaringType = $"{ServicePointManager.ServerCertificateValidationCallback?.Method.DeclaringType}." +
				$"{ServicePointManager.ServerCertificateValidationCallback?.Method.Name}";
			return string.Format("SecurityProtocol {0}, DefaultConnectionLimit {1}, MaxServicePointIdleTime {2} " +
				"ServerCertificateValidationCallback {3}", ServicePointManager.SecurityProtocol, ServicePointManager.DefaultConnectionLimit,
				ServicePointManager.MaxServicePointIdleTime, serverCertificateValidationCallbackDeclaringType);
		}

		/// <summary>
		/// Creates a user agent string using Elteno.Dxp.Framework.HttpClient version, Managed.Net version and Elteno.Dxp.VersionInfo version.
		/// </summary>
		private static string GetUserAgentString(EltenoHttpClient.ClientType clientType)
		{
			var userAgent = new StringBuilder();

			// The leading "Mozilla/4.0" token follows the usual browser-style user agent layout,
			// and the client version tokens follow it.
			userAgent.Append("Mozilla/4.0 ");

			// Component information
			userAgent.Append("Elteno.Dxp.Framework.HttpClient/");
			userAgent.Append(AssemblyInformation.GetVersion(Assembly.GetExecutingAssembly()));
			userAgent.Append(' ');
			userAgent.Append("Managed.Net/");
			userAgent.Append(SystemInformation.GetNetVersion());
			userAgent.Append(' ');
			userAgent.Append("Elteno.Dxp.VersionInfo/");
			userAgent.Append(ProductConstants.ProductVersion);
			userAgent.Append(' ');
			userAgent.Append("Elteno.Dxp.ClientType/");
			userAgent.Append(clientType);
			userAgent.Append(' ');
			// No space is appended after "CLR", so the runtime version follows it directly, as in
			// "CLR4.0.30319".
			userAgent.Append("(compatible; .NET CLR");
			userAgent.Append(Environment.Version);
			userAgent.Append(')');

			return userAgent.ToString();
		}

		private static string GetSenderInformation(object theSender)
		{
			var request = theSender as WebRequest;
			if (request != null)
			{
				// Returns null when a WebRequest has no RequestUri, which matches the result for a
				// null sender.
				return request.RequestUri?.ToString();
			}
			else
			{
				if (theSender == null)
				{
					return null;
				}
				return theSender.ToString();
			}
		}

		private static string GetChainError(X509Chain theChain)
		{
			var sb = new StringBuilder();
			if (theChain != null)
			{
				// With an empty ChainStatus this returns an empty string, and the log shows a
				// blank chain error.
				foreach (X509ChainStatus status in theChain.ChainStatus)
				{
					sb.AppendLine(Localization.Format("  Error {0} - {1}.", status.Status, status.StatusInformation));
				}
			}
			return sb.ToString();
		}
	}
}
