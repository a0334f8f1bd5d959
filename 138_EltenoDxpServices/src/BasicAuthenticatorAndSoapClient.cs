namespace Elteno.Dxp.Services {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.Net;
    using System.Text;

    using Localization = Elteno.Dxp.Internal.Utilities.Localization;
    using Strings = Elteno.Dxp.Internal.Utilities.Strings;
    using TraceLogger = Elteno.Dxp.Internal.Diagnostics.TraceLogger;
    using Cryptography = Elteno.Dxp.Internal.Utilities.Cryptography;

    using log4net;
    
    
    /// <summary>
    /// Provides functionality to authenticate both requests and responses with the Basic
    /// Authentication scheme.
    /// </summary>
    [Elteno.Dxp.Internal.FriendVisibleAttribute(false)]
    internal class BasicAuthenticator : IAuthenticationModule
    {
        /// <summary>
        /// Used by GetEncoding to warn when the request names a transfer encoding that .NET does
        /// not recognise.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BasicAuthenticator));
        public const string AuthenticationSignature = "Basic";
        /// <summary>
        /// When true, the framework may call PreAuthenticate and send the Basic header on later
        /// requests without first waiting for a 401 challenge.
        /// </summary>
        private const bool CAN_PREAUTHENTICATE = true;

        /// <summary>
        /// Constructs a new <see cref="BasicAuthenticator"/>.
        /// </summary>
        public BasicAuthenticator()
        {
        }

        /// <summary>
        /// Returns the Basic authentication scheme signature.
        /// </summary>
        public string AuthenticationType
        {
            get {
                return AuthenticationSignature; 
            }
        }

        /// <summary>
        /// Returns true is pre-authentication should be used.
        /// </summary>
        public bool CanPreAuthenticate
        {
            get {
                return CAN_PREAUTHENTICATE; 
            }
        }

        /// <summary>
        /// Returns true if the challenge and domain are accetable, false otherwise.
        /// </summary>
        /// <param name="challenge"> The auth challenge. </param>
        /// <param name="domain"> Domain. </param>
        /// <returns>
        /// True if the challenge is acceptable for the specified domain, false otherwise.
        /// </returns>
        public static bool IsChallengeAcceptable(string challenge, string domain)
        {
            bool acceptable = false;
            // Both the scheme and the domain are matched case-insensitively, using the invariant
            // culture so the result does not depend on the machine's locale.
            string upperChallenge = challenge.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            // This is a substring test, so a challenge that only mentions "basic" anywhere, such
            // as inside a realm, is also accepted.
            if (upperChallenge.Contains("BASIC"))
            {
                // An empty domain accepts any Basic challenge. A non-empty domain must also appear
                // somewhere in the challenge text.
                if (domain.Length > 0)
                {
                    if (upperChallenge.Contains(domain.ToUpper(System.Globalization.CultureInfo.InvariantCulture)))
                    {
                        acceptable = true;
                    }
                    else
                    {
                        acceptable = false;
                    }
                }
                else
                {
                    acceptable = true;
                }
            }
            return acceptable;
        }

        /// <param name="request">
        /// A <see cref="WebRequest"/>.
        /// </param>
        /// <param name="credentials">
        /// A <see cref="NetworkCredential"/>.
        /// </param>
        /// <returns>
        /// A <see cref="string"/>.
        /// </returns>
        public static string GetAuthenticationString(WebRequest request, NetworkCredential credentials)
        {
            string username = credentials.UserName;

            // If the credentials don't include a username, no authentication string is produced.
            if (string.IsNullOrEmpty(username))
            {
                return null;
            }

            string domain = credentials.Domain;

            if (!string.IsNullOrEmpty(domain))
            {
                username = domain + "\\" + username;
            }

            string userPass = username + ":" + credentials.Password;
            // The bytes that are Base64-encoded depend on this encoding, so any non-ASCII
            // characters in the user name or password encode differently under each one.
            Encoding encoding = GetEncoding(request);

            return AuthenticationSignature + " " + Convert.ToBase64String(encoding.GetBytes(userPass));
        }

        /// <param name="request">
        /// A <see cref="WebRequest"/>.
        /// </param>
        /// <param name="credentials">
        /// A <see cref="ICredentials"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Authorization"/>.
        /// </returns>
        public Authorization PreAuthenticate(WebRequest request, ICredentials credentials)
        {
            // Null means no usable credentials, so the framework sends no Authorization header in
            // advance.
            NetworkCredential myCredentials = GetCredentialsForRequest(request, credentials);
            if (myCredentials == null)
            {
                return null; 
            }
            // GetCredentialsForRequest returned non-null, so the request is known to be an
            // HttpWebRequest here and the cast cannot yield null.
            return DoAuthenticate(request as HttpWebRequest, myCredentials);
        }

        /// <param name="challenge">
        /// A <see cref="string"/>.
        /// </param>
        /// <param name="request">
        /// A <see cref="WebRequest"/>.
        /// </param>
        /// <param name="credentials">
        /// A <see cref="ICredentials"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Authorization"/>.
        /// </returns>
        public Authorization Authenticate(string challenge, WebRequest request, ICredentials credentials)
        {
            NetworkCredential myCredentials = GetCredentialsForRequest(request, credentials);
            if (myCredentials == null)
            {
                return null; 
            }
            // Basic credentials are only offered when the server's challenge is Basic and, if a
            // domain is set, names that domain.
            if (!IsChallengeAcceptable(challenge, myCredentials.Domain))
            {
                return null; 
            }
            return DoAuthenticate(request as HttpWebRequest, myCredentials);
        }

        /// <param name="request">
        /// A <see cref="WebRequest"/>.
        /// </param>
        /// <param name="credentials">
        /// A <see cref="NetworkCredential"/>.
        /// </param>
        /// <returns>
        /// A <see cref="Authorization"/>.
        /// </returns>
        public Authorization DoAuthenticate(WebRequest request, NetworkCredential credentials)
        {
            ICredentialPolicy credentialPolicy = AuthenticationManager.CredentialPolicy;
            // The global credential policy, when one is set, can veto sending credentials to this
            // URI; returning null withholds the header.
            if (credentialPolicy != null && !credentialPolicy.ShouldSendCredential(request.RequestUri, request, credentials, this))
            {
                return null; 
            }
            
            return new Authorization(GetAuthenticationString(request, credentials));
        }

        private static Encoding GetEncoding(WebRequest request)
        {
            Encoding encoding = Encoding.UTF8;
            // The request's Transfer-Encoding header is reused as a character-encoding name. When
            // it is absent, UTF-8 is used.
            string transferEncoding = request.Headers[HttpRequestHeader.TransferEncoding];

            if (transferEncoding != null)
            {
                try
                {
                    encoding = Encoding.GetEncoding(transferEncoding);
                }
                catch (ArgumentException exception)
                {
                    // An unknown encoding name is logged and UTF-8 is kept rather than failing the
                    // request.
                    log.Warn(Localization.FormatInvariant("Unsupported transfer encoding {0}.", transferEncoding), exception);
                }
            }
            return encoding;
        }

        private static NetworkCredential GetCredentialsForRequest(WebRequest request, ICredentials credentials)
        {
            if (credentials == null)
            {
                return null; 
            }
            // Only HTTP requests are handled; any other request type gets no Basic authorization.
            if (!(request is HttpWebRequest))
            {
                return null; 
            }
            // The credential is looked up by request URI and the "Basic" scheme, so a
            // CredentialCache can supply different credentials per host.
            NetworkCredential myCredentials = credentials.GetCredential(request.RequestUri, AuthenticationSignature);

            if (myCredentials == null)
            {
                return null; 
            }

            return myCredentials;
        }
    }

    /// <summary>
    /// SOAP client base class that routes every request through the load balancing in
    /// ServerInformation and logs failed calls.
    /// </summary>
    [Elteno.Dxp.Internal.EltenoInternal()]
    [System.ComponentModel.ToolboxItem(false)]
    public class SessionEnabledSoapClient : SoapHttpClientProtocol
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SessionEnabledSoapClient));
        private ServerInformation serverInformation;
        
        /// <summary>
        /// Constructor initializing the main properties.
        /// </summary>
        [Elteno.Dxp.Internal.FriendVisibleAttribute(false)]
        internal SessionEnabledSoapClient() {
        }

        /// <summary>
        /// Must be assigned before any call is made. GetWebRequest and GetWebResponse dereference
        /// it without a null check.
        /// </summary>
        [Elteno.Dxp.Internal.FriendVisibleAttribute(false)]
        internal ServerInformation ServerInformation
        {
            get { return serverInformation; }
            set { serverInformation = value; }
        }

        /// <param name="request">
        /// A <see cref="WebRequest"/>.
        /// </param>
        /// <returns>
        /// A <see cref="WebResponse"/>.
        /// </returns>
        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response;
            try
            {
                if (TraceLogger.IsTraceEnabled(log))
                {
                    NetworkCredential networkCredential = request.Credentials as NetworkCredential;
                    // The session id in the cookie header is hashed before being traced, so the
                    // raw session id never reaches the trace log.
                    TraceLogger.Trace(log, Localization.FormatInvariant("GetWebResponse: {0} - {1} - {2}", networkCredential != null ? networkCredential.UserName : "NULL", EltenoPrincipal.HashServerSessionIdInCookieHeader(request.Headers[HttpRequestHeader.Cookie]), request.RequestUri));
                }

                response = request.GetResponse();

                // Load-balancing state is updated from every response, both successful and failed,
                // so routing follows the latest server answer.
                ServerInformation.LoadBalancing.UpdateLoadBalancingInformation(response);
            }
            catch (WebException e)
            {
                // An HTTP error still carries a response body, which may be a SOAP fault. It is
                // kept so the base class can turn it into a SoapException.
                response = e.Response;

                ServerInformation.LoadBalancing.UpdateLoadBalancingInformation(e);

                string cookies = EltenoPrincipal.Current != null ? EltenoPrincipal.Current.GetCookiesLogString(request.RequestUri) : null;

                // If there was an exception that means the response was an error code. Usually error
                // code is 500 and the message part is a standard SOAP error response. If that is the
                // case just log and continue since the exception object contains all info. Else
                // we don't have a defined xml with the error, so we log the error and rethrow.
                if (response == null || response.ContentType == null || !response.ContentType.ToUpperInvariant().StartsWith("TEXT/XML", StringComparison.OrdinalIgnoreCase))
                {
                    log.Info(Localization.FormatInvariant("Failed to make web service call. WebRequest details: Timeout='{0}', RequestUri='{1}', Cookies='{2}', ExceptionMessage:'{3}'", request.Timeout, request.RequestUri, cookies, e.Message));
                    throw;
                }

                // A SOAP fault is logged as a warning and the error response is returned, so the
                // caller sees the fault instead of the transport exception.
                log.Warn(Localization.FormatInvariant("Failed to make web service call. WebRequest details: Timeout='{0}', RequestUri='{1}', Cookies='{2}', ExceptionMessage:'{3}'", request.Timeout, request.RequestUri, cookies, e.Message), e);
            }
            return response;
        }

        /// <param name="uri">
        /// A <see cref="Uri"/>.
        /// </param>
        /// <returns>
        /// A <see cref="WebRequest"/>.
        /// </returns>
        protected override WebRequest GetWebRequest(System.Uri uri)
        {
            // The URI may be rewritten to another server before the request is built, so the
            // load-balancing choice applies to the real target.
            uri = ServerInformation.LoadBalancing.LoadBalanceRequest(uri);

            WebRequest request = base.GetWebRequest(uri);
            // SOAP 1.1 requires text/xml; this is set before ConfigureWebRequest so that method
            // can still override it.
            request.ContentType = "text/xml; charset=utf-8";
            this.ServerInformation.ConfigureWebRequest(request);

            return request;
        }
    }
}
