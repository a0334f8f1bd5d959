namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using log4net;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Adapters.Internals;
    using Elteno.Dxp.Data.Adapters.Salesforce.Properties;

    /// <summary>
    /// Authentication class containing all methods related to Salesforce Authentication.
    /// </summary>
    internal sealed class SalesforceAuthentication : IDisposable
    {
        /// <summary>
        /// Fallback list used only when the RedirectPorts setting is null or empty; ports are tried
        /// in order and the first free one wins.
        /// </summary>
        private const string DefaultRedirectPorts = "55932,55933,55934";
        private const string TokenUrl = "https://login.salesforce.com/services/oauth2/token";
        private const string TokenUrlSandbox = "https://test.salesforce.com/services/oauth2/token";
        private const string RedirectUrlLocal = "http://localhost";
        private const string LoginUrl = "https://login.salesforce.com";
        private const string LoginUrlSandbox = "https://test.salesforce.com";
        private const string AuthorizationConstant = "/services/oauth2/authorize?response_type=code&client_id=";
        private const string UserInfoUrl = "https://login.salesforce.com/services/oauth2/userinfo";
        private const string UserInfoSandboxUrl = "https://test.salesforce.com/services/oauth2/userinfo";

        /// <summary>
        /// Logger for Connect framework
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SalesforceAuthentication));
        private readonly CancellationTokenSource cts;
        private readonly bool useSandbox;
        private HttpListener listener;
        private int currentPort;
        private SalesforceOAuthSettings oAuthSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="SalesforceAuthentication"/> class.
        /// </summary>
        /// <param name="useSandbox">Indicates whether a sandbox environment should be used. If false, production should be used.</param>
        /// <param name="oAuthSettings">The Salesforce OAuth consumer settings.</param>
        public SalesforceAuthentication(bool useSandbox, SalesforceOAuthSettings oAuthSettings)
        {
            this.cts = new CancellationTokenSource();
            this.useSandbox = useSandbox;
            this.oAuthSettings = oAuthSettings;
        }

        /// <summary>
        /// The web client redirects to a fixed HTTPS path on the given host. The caller must keep
        /// the returned state and redirectUri: the same redirect URI has to be sent again when the
        /// code is exchanged, and the state is used to check the callback.
        /// </summary>
        public static IDictionary<string, string> CreateAuthenticationUrlWebPlayer(bool useSandbox, string redirectHost, string state, SalesforceOAuthSettings settings)
        {
            var redirectUri = Localization.FormatInvariant("https://{0}/elteno/wp/oauth2/code", redirectHost);
            var builderAuthentication = new StringBuilder();
            builderAuthentication.Append(useSandbox ? LoginUrlSandbox : LoginUrl);
            builderAuthentication.Append(AuthorizationConstant);
            builderAuthentication.Append(settings.ClientId);
            builderAuthentication.Append("&redirect_uri=");
            builderAuthentication.Append(WebUtility.UrlEncode(redirectUri));
            builderAuthentication.Append("&prompt=login%20consent");
            // The state value is appended as-is without URL encoding, so callers must pass
            // URL-safe text, such as the hex string from CreateState.
            builderAuthentication.Append("&state=" + state);

            return new Dictionary<string, string>()
            {
                { "authUrl", builderAuthentication.ToString() },
                { "redirectUri", redirectUri },
                { "state", state }
            };
        }

        /// <summary>
        /// Only ArgumentException is caught. Any other exception from deserialization reaches the
        /// caller instead of returning false.
        /// </summary>
        public static bool TryGetSandboxUrl(string token, out string sandboxUrl)
        {
            try
            {
                var sfToken = JsonConvert.DeserializeObject<SalesforceToken>(token);
                sandboxUrl = sfToken.InstanceUrl;
                return true;
            }
            catch (ArgumentException)
            {
                // Something's wrong with the token, the user will be prompted for log-in
                sandboxUrl = null;
            }

            return false;
        }

        /// <summary>
        /// In its own function to support test cases.
        /// </summary>
        public static string GetUserInfo(string accessToken, bool useSandbox)
        {
            // The access token goes in the form body of a POST rather than in the URL.
            var requestData = Localization.FormatInvariant("access_token={0}", accessToken);
            return MakePostRequest(useSandbox ? UserInfoSandboxUrl : UserInfoUrl, requestData);
        }

        /// <summary>
        /// Authenticates the user towards salesforce.com.
        /// </summary>
        /// <param name="cobrandingService">Cobranding service used to get co-branded page</param>
        /// <param name="tokenResult">If the authentication was successfull will contains a json serialized <see cref="SalesforceToken"/></param>
        /// <returns>An error if the user could not be authenticated, otherwise null.</returns>
        public DataAdapterMethodError AuthenticateOnClient(IConnectorCobrandingService cobrandingService, out string tokenResult)
        {
            // Without a listener bound to a local port there is nowhere for the browser to return
            // the code, so the method stops before opening any browser.
            if (!this.CreateAndStartHttpListener())
            {
                tokenResult = null;
                var errorMessage = Localization.FormatInvariant("{0}{1}{1}{2}", Resources.CreateListenerError, Environment.NewLine, Resources.NoPortsError);
                return DataAdapterMethodError.CreateConnectionUnknownError(errorMessage);
            }

            var state = CreateState();
            var authenticationUrl = CreateAuthenticationUrl(this.useSandbox ? LoginUrlSandbox : LoginUrl, this.oAuthSettings.ClientId, RedirectUrlLocal, this.currentPort)
                + "&state=" + state;
            // Starting a process with a URL opens it in the user's default browser.
            System.Diagnostics.Process.Start(authenticationUrl);
            Logger.DebugFormat("Started process with authentication URL: {0}", authenticationUrl);
            Task<HttpListenerContext> task = this.listener.GetContextAsync();
            try
            {
                // This blocks until the browser calls back or the token source is cancelled, for
                // example by CancelAuthenticationOnClient or Dispose. There is no timeout.
                task.Wait(this.cts.Token);
            }
            catch (AggregateException)
            {
                this.listener?.Stop();
                tokenResult = null;
            }
            catch (OperationCanceledException)
            {
                this.listener?.Stop();
                tokenResult = null;
            }

            // After a cancellation the task is still not complete, so this check turns it into a
            // connection error. The status text becomes the message.
            if (task.IsFaulted || !task.IsCompleted)
            {
                Logger.DebugFormat("Context is faulted or not complete. Task status: {0}", task.Status);
                tokenResult = null;
                return DataAdapterMethodError.CreateConnectionUnknownError(task.Status.ToString());
            }

            var context = task.Result;
            var code = context.Request.QueryString.Get("code");
            var error = context.Request.QueryString.Get("error");
            var errorDescription = context.Request.QueryString.Get("error_description");
            var returnedState = context.Request.QueryString.Get("state");

            // A code whose state does not exactly match the one sent is dropped and handled as a
            // login failure. A callback without a code skips this check and is reported with the
            // error it carries.
            if (code != null && !string.Equals(returnedState, state, StringComparison.Ordinal))
            {
                Logger.Debug("The state parameter of the redirect does not match the authentication request.");
                code = null;
                error = Resources.AuthenticationFailure;
                errorDescription = null;
            }

            // The browser is always sent a page, success or failure, before any further work.
            // Disposing the writer closes the response so the browser stops waiting.
            using (var streamWriter = new StreamWriter(context.Response.OutputStream))
            {
                var responsePage = cobrandingService.GetOAuthAuthenticationResponsePage(code == null);
                streamWriter.WriteLine(responsePage);
            }

            if (code == null)
            {
                tokenResult = null;
                string errorMessage;
                if (errorDescription != null)
                {
                    // With a description the message reads error, blank line, "Details:",
                    // description. Without one it is a newline followed by the error.
                    errorMessage = Localization.FormatInvariant("{1}{0}{0}Details:{0}{2}", Environment.NewLine, error, errorDescription);
                }
                else
                {
                    errorMessage = Localization.FormatInvariant("{0}{1}", Environment.NewLine, error);
                }

                return DataAdapterMethodError.CreateConnectionLoginError(errorMessage);
            }

            // The port must equal the one in the authentication URL; the token endpoint compares
            // the two redirect URIs.
            var authorizationUrl = CreateAuthorizationUrl(code, this.oAuthSettings.ClientId, this.oAuthSettings.ClientSecret, RedirectUrlLocal, this.currentPort);

            return this.Authenticate(authorizationUrl, this.useSandbox, out tokenResult);
        }

        /// <summary>
        /// Cancels the authentication.
        /// </summary>
        public void CancelAuthenticationOnClient()
        {
            if (this.listener != null)
            {
                this.listener.Stop();
                this.listener = null;
            }

            // Dispose also cancels the token source, which releases a thread blocked in
            // AuthenticateOnClient.
            this.Dispose();
        }

        /// <summary>
        /// Disposes of all associated resources.
        /// </summary>
        public void Dispose()
        {
            if (this.cts != null && !this.cts.IsCancellationRequested)
            {
                // Cancel runs before Dispose so that a pending wait sees the cancellation instead
                // of a disposed token source.
                this.cts.Cancel();
                this.cts.Dispose();
            }

            if (this.listener != null)
            {
                this.listener.Stop();
                this.listener.Close();
            }
        }

        /// <summary>
        /// Authenticates the user towards salesforce.com.
        /// </summary>
        /// <param name="code">The salesforce code</param>
        /// <param name="redirectHost">The redirect host</param>
        /// <param name="token">If the authentication was successful it will contain a json serialized <see cref="SalesforceToken"/></param>
        /// <returns>An error if the user could not be authenticated, otherwise null.</returns>
        public DataAdapterMethodError AuthenticateOnWebPlayer(string code, string redirectHost, out string token)
        {
            string redirectUrl = Localization.FormatInvariant("https://{0}/elteno/wp/oauth2/code", redirectHost);
            // Port 0 tells CreateAuthorizationUrl to leave the port out, so the URI equals the one
            // built in CreateAuthenticationUrlWebPlayer.
            var authorizationUrl = CreateAuthorizationUrl(code, this.oAuthSettings.ClientId, this.oAuthSettings.ClientSecret, redirectUrl, 0);
            var result = this.Authenticate(authorizationUrl, this.useSandbox, out string tokenResult);
            token = tokenResult;
            return result;
        }

        /// <summary>
        /// Makes an HTTP POST request to the provided URL with the provided body.
        /// </summary>
        /// <param name="url">The URL to which the request should be made.</param>
        /// <param name="body">The body.</param>
        /// <returns>The return value.</returns>
        private static String MakePostRequest(String url, String body)
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            httpWebRequest.Method = "POST";

            // The body is encoded as ASCII, so any character outside ASCII becomes '?'.
            byte[] data = Encoding.ASCII.GetBytes(body);

            // Specify the content length.
            httpWebRequest.ContentLength = data.Length;

            // Request data from the server.
            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            try
            {
                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    var stream = httpWebResponse.GetResponseStream();
                    Robustness.Validate(stream != null, "Empty response stream.");
                    using (var streamReader = new StreamReader(stream))
                    {
                        return streamReader.ReadToEnd().Trim();
                    }
                }
            }
            catch (WebException webException)
            {
                // On an HTTP error status the response body is returned as if it were a success,
                // so callers must check the JSON for an "error" field. Other failures are
                // rethrown.
                if (webException.Status == WebExceptionStatus.ProtocolError)
                {
                    var salesforceResponse = webException.Response.GetResponseStream();
                    if (salesforceResponse != null)
                    {
                        using (var streamReader = new StreamReader(salesforceResponse))
                        {
                            return streamReader.ReadToEnd().Trim();
                        }
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Creates an authentication URL for system browser.
        /// When used through the oAuth desktop login flow the redirectUrlHost should be combined with the current port.
        /// In the Elteno web client any port is ignored so context.Request.QueryString.Get("code");
        /// will return the token.
        /// </summary>
        /// <param name="authenticationHost"><see cref="LoginUrl"/> or <see cref="LoginUrlSandbox"/> depending on the connection settings.</param>
        /// <param name="clientId">The consumer key.</param>
        /// <param name="redirectUrlHost">The redirect host (*without* a port).</param>
        /// <param name="port">The port of the local Http listener.</param>
        /// <returns>Authentication URL for the browser in the client.</returns>
        private static string CreateAuthenticationUrl(string authenticationHost, string clientId, string redirectUrlHost,
            int port)
        {
            StringBuilder builderAuthentication = new StringBuilder();
            builderAuthentication.Append(authenticationHost);
            builderAuthentication.Append(AuthorizationConstant);
            builderAuthentication.Append(clientId);
            builderAuthentication.Append("&redirect_uri=");
            builderAuthentication.Append(WebUtility.UrlEncode(redirectUrlHost + ":" + port));
            builderAuthentication.Append("&prompt=login%20consent");

            return builderAuthentication.ToString();
        }

        private static string CreateAuthorizationUrl(string code, string clientId, string clientSecret, string redirectUrl, int port)
        {
            var builderAuthorization = new StringBuilder();
            // Code, client id and secret are URL encoded so that any '&', '=' or '+' in them
            // keeps the form body intact.
            builderAuthorization.Append("code=" + WebUtility.UrlEncode(code) + "&");
            builderAuthorization.Append("grant_type=authorization_code&");
            builderAuthorization.Append("client_id=" + WebUtility.UrlEncode(clientId) + "&");
            builderAuthorization.Append("client_secret=" + WebUtility.UrlEncode(clientSecret) + "&");
            builderAuthorization.Append("redirect_uri=");
            builderAuthorization.Append(port != 0 ? WebUtility.UrlEncode(redirectUrl + ":" + port) :
                                                    WebUtility.UrlEncode(redirectUrl));

            return builderAuthorization.ToString();
        }

        private static string CreateState()
        {
            // 32 random bytes give a 64-character uppercase hex state once the dashes from
            // BitConverter are removed.
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        private static List<int> ExtractPortNumbers(string portNumbersString)
        {
            var codedPortNumbersList = new List<int>();
            // Both ';' and ',' separate entries, so "55932;55933,55934" gives three ports. Entries
            // that do not parse are logged and skipped, and their range is not checked.
            var splitPortNbrs = portNumbersString.Split(';', ',');
            foreach (var portString in splitPortNbrs)
            {
                if (int.TryParse(portString, NumberStyles.Integer, CultureInfo.InvariantCulture, out var portInt))
                {
                    codedPortNumbersList.Add(portInt);
                }
                else
                {
                    Logger.Error("The port number '" + portString + "' is not a valid integer. Change the LocalRedirectPorts preference on the server.");
                }
            }

            if (codedPortNumbersList.Count == 0)
            {
                Logger.Error("No valid port numbers found in the LocalRedirectPorts preference on the server.");
                return new List<int>();
            }

            return codedPortNumbersList.ToList();
        }

        private DataAdapterMethodError Authenticate(string authorizationUrl, bool makeRequestToSandbox, out string tokenResult)
        {
            tokenResult = null;
            // Make a request for an authorization token
            var urlTokenRequest = makeRequestToSandbox ? TokenUrlSandbox : TokenUrl;
            var serializedToken = MakePostRequest(urlTokenRequest, authorizationUrl);

            if (serializedToken == null)
            {
                Logger.Debug("Serialized token is null.");
                tokenResult = null;
                return DataAdapterMethodError.CreateConnectionLoginError(Resources.AuthenticationFailure);
            }

            try
            {
                // Try to check if the token contains an error.
                // It should only do it if the deserialization fails but for some reason it often fail
                // even though the deserialization succeeds.
                Logger.Debug("Checking if serialized token contains errors.");
                // If one endpoint reports an error, the other one (production or sandbox) is tried
                // once with the same body. The flag is flipped so that the user info request later
                // goes to the endpoint that worked.
                if (JObject.Parse(serializedToken)["error"] != null)
                {
                    // Failed to access token, trying the alternative production/sandbox OAuth endpoint. 
                    makeRequestToSandbox = !makeRequestToSandbox;
                    urlTokenRequest = makeRequestToSandbox ? TokenUrlSandbox : TokenUrl;

                    serializedToken = MakePostRequest(urlTokenRequest, authorizationUrl);

                    if (serializedToken == null)
                    {
                        Logger.Debug("Serialized token is null.");
                        tokenResult = null;
                        return DataAdapterMethodError.CreateConnectionLoginError(Resources.AuthenticationFailure);
                    }

                    if (JObject.Parse(serializedToken)["error"] != null)
                    {
                        // Neither endpoint (production/sandbox) worked. At this point we are pretty sure
                        // that the client secret or the client id is incorrect.
                        tokenResult = null;
                        return DataAdapterMethodError.CreateConnectionLoginError(Resources.AuthenticationFailure);
                    }
                }
            }
            catch (JsonReaderException)
            {
                // Could not deserialize string. This should not happen if authentication is successful and we get a plain string back
                Logger.Debug("Checking for errors in serialized JSON token. Could not deserialize.");
            }

            // Once the token exchange has answered, the local listener is no longer needed and is
            // stopped.
            if (this.listener != null)
            {
                this.listener.Stop();
            }

            // We detected that the login was successful and we store the result in our connect dialog resource. Also get user information.
            var deserializedToken = JsonConvert.DeserializeObject<SalesforceToken>(serializedToken);
            // The user info request uses the endpoint that produced the token, which may not be
            // the one originally chosen.
            var userInfo = JsonConvert.DeserializeObject<SalesforceUserInfo>(GetUserInfo(deserializedToken.AccessToken, makeRequestToSandbox));

            deserializedToken.UserLocale = userInfo.UserLocale;
            deserializedToken.PreferredUsername = userInfo.PreferredUsername;
            deserializedToken.FullName = userInfo.FullName;
            // The stored token carries the locale, username and full name from user info alongside
            // the OAuth fields.
            tokenResult = JsonConvert.SerializeObject(deserializedToken);
            return null;
        }

        /// <summary>
        /// Tries to create a HttpListener. Tries all port numbers in the config 
        /// </summary>
        /// <returns>True if a listener was created. </returns>
        private bool CreateAndStartHttpListener()
        {
            var configPorts = DefaultRedirectPorts;
            // A configured value replaces the defaults entirely rather than adding to them.
            if (!string.IsNullOrEmpty(this.oAuthSettings.RedirectPorts))
            {
                configPorts = this.oAuthSettings.RedirectPorts;
            }

            var codedPortNumbersList = ExtractPortNumbers(configPorts);

            foreach (var port in codedPortNumbersList)
            {
                var httpListenerUri = Localization.FormatInvariant("{0}:{1}/", RedirectUrlLocal, port);

                try
                {
                    // A new listener is created for each attempt because a listener whose Start
                    // failed is not reused.
                    this.listener = new HttpListener();
                    this.listener.Prefixes.Add(httpListenerUri);
                    this.listener.Start();
                    // The bound port is recorded so both redirect URIs can use it.
                    this.currentPort = port;

                    Logger.DebugFormat("Started listener with redirect URL: {0}", httpListenerUri);
                    return true;
                }
                catch (HttpListenerException)
                {
                    Logger.DebugFormat("Failed to start listener with redirect URL: {0}", httpListenerUri);
                    this.listener = null;
                }
            }

            return false;
        }
    }
}
