using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.XPath;
using Elteno.Dxp.Automation.ClientJobSender.Properties;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Services.Http;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Automation.ClientJobSender
{
	/// <summary>
	/// The responsibility for this class is details to do with logging into MelbeNo Server.
	/// </summary>
	internal class ServerConnectionManager
	{
		#region MelbeNo Server services constatns

		public const string XsrfTokenCookieName = "XSRF-TOKEN";
		public const string XsrfTokenHeaderName = "X-XSRF-TOKEN";
		private const string ManifestPath = @"/elteno/manifest";
		private const string OAuth2AuthenticationPath = @"/elteno/oauth2/token";
		private const string OAuth2Scope = "internal.automation-services-job.execute";
		#endregion

		#region Internal protocol stuff

		/// <summary>
		/// The supported authentication types
		/// </summary>
		private enum ServerAuthenticationType
		{
			NotSet,
			Basic,
			Windows,
			Certificate,
			OAuth2
		}

		/// <summary>
		/// Data structure to hold parsed data from the OAuth2 access token response.
		/// </summary>
		[DataContract]
		private class OAuth2AccessTokenResponse
		{
			private OAuth2AccessTokenResponse()
			{ }
			
			[DataMember(Name="access_token")]
			public string AccessToken { get; set; }

			[DataMember(Name="token_type")]
			public string TokenType { get; set; }

			[DataMember(Name="scope")]
			public string ScopeString { get; set; }

			internal static OAuth2AccessTokenResponse Create(ServerConnectionManager serverConnectionManager)
			{
				try
				{
					string clientId = Settings.GetAppConfigSetting("Elteno.Authentication.OAuth2.ClientId", (string)null);
					string clientSecret = Settings.OAuth2ClientSecret;
					if (string.IsNullOrWhiteSpace(clientId) || string.IsNullOrWhiteSpace(clientSecret))
					{
						// The secret is replaced by "*****" so that it never reaches the log. An
						// empty string shows that it is missing.
						var message = Global.FormatInvariant("Could not authenticate with server using OAuth2, since setting for ClientId {0} or ClientSecret {1} is not set.", clientId, string.IsNullOrEmpty(clientSecret) ? string.Empty : "*****");
						Logger.Error("ServerConnectionManager", message);
						throw new ConfigurationErrorsException(message, "Elteno.Dxp.ClientJobSender.exe.config", -1);
					}

					// Create uri with expected scheme, such as http(s), to get access token from.
					var accessTokenUri = new Uri(OAuth2AuthenticationPath, UriKind.Relative);

					// Build client credentials value by Base64 encode client_id and client_secret with format (ClientId + ":" + ClientSecret)
					var clientCredentials = WebUtility.UrlEncode(clientId) + ":" + WebUtility.UrlEncode(clientSecret);
					var authStringBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(clientCredentials));

					Logger.Info("ServerConnectionManager", "Authenticating and to get access token from {0}.", accessTokenUri);

                    // Sent unauthenticated and with duplicates disallowed, so a failed token POST
                    // is repeated only where the retry context allows it.
                    using (var response = serverConnectionManager.ExecuteNonAuthenticatedServerRequestWithRetry(accessTokenUri, request =>
                           {
                               request.Headers[HttpRequestHeader.Authorization] = "Basic " + authStringBase64;
                               request.Method = "POST";
                               request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";

                                // Include scopes we request. Use other scopes names here if you want to use other scopes.
                                var buffer = Encoding.UTF8.GetBytes("grant_type=client_credentials&scope=" + WebUtility.UrlEncode(OAuth2Scope));

                               // ContentLength must be set before GetRequestStream is opened. The
                               // body is rebuilt on each retry, because requestApply runs for
                               // every new request.
                               request.ContentLength = buffer.Length;
                               using (var stream = request.GetRequestStream())
                                   stream.Write(buffer, 0, buffer.Length);
                           }, false))
                    using (var responseStream = response.GetResponseStream())
                    {
                        if (responseStream == null)
                        {
                            throw new InvalidOperationException("Empty response stream from access token token request.");
                        }

                        // Only access_token, token_type and scope are mapped. Other fields in the
                        // JSON response are ignored.
                        var accesTokenResponse = (OAuth2AccessTokenResponse)new DataContractJsonSerializer(typeof(OAuth2AccessTokenResponse)).ReadObject(responseStream);
                        Logger.Info(nameof(ServerConnectionManager), "Authenticated successfully with '{0}'. Got token type '{1}' and scopes '{2}'.", response.ResponseUri, accesTokenResponse.TokenType, accesTokenResponse.ScopeString);
                        return accesTokenResponse;
                    }
                }
				catch (Exception ex)
				{
					// Logs the failure without swallowing it; the original exception is rethrown
					// unchanged.
					HandleAndLogException(ex);
					throw;
				}		
			}
		}
        #endregion

        #region Private fields and Constructor

        /// <summary>
        /// The minimum version of the server manifest we support.
        /// </summary>
        private static readonly Version MinServerVersion = new Version(33, 0);

		/// <summary>
		/// <see cref="HttpWebRequest.UserAgent"/> string to use when commununicating with the server.
		/// </summary>
		private static readonly string UserAgentString = GetUserAgentString();
		/// <summary>
		/// Static because CertificateValidationCallback is static, so the last Connect call sets
		/// the policy for all instances.
		/// </summary>
		private static SslPolicyErrors allowedSslCertificateErrors;

		private readonly Uri serverUri;
		private readonly int webServiceRequestTimeoutSeconds;
		private ServerAuthenticationType authenticationType;
		private readonly CookieContainer cookies = new CookieContainer();
		private OAuth2AccessTokenResponse oauthAccessToken;
		private readonly ICredentials proxyCredentials;
		private readonly Action checkCancelAction;

		private ServerConnectionManager(Uri serverUri, int webServiceRequestTimeoutSeconds, Action checkCancelAction)
		{
			Global.ValidateArgumentNotNull("serverUri", serverUri);
			Global.ValidateArgumentNotNull("checkCancelAction", checkCancelAction);
			this.serverUri = serverUri;
			this.webServiceRequestTimeoutSeconds = webServiceRequestTimeoutSeconds;
			this.checkCancelAction = checkCancelAction;

			// Proxy credentials are built once per connection. A user name without a password, or
			// the reverse, falls back to the Windows proxy handling when each request is created.
			if (!string.IsNullOrEmpty(Settings.GetAppConfigSetting("Elteno.Server.Proxy.UserName", null)) && !string.IsNullOrEmpty(Settings.ProxyPassword))
			{
				proxyCredentials = new NetworkCredential(Settings.GetAppConfigSetting("Elteno.Server.Proxy.UserName", null), Settings.ProxyPassword);
			}
        }

		/// <summary>
		/// Connect to MelbeNo Server.
		/// </summary>
		/// <param name="serverUri">Uri to the MelbeNo Server.</param>
		/// <param name="webServiceRequestTimeoutSeconds">Timeout for web service requests in seconds.</param>
		/// <param name="checkCancelAction">Method to check whether cancellation has been requested.</param>
		/// <returns>An instance of <see cref="ServerConnectionManager"/>.</returns>
		/// <exception cref="ArgumentNullException">Argument is <c>null</c>.</exception>
		/// <exception cref="ArgumentException">Argument URI is malformed.</exception>
		/// <exception cref="WebException">The data from the response was not understood.</exception>
		/// <exception cref="HttpRequestException">There was an error posting to the data URI or obtaining the response.</exception>
		/// <exception cref="ConfigurationErrorsException">Missing username and/or password in configuration.</exception>
		public static ServerConnectionManager Connect(Uri serverUri, int webServiceRequestTimeoutSeconds, Action checkCancelAction)
		{
			try
			{
				// The setting is a comma separated list of SslPolicyErrors names, for example
				// "RemoteCertificateNameMismatch,RemoteCertificateChainErrors", which are combined
				// into one flag set. It is reset first because the field is static and shared by
				// all connections.
				string sslCertificateErrors = Settings.GetAppConfigSetting("Elteno.AllowedCertificateValidationErrors", SslPolicyErrors.None.ToString());
				allowedSslCertificateErrors = SslPolicyErrors.None;
				foreach (string certificateError in sslCertificateErrors.Split(','))
					allowedSslCertificateErrors |= Settings.TryParseEnum(certificateError, SslPolicyErrors.None, "Elteno.AllowedCertificateValidationErrors");
				Logger.Debug(nameof(ServerConnectionManager), "Ssl Policy on Errors: " + allowedSslCertificateErrors);

				string tlsVersions = Settings.GetAppConfigSetting("Elteno.AllowedTlsVersions", String.Empty);
				SecurityProtocolType tlsSecurityProtocol = SecurityProtocolType.SystemDefault;
				// The names are OR'ed onto SystemDefault, which is 0. An empty setting leaves
				// SystemDefault, and then the process-wide ServicePointManager protocol is left
				// unchanged.
				foreach (string tls in tlsVersions.Split(','))
					tlsSecurityProtocol |= Settings.TryParseEnum(tls, SecurityProtocolType.SystemDefault, "Elteno.AllowedTlsVersions");
				if (tlsSecurityProtocol != SecurityProtocolType.SystemDefault)
					ServicePointManager.SecurityProtocol = tlsSecurityProtocol;
				Logger.Debug(nameof(ServerConnectionManager), "Tls protocols allowed: " + ServicePointManager.SecurityProtocol);

				Logger.Debug(nameof(ServerConnectionManager), "Connecting to '{0}', using request timeout {1} seconds.", serverUri, webServiceRequestTimeoutSeconds);

				// The manifest must be read before any authenticated request, because
				// CreateZalviniaWebRequest throws while authenticationType is still NotSet.
				var serverConnectionManager = new ServerConnectionManager(serverUri, webServiceRequestTimeoutSeconds, checkCancelAction);
				serverConnectionManager.authenticationType = serverConnectionManager.ReadManifestInformation();
				Logger.Debug(nameof(ServerConnectionManager), "Server authentication type {0}.", serverConnectionManager.authenticationType);
				
				// The OAuth2 token is fetched once here and then renewed only on a 401 inside
				// ExecuteRequestWithRetry.
				if (serverConnectionManager.authenticationType == ServerAuthenticationType.OAuth2)
					serverConnectionManager.oauthAccessToken = OAuth2AccessTokenResponse.Create(serverConnectionManager);
				
				return serverConnectionManager;
			}
			catch (WebException ex)
			{
				HandleAndLogException(ex);
				throw;
			}
		}

		/// <summary>
		/// Execute a web request to MelbeNo Server with request authentication and basic retry functionality in case of failures.
		/// </summary>
		/// <param name="relativeUri">Relative server uri to data service.</param>
		/// <param name="requestApply">An optional method to apply to the <see cref="HttpWebRequest" /> before executing it.</param>
		/// <param name="allowDuplicateRequests">Flag indicating whether duplicate requests may be performed against the server.</param>
		/// <returns>An instance of <see cref="HttpWebResponse" />.</returns>
		/// <exception cref="ArgumentNullException">Argument is <c>null</c>.</exception>
		/// <exception cref="UriFormatException">The URI formed by combining <paramref name="relativeUri" /> and the base URL, is not a valid URI.</exception>
		/// <exception cref="WebException">The server returned an unexpected response.</exception>
		/// <exception cref="HttpRequestException">There was an error posting to the request URI or obtaining the response.</exception>
		public HttpWebResponse ExecuteAuthenticatedServerRequestWithRetry(Uri relativeUri, Action<HttpWebRequest> requestApply, bool allowDuplicateRequests)
		{
			return ExecuteRequestWithRetry(() =>
				{
					var request = CreateZalviniaWebRequest(relativeUri);
					if (requestApply != null)
						requestApply(request);
					return request;
				}, allowDuplicateRequests, true);
		}
		private HttpWebResponse ExecuteNonAuthenticatedServerRequestWithRetry(Uri relativeUri, Action<HttpWebRequest> requestApply, bool allowDuplicateRequests)
		{
			return ExecuteRequestWithRetry(() =>
				{
					var request = CreateNonAuthenticatedZalviniaWebRequest(relativeUri);
					if (requestApply != null)
						requestApply(request);
					return request;
				}, allowDuplicateRequests, false);
		}

		private HttpWebResponse ExecuteRequestWithRetry(Func<HttpWebRequest> requestCreator, bool allowDuplicateRequests, bool isAuthenticatedRequest)
		{
			HttpWebRequest request = null;
			// The retry context decides whether a failure may be retried. Duplicate requests are
			// allowed only when the caller says so, and checkCancelAction can abort the wait.
			var retryContext = new HttpRetryContext(allowDuplicateRequests, checkCancelAction);
			bool hasReLoggedIn = false;
			while (true)
			{
				Exception failure;
				try
				{
					// The request is rebuilt on every attempt, because an HttpWebRequest can be
					// sent only once and a re-login must put the new bearer token into the header.
					request = requestCreator();
					return (HttpWebResponse)request.GetResponse();
				}
				catch (Exception ex)
				{
					failure = ex;
					// Only one re-login per call: a 401 on an authenticated OAuth2 request fetches
					// a fresh token and loops without consuming the retry context. A second 401
					// goes to ShouldRetry like any other failure. The token fetch itself runs
					// unauthenticated, so it never re-enters this branch.
					if (isAuthenticatedRequest && authenticationType == ServerAuthenticationType.OAuth2 && !hasReLoggedIn && HandleAndLogException(ex) == HttpStatusCode.Unauthorized)
					{
						oauthAccessToken = OAuth2AccessTokenResponse.Create(this);
						hasReLoggedIn = true;
					}
					else if (!retryContext.ShouldRetry(request, ex))
					{
						HandleAndLogException(ex);
						throw;						
					}
				}
				// Reached only when the catch block neither rethrew nor returned, that is after a
				// re-login or when a retry is allowed.
				Logger.Console(Global.FormatInvariant(Resources.RetryFailedRequest, retryContext.DelayMilliseconds, failure.Message), Logger.Level.Info);
				retryContext.WaitBeforeNextRetry();
			}
		}

		/// <summary>
		/// Creates an <see cref="HttpWebRequest"/> that is preconfigured to talk to the MelbeNo Server with needed authentication.
		/// </summary>
		/// <param name="relativeUri">uri including most especially query parameters, which shold be made to the service. Actual target uri is given by the combination of this and the base service uri.</param>
		/// <returns>An instance of <see cref="HttpWebRequest"/>.</returns>
		/// <exception cref="ArgumentNullException">Argument is <c>null</c>.</exception>
		/// <exception cref="InvalidOperationException">Thrown when <see cref="ServerAuthenticationType"/> not is set to supported value.</exception>
		/// <exception cref="UriFormatException">The URI formed by combining <paramref name="relativeUri"/> and the base URL, is not a valid URI.</exception>
		public HttpWebRequest CreateZalviniaWebRequest(Uri relativeUri)
		{
			Global.ValidateArgumentNotNull("relativeUri", relativeUri);
			var request = CreateNonAuthenticatedZalviniaWebRequest(relativeUri);
			string userName = Settings.GetAppConfigSetting("Elteno.Authentication.Basic.UserName", null);
			string userPassword = Settings.BasicPassword;

			// Do authentication.
			switch (authenticationType)
			{
				case ServerAuthenticationType.Basic:
					// Basic mode requires both settings. The password is masked as "*****" in the
					// log and the exception, and the user name is shown as-is.
					if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userPassword))
					{
						var message = Global.FormatInvariant("Could not authenticate with server, since setting for username {0} or password {1} is not set.", userName, string.IsNullOrEmpty(userPassword) ? string.Empty : "*****");
						Logger.Error(nameof(ServerConnectionManager), message);
						throw new ConfigurationErrorsException(message, "Elteno.Dxp.ClientJobSender.exe.config", -1);
					}
					request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + userPassword));
					break;

				case ServerAuthenticationType.Windows:
					// Windows mode uses explicit credentials only when both settings are present,
					// and otherwise uses the current process identity.
					if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userPassword))
					{
						Logger.Debug(nameof(ServerConnectionManager), "Using configured username and password for Windows identity as server credentials.");
						request.UseDefaultCredentials = false;
						request.Credentials = new NetworkCredential(userName, userPassword);
					}
					else
					{
						Logger.Debug(nameof(ServerConnectionManager), "Using current Windows identity as server credentials.");
						request.UseDefaultCredentials = true;
						request.Credentials = CredentialCache.DefaultNetworkCredentials;
					}
					break;
				case ServerAuthenticationType.OAuth2:
					// Set by Connect before any authenticated request when the mode is OAuth2.
					if (oauthAccessToken == null)
					{
						throw new InvalidOperationException("OAuth2 access token is not set.");
					}

					request.Headers[HttpRequestHeader.Authorization] = "Bearer " + oauthAccessToken.AccessToken;
					break;
				// No header is needed here, because the client certificate is attached in
				// CreateNonAuthenticatedZalviniaWebRequest when enabled.
				case ServerAuthenticationType.Certificate:
					break;
				default:
					throw new InvalidOperationException("Unknown authentication type: " + authenticationType);
			}
			return request;
		}

		/// <summary>
		/// Creates an <see cref="HttpWebRequest"/> that is preconfigured to talk to the MelbeNo Server.
		/// </summary>
		/// <param name="relativeUri">uri including most especially query parameters, which should be made to the service. Actual target uri is given by the combination of this and the base service uri.</param>
		/// <returns>An instance of <see cref="HttpWebRequest"/>.</returns>
		/// <exception cref="ArgumentNullException">Argument is <c>null</c>.</exception>
		/// <exception cref="InvalidOperationException">Thrown when <see cref="ServerAuthenticationType"/> not is set to supported value.</exception>
		private HttpWebRequest CreateNonAuthenticatedZalviniaWebRequest(Uri relativeUri)
		{
			Global.ValidateArgumentNotNull("relativeUri", relativeUri);
			var uri = new Uri(serverUri, relativeUri);

			Logger.Debug("ServerConnectionManager", "Configure request to {0}.", uri);
			var request = WebRequest.CreateHttp(uri);
			request.CookieContainer = cookies;
			request.ServerCertificateValidationCallback = CertificateValidationCallback;
			// The XSRF cookie set by earlier responses is echoed as a header. The shared cookie
			// container carries it between requests, so the first request to a server goes without
			// it.
			var xsrfCookie = cookies.GetCookies(serverUri)[XsrfTokenCookieName];
			if (xsrfCookie != null)
				request.Headers[XsrfTokenHeaderName] = xsrfCookie.Value;
			// The seconds value is converted to milliseconds for both the connect and the
			// read/write timeouts. For example, 120 seconds becomes 120000.
			request.Timeout = webServiceRequestTimeoutSeconds * 1000;
			request.ReadWriteTimeout = webServiceRequestTimeoutSeconds * 1000; // Available since dotnet 4.5
			request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
			// This is set on the ServicePoint and is therefore shared by all requests to the same
			// host.
			request.ServicePoint.Expect100Continue = Settings.GetAppConfigSetting("Elteno.Server.SendExpect100Continue", false);
			request.KeepAlive = Settings.GetAppConfigSetting("Elteno.Server.UseKeepAliveOnConnections", true);
			request.UserAgent = UserAgentString;

			if (Settings.GetAppConfigSetting("Elteno.Authentication.ClientCertificate.Enabled", false))
				request.ClientCertificates.Add(Settings.GetCertificate());

			// Do proxy authentication
			request.Proxy = WebRequest.DefaultWebProxy; //uses machine.config, make sure the system is setup correctly.
			// Explicit proxy credentials are set only when both a proxy user name and a password
			// are configured, as decided in the constructor.
			if (proxyCredentials != null && request.Proxy != null)
			{
				Logger.Debug("ServerConnectionManager", string.Format("Adding proxy BASIC credentials to {0}.", request.Proxy));
				request.PreAuthenticate = true;
				request.Proxy.Credentials = proxyCredentials;
			}
			else
			{
				var proxy = request.Proxy as WebProxy;
				// WebRequest.DefaultWebProxy is usually not a WebProxy instance, so this branch
				// applies only when it is one.
				if (proxy != null && proxy.UseDefaultCredentials)
				{
					request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
					proxy.UseDefaultCredentials = true;
					Logger.Debug("ServerConnectionManager", string.Format("Adding proxy Windows credentials to {0}.", request.Proxy));
				}
			}

			return request;
		}

		private static string GetUserAgentString()
		{
			var userAgent = new StringBuilder();

			// Authentication service identifies via "Mozilla/4.0".
			userAgent.Append("Mozilla/4.0 ");

			// Client API version string.
			userAgent.Append("Elteno.Dxp.Framework.HttpClient/");
			userAgent.Append(Assembly.GetExecutingAssembly().GetName().Version);
			userAgent.Append(' ');

			// Version of .NET Framework that we are running on.
			userAgent.Append("Managed.Net/");
			userAgent.Append(SystemInformation.GetNetVersion());
			userAgent.Append(' ');

			// MelbeNo version.
			userAgent.Append("Elteno.Dxp.VersionInfo/");
			userAgent.Append(VersionInfo.ProductVersion);
			userAgent.Append(' ');

			// We are a client process implemented in .Net which can render HTML.
			userAgent.Append("Elteno.Dxp.ClientType/");
			userAgent.Append("ClientJobSender");
			userAgent.Append(' ');

			// The friendly version of the client type that we pretend to be.
			userAgent.Append("(compatible; .NET CLR");
			userAgent.Append(Environment.Version);
			userAgent.Append(')');

			return userAgent.ToString();
		}

		#endregion

		#region Server information

		/// <summary>
		/// When Ssl certificates are not ok a callback is called, which decide whether to allow the action.
		/// if the function return true the action is allowed, false it is disallowed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="certificate"></param>
		/// <param name="chain"></param>
		/// <param name="sslPolicyErrors"></param>
		/// <returns></returns>
		private static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors )
		{
			Logger.Debug(nameof(ServerConnectionManager), "Certificate error {0} in cert subject {1} ({2} - {3}).", sslPolicyErrors, certificate.Subject, sender, string.Join(", ", chain.ChainStatus));
            // Returns before any console output, so that valid certificates are not reported on
            // every request.
            if (sslPolicyErrors == SslPolicyErrors.None)
				return true; //do not log all requests.

			// Rejects the certificate when any reported error flag is outside the allowed set, so
			// with only RemoteCertificateNameMismatch allowed, that flag combined with chain errors
			// is rejected.
			if ((sslPolicyErrors & ~allowedSslCertificateErrors) != SslPolicyErrors.None)
			{
				Logger.Console(Global.FormatInvariant(Resources.SslError, sslPolicyErrors, allowedSslCertificateErrors, certificate.Subject, certificate.GetSerialNumberString()), Logger.Level.Error);
				return false;
			}

			return true;
		}


		/// <summary>
		/// Read the web server manifest to decide authentication type and perform basic sanity check.
		/// </summary>
		/// <returns>Authentication type</returns>
		/// <exception cref="WebException">could not read manifest.</exception>
		/// <exception cref="HttpRequestException">There was an error posting to the request URI or obtaining the response.</exception>
		private ServerAuthenticationType ReadManifestInformation()
		{
			Logger.Debug(nameof(ServerConnectionManager), "Reading manifest from: {0}", serverUri);
			using (var response = ExecuteNonAuthenticatedServerRequestWithRetry(new Uri(ManifestPath, UriKind.Relative), null, true))
			using (var stream = response.GetResponseStream())
			{
				if (stream == null)
					throw new WebException("Response stream was null. Server returned no data on request to " + response.ResponseUri);

				XPathNavigator xpathReader = SafeXmlHelper.GetXPathDocument(stream).CreateNavigator();

				XPathNavigator versionNode = xpathReader.SelectSingleNode("/manifest/server-info/version");
				// A missing or unparsable version stops the connection instead of assuming
				// compatibility.
				if (versionNode == null || !Version.TryParse(versionNode.Value, out var version))
				{
					throw new ServerException(@"Could not read Elteno Server Version.");
				}

				// Version comparison is component-wise, so 33.0 passes and 32.9 fails.
				if (version < MinServerVersion)
				{
					throw new ServerException(@"Elteno Server version is too low " + version + ", required version: " + MinServerVersion);
				}

				// Use oauth2, if that is configured, even though server might have other authentication types.
				if (!string.IsNullOrWhiteSpace(Settings.GetAppConfigSetting("Elteno.Authentication.OAuth2.ClientId", null)) && !string.IsNullOrWhiteSpace(Settings.OAuth2ClientSecret))
				{
					return ServerAuthenticationType.OAuth2;
				}

				//find authentication mode
				XPathNodeIterator modeNodes = xpathReader.Select("/manifest/server-info/authentication-modes");
				// The first recognised child, in manifest order, decides the mode. Unknown mode
				// names are skipped, and if none is recognised the connection fails below.
				while (modeNodes.MoveNext())
				{
					// will select the first authentication mode we're able to use, in the order they are listed in the manifest.
					if (!modeNodes.Current.MoveToFirstChild())
						continue;
					do
					{
						switch (modeNodes.Current.Name)
						{
							case "username-and-password":
								return ServerAuthenticationType.Basic;
							case "integrated-authentication":
								return ServerAuthenticationType.Windows;
							case "client-certificate":
								return ServerAuthenticationType.Certificate;
						}
					}
					while (modeNodes.Current.MoveToNext());
				}

				throw new ServerException(@"Elteno Server manifest contains no supported authentication type.");
			}
		}

		/// <summary>
		/// Log exceptions thrown when asking the server.
		/// </summary>
		/// <param name="ex">Exception to handle.</param>
		/// <returns>The <see cref="HttpStatusCode"/> of the failure, or <see cref="HttpStatusCode.Unused"/> if it cannot be determined.</returns>
		/// <exception cref="ArgumentNullException">Argument is <c>null</c>.</exception>
		private static HttpStatusCode HandleAndLogException(Exception ex)
		{
			Global.ValidateArgumentNotNull("ex", ex);
			var wex = ex as WebException;
			if (wex != null)
			{
				var response = wex.Response as HttpWebResponse;
				if (response != null)
				{
					string body;
					// A body is logged only when the response stream is readable. Otherwise the
					// generic message below is logged and Unused is returned even for HTTP errors,
					// so the OAuth2 re-login does not trigger.
					if (ReadResponse(response, out body))
					{
						Logger.Error(nameof(ServerConnectionManager), "Could not make request to '{0}, status {1} ({2}), \n {3}\n {4}'", response.ResponseUri, response.StatusDescription, response.StatusCode, body, wex);
						return response.StatusCode;
					}
				}
			}

			Logger.Error(nameof(ServerConnectionManager), "Could not make request.'", ex);
			return HttpStatusCode.Unused;
		}

		public static bool ReadResponse(HttpWebResponse response, out string responseText)
		{
			responseText = null;
			// Reading the body consumes and disposes the response stream, so a response cannot be
			// read again after this call.
			using (var stream = response.GetResponseStream())
			{
				if (stream == null || !stream.CanRead)
					return false;
				using (var reader = new StreamReader(stream, Encoding.UTF8))
				{
					responseText = reader.ReadToEnd();
					return true;
				}
			}
		}
		#endregion
	}
}
