using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using log4net;

using Elteno.Dxp.Framework.HttpClient.WinHttp;
using Elteno.Dxp.Framework.HttpClient.WinInet;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.HttpClient {
    /// <summary>
    /// Client initialization.
    /// </summary>
    [FriendVisible(true)]
    internal abstract class HttpClient : IDisposable {
        /// <summary>
        /// Read once when the type is initialized; changing the setting later does not start or
        /// stop capturing creation stack traces.
        /// </summary>
        private static readonly bool FinalizerLoggingEnabled = Settings.Default.FinalizerLoggingEnabled;
        private static readonly ILog Log = LogManager.GetLogger(typeof(HttpClient));
        /// <summary>
        /// Volatile so a lazily created client written by one thread is seen by others; the null
        /// check and the assignment are still not atomic, so two threads can each construct one.
        /// </summary>
        private static volatile WinInetClient winInet;
        private static volatile Elteno.Dxp.Framework.HttpClient.WinHttp.WinHttpClient winHttp;
        private static volatile ManagedHttpClient managed;
        private static HttpClient client;
        private static string callstack;

        /// <summary>
        /// Safe handler for response status codes.
        /// </summary>
        /// <param name="response">the response</param>
        /// <returns>status code</returns>
        public static HttpStatusCode GetStatusCode(WebResponse response) {
            if (response is HttpWebResponse) {
                return ((HttpWebResponse)response).StatusCode;
            } else if (response is NativeWebResponse) {
                return ((NativeWebResponse)response).StatusCode;
            }
            // Any other WebResponse type yields status 0, which matches no HttpStatusCode member.
            return 0;
        }

        /// <summary>
        /// Handles elteno register prefixes.
        /// </summary>
        [FriendVisible(false)]
        internal class WebRequestCreator : IWebRequestCreate {
            /// <summary>
            /// Keys come from GetSchemeHostPort, so one entry covers every path on a scheme, host
            /// and port. The bool records whether the host was learned from a manifest request
            /// (true) or registered explicitly (false); lookups test only the key.
            /// </summary>
            private static readonly Dictionary<String, bool> eltenoHosts = new Dictionary<String, bool>();

            /// <summary>
            /// Adds elteno host to the elteno hosts array
            /// </summary>
            /// <param name="uri">uri to be added</param>
            public static void RegisterEltenoHost(Uri uri) {
                // Only http and https are recorded; a uri with any other scheme is ignored and
                // never becomes an elteno host.
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) {
                    string uriString = GetSchemeHostPort(uri);
                    lock (eltenoHosts) {
                        // Registering the same host twice is harmless; the first value stays.
                        if (!eltenoHosts.ContainsKey(uriString)) {
                            eltenoHosts.Add(uriString, false);
                        }
                    }
                }
            }

            /// <summary>
            /// Checks if the uri given is a elteno host or not
            /// </summary>
            /// <param name="uri">uri to be checked</param>
            /// <returns>True if the given uri is a elteno host, false otherwise</returns>
            public static bool IsEltenoHost(Uri uri) {
                string uriString = GetSchemeHostPort(uri);
                lock (eltenoHosts) {
                    var eltenoHost = false;
                    // The out value is ignored; presence of the key alone decides the answer.
                    return eltenoHosts.TryGetValue(uriString, out eltenoHost);
                }
            }

            /// <summary>
            /// Intercepts create requests and forwards to the proper client.
            /// </summary>
            /// <param name="uri">the uri</param>
            /// <returns>network stream</returns>
            public System.Net.WebRequest Create(Uri uri) {
                // A request whose path ends in "/elteno/manifest" marks its scheme, host and port
                // as an elteno host, so that request and every later one to the same origin go
                // through ActiveClient. The match is ordinal and so case sensitive.
                bool addToEltenoHosts = uri.AbsolutePath.EndsWith("/elteno/manifest", StringComparison.Ordinal);
                bool found = false;
                string uriWithSchemeHost = GetSchemeHostPort(uri);
                // The check and the add happen under one lock so concurrent creates cannot add the
                // same key twice.
                lock (eltenoHosts) {
                    if (addToEltenoHosts) {
                        if (!eltenoHosts.ContainsKey(uriWithSchemeHost)) {
                            eltenoHosts.Add(uriWithSchemeHost, true);
                        }
                        found = true;;
                    } else {
                        if (eltenoHosts.ContainsKey(uriWithSchemeHost)) {
                            found = true;
                        } 
                    }
                }

                // ActiveClient is only set by Initialize, which also registers this creator, so
                // when this runs it is not null unless Disconnect has cleared it since.
                if (found) {
                    return ActiveClient.Create(uri);
                }

                if (Log.IsDebugEnabled) {
                    Log.Debug("Create non Elteno request " + uri);
                }

                // Every other host goes through the managed stack, whatever the active client type
                // is.
                return Managed.Create(uri);
            }
        }

        /// <summary>
        /// Returns the lower case scheme, host and port of the given uri.
        /// </summary>
        /// <param name="uri">the uri</param>
        /// <returns>scheme host port of the given uri</returns>
        internal static string GetSchemeHostPort(Uri uri) {
            StringBuilder builder = new StringBuilder();
            builder.Append(uri.Scheme);
            builder.Append("://");
            builder.Append(uri.Host);
            builder.Append(":");
            builder.Append(uri.Port);
            return builder.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Converts configured Tls protocols to type System.Net.SecurityProtocolType
        /// </summary>
        /// <returns>a SecurityProtocolType composed of configured protocols</returns>
        protected static SecurityProtocolType GetTlsVersionFromConfiguration() {
            string allowedProtocols = Settings.Default.AllowedTlsVersions;
            // SystemDefault is 0, so ORing onto it gives just the configured flags. If no entry
            // parses, the result stays SystemDefault.
            SecurityProtocolType result = SecurityProtocolType.SystemDefault;

            // Entries are split on commas only; an entry that does not parse, such as one with a
            // space beside the comma, is skipped without a message. For example "Tls11,Tls12"
            // gives Tls11 | Tls12.
            string[] individualProtocols = allowedProtocols.Split(',');
            foreach (string tlsVersion in individualProtocols) {
                if (Enum.TryParse(tlsVersion, true, out SecurityProtocolType convertedProtocol)) {
                    result |= convertedProtocol;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the keep alive.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="useKeepAlive">if set to <c>true</c> [use keep alive].</param>
        public static void SetKeepAlive(WebRequest request, bool useKeepAlive) {
            // Request types other than the native and HttpWebRequest ones are left unchanged.
            if (request is NativeWebRequest) {
                ((NativeWebRequest)request).KeepAlive = useKeepAlive;
            } else if (request is HttpWebRequest) {
                ((HttpWebRequest)request).KeepAlive = useKeepAlive;
            }
        }

        /// <summary>
        /// Sets the authentication schemes.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="auth">The authentication schemes.</param>
        public static void SetAuthenticationSchemes(WebRequest request, AuthenticationSchemes auth) {
            // Only native requests take the schemes; the call does nothing for managed requests.
            if (request is NativeWebRequest) {
                ((NativeWebRequest)request).AuthenticationSchemes = auth;
            }
        }

        /// <summary>
        /// Gets or sets the value whether to perform host name validation or not.
        /// </summary>
        public static bool PerformHostNameValidation { get; private set; } = true;

        /// <summary>
        /// Gets or sets the value whether to perform chain validation or not.
        /// </summary>
        public static bool PerformChainValidation { get; private set; } = true;

        /// <summary>
        /// Gets the winInet client.
        /// </summary>
        /// <exception cref="InvalidOperationException">If you use any of the operations below, CoInitializeSecurity must be
        /// called on the first (startup) thread before any other thread is created. If main thread is in STA
        /// mode then include [STAThread] on your main method and initialize the http client in a seperate thread.</exception>
        public static WinInetClient WinInet {
            get { 
                // Lazy creation with no lock; two threads may each build a client and the last
                // write wins.
                if (winInet == null) {
                    winInet = new WinInetClient();
                }

                return winInet;
            }
        }

        /// <summary>
        /// Gets the winHttp client.
        /// </summary>
        /// <exception cref="InvalidOperationException">If you use any of the operations below, CoInitializeSecurity must be
        /// called on the first (startup) thread before any other thread is created. If main thread is in STA
        /// mode then include [STAThread] on your main method and initialize the http client in a seperate thread.</exception>
        public static Elteno.Dxp.Framework.HttpClient.WinHttp.WinHttpClient WinHttp {
            get {
                if (winHttp == null) {
                    winHttp = new WinHttpClient();
                }

                return winHttp;
            }
        }

        /// <summary>
        /// Gets the managed http client.
        /// </summary>
        public static ManagedHttpClient Managed {
            get {
                if (managed == null) {
                    managed = new ManagedHttpClient();
                }

                return managed;
            }
        }

        /// <summary>
        /// Configures the security protocols for the client. This function should be called after
        /// the Http client is initialized and before the use.
        /// </summary>
        /// <param name="performHostNameValidation">sets value whether to perform a host name validation or not. If value is true
        /// we sets host name used for ssl cert validation</param>
        /// <param name="performChainValidation">sets value whether to perform chain validation or not</param>
        public static void ConfigureSecurityProtocolAndValidation(bool performHostNameValidation = true, bool performChainValidation = true) {
            PerformHostNameValidation = performHostNameValidation;
            PerformChainValidation = performChainValidation;
            // Uses += so each call adds the handler again; after several calls it runs once per
            // call for every validation.
            ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidationCallback;
            // This sets a process-wide value, so managed requests made anywhere in the process use
            // it, not only this client's.
            ServicePointManager.SecurityProtocol = GetTlsVersionFromConfiguration();
        }

        #region Delegates
        private static bool RemoteCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) {
            string GetSenderInformation(Object theSender) => theSender is WebRequest theRequest ? theRequest.RequestUri?.ToString() : theSender?.ToString();

            string GetChainError(X509Chain theChain) {
                StringBuilder sb = new StringBuilder();
                if (theChain != null) {
                    foreach (X509ChainStatus status in theChain.ChainStatus) {
                        sb.AppendLine(Localization.Format("  Error {0} - {1}.", status.Status, status.StatusInformation));
                    }
                }
                return sb.ToString();
            }

            // A certificate with no policy errors is always accepted, before any logging.
            if (sslPolicyErrors == SslPolicyErrors.None) return true;
            if (TraceLogger.IsTraceEnabled(Log)) {
                TraceLogger.Trace(Log, Localization.FormatInvariant(
                "Cert warning when testing zalvinia server.\nInfo: '{0}' for '{1}'.\nCertificate with problem: {2}",
                sslPolicyErrors, GetSenderInformation(sender), X509CertificateInformation.GetCertificateDebugInformation(certificate)));
            }

            // When chain validation is off, chain errors are only traced, and checking continues
            // with the next error kind.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0) {
                if (PerformChainValidation) {
                    Log.Error(Localization.FormatInvariant(
                        "Certificate validation error.\nChain error ({0}) found on '{1}'.\nChain error: {2}.\nCertificate with problem: {3}.\nCertificate chain with problem: {4}.",
                        sslPolicyErrors, GetSenderInformation(sender), GetChainError(chain), X509CertificateInformation.GetCertificateDebugInformation(certificate), X509CertificateInformation.GetCertificateChainInformation(chain)));
                    return false;
                } else {
                    if (TraceLogger.IsTraceEnabled(Log)) {
                        TraceLogger.Trace(Log, Localization.FormatInvariant((
                            "Certificate chain validation error: {0}.\nOn chain: {1}"),
                            GetChainError(chain), X509CertificateInformation.GetCertificateChainInformation(chain)));
                    }
                }
            }

            // When host name validation is off, a name mismatch is accepted without any log entry.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0) {
                if (PerformHostNameValidation) {
                    Log.Error((Localization.FormatInvariant("Certificate host name error.\nError ({0}) found on '{1}'.\nCertificate with problem: {2}",
                        sslPolicyErrors, GetSenderInformation(sender), X509CertificateInformation.GetCertificateDebugInformation(certificate))));
                    return false;
                }
            }

            // A missing certificate is refused whatever the two validation flags say.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0) {
                // This case could occur in a variety of cases, such as when the client requires a certificate, but none exists, etc.
                Log.Error((Localization.FormatInvariant("Remote certificate not available error.\nError ({0}) found on '{1}'.\nCertificate with problem: {2}",
                    sslPolicyErrors, GetSenderInformation(sender), X509CertificateInformation.GetCertificateDebugInformation(certificate))));
                return false;
            }

            // Some other original error we do not cater for:
            if ((sslPolicyErrors & ~(
                SslPolicyErrors.RemoteCertificateChainErrors |
                SslPolicyErrors.RemoteCertificateNameMismatch |
                SslPolicyErrors.RemoteCertificateNotAvailable )) != 0) {
                Log.Error((Localization.FormatInvariant("Unknown certificate error.\nError ({0}) found on '{1}'.\nCertificate with problem: {2}",
                    sslPolicyErrors, GetSenderInformation(sender), X509CertificateInformation.GetCertificateDebugInformation(certificate))));
                return false;
            }

            // Reached only when every error found was turned off by the validation flags.
            return true;
        }
        #endregion

        /// <summary>
        /// Ensures that a registered ActiveClient can be returned.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Once a client has been created and stored in the Client property,
        /// an invalid operation exception is thrown if a new client is created.
        /// </exception>
        public static HttpClient ActiveClient {
            get {
                return client;
            }

            internal set {
                Robustness.ValidateArgumentNotNull("ActiveClient", value);

                // The prefixes are registered only while no client is set. After Disconnect clears
                // the field, setting a client registers a new creator again.
                if (client == null) {
                    IWebRequestCreate factory = new WebRequestCreator();
                    WebRequest.RegisterPrefix("http://", factory);
                    WebRequest.RegisterPrefix("https://", factory);
                }

                client = value;
            }
        }

        /// <summary>
        /// Checks if the HttpClient is initialized
        /// </summary>
        public static bool IsInitialized {
            get { return ActiveClient != null; }
        }

        /// <summary>
        /// Gets the client that was used for initialization.
        /// </summary>
        protected static ClientType Client { get; private set; }

        /// <summary>
        /// Initializes the http client.
        /// </summary>
        /// <param name="args">the args</param>
        /// <param name="client">the client to use</param>
        /// <param name="clientType">the client type</param>
        /// <returns>the arguments, unmodified</returns>
        public static string[] Initialize(string[] args, HttpClient client, ClientType clientType) {
            Robustness.ValidateArgumentNotNull("args", args);
            string[] result = args;

            Initialize(client, clientType);
            return result;
        }

        /// <summary>
        /// Initializes the http client.
        /// </summary>
        /// <param name="client">the client to use</param>
        /// <param name="clientType">the client type</param>
        public static void Initialize(HttpClient client, ClientType clientType) {
            Robustness.ValidateArgumentNotNull("client", client);

            if (FinalizerLoggingEnabled) {
                callstack = System.Environment.StackTrace;
            }

            // Client is recorded before the already-initialized check, so a failed second
            // Initialize still overwrites the client type that the user agent string reports.
            Client = clientType;
            // Only one active client is allowed at a time; Disconnect must run before another one
            // is set.
            if (ActiveClient != null) {
                throw new InvalidOperationException("A client is already initialized. Disconnect the current client and try again.");
            }

            ActiveClient = client;
        }

        /// <summary>
        /// Disconnects the client preventing further use.
        /// </summary>
        public static void Disconnect() {
            // Disposes only the active client; the lazily created WinInet, WinHttp and Managed
            // clients stay alive unless one of them is the active client.
            if (client != null) {
                client.Dispose();
                client = null;
            }
        }

        /// <summary>
        /// Clears the http client cache.
        /// </summary>
        public static void ClearCache() {
            if (client != null) {
                client.EndBrowserSession();
            }
        }

        /// <summary>
        /// Factory method to create a webrequest for the http client.
        /// Note this method communicates with the http client.
        /// </summary>
        /// <param name="uri">The address of the document to request</param>
        /// <param name="isInternalRequest">Whether the request is internal.</param>
        /// <returns>The opened WebRequest object</returns>
        public WebRequest Create(Uri uri, bool isInternalRequest = false) {
            // Handle file separately - no need to create a HttpClient.
            if (uri.Scheme == Uri.UriSchemeFile) {
                // File uris skip ServerInformation and the native stacks completely and get the
                // framework's default request after path validation.
                ValidateFilePath.Validate(uri);
                return WebRequest.CreateDefault(uri);
            }

            ServerInformation serverInformation = ServerInformation.GetServerInformation(uri);

            // Known servers are always treated as internal. For the managed client, internal is
            // what allows the client certificate to be attached.
            WebRequest request = CreateCore(uri, isInternalRequest || serverInformation != null); // if it is a server information don't care to add the headers every time, assume internal http optimization

            bool keepAlive = true;
            if (serverInformation != null) {
                keepAlive = ServerInformation.DefaultKeepAliveFlag;
                AuthenticationSchemes schemes = AuthenticationSchemes.None;
                // Only Basic and Ntlm are copied from the server's settings. Ntlm is widened to
                // IntegratedWindowsAuthentication; any other scheme is dropped.
                if (serverInformation.Authentication == AuthenticationScheme.Basic) {
                    schemes |= AuthenticationSchemes.Basic;
                }

                if (serverInformation.Authentication == AuthenticationScheme.IntegratedWindowsAuthentication) {
                    schemes |= AuthenticationSchemes.IntegratedWindowsAuthentication;
                }

                SetAuthenticationSchemes(request, schemes);
            } else if (Log.IsDebugEnabled) {
                Log.Debug("Create Elteno request to non elteno server " + uri);
            }

            // Unknown servers always get keep-alive on; known servers use the default flag from
            // ServerInformation.
            SetKeepAlive(request, keepAlive);
            return request;
        }

        /// <summary>
        /// Creates a request of this client type.
        /// </summary>
        /// <param name="uri">the uri</param>
        /// <param name="isInternalRequest">whether the request is internal</param>
        /// <returns>the request</returns>
        protected abstract WebRequest CreateCore(Uri uri, bool isInternalRequest);
        internal abstract void EndBrowserSession();

        /// <summary>
        /// Determines whether the client is interactive.
        /// </summary>
        /// <returns>true if interactive</returns>
        public abstract bool IsInteractive {
            get;
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="disposing">passed from dispose</param>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                // Clears whichever static slot holds this instance, so the matching property
                // creates a new client the next time it is read.
                if (this == winHttp) {
                    winHttp = null;
                } else if (this == winInet) {
                    winInet = null;
                } else if (this == managed) {
                    managed = null;
                }
            }
        }

        /// <summary>
        /// Cleans up unmanaged resources.
        /// </summary>
        ~HttpClient() {
            // Dispose(false) does nothing in this base class; the finalizer mainly counts and logs
            // finalizations. callstack is static, so the logged trace is the one from the last
            // Initialize, not from this instance's creation.
            CorePerformanceCounters.DocumentModelFramework.FinalizerCalledFramework();
            Dispose(false);
            if (FinalizerLoggingEnabled) {
                Log.InfoFormat("Finalize {0}. {1}", GetType().Name, callstack);
            } else if (Log.IsDebugEnabled) {
                Log.DebugFormat("Finalize {0}.", GetType().Name);
            }
        }

        /// <summary>
        /// Explicit dispose.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Client type.
        /// </summary>
        public enum ClientType {
            /// <summary>
            /// Web player.
            /// </summary>
            WebPlayer,

            /// <summary>
            /// Application server.
            /// </summary>
            AutomationServices,

            /// <summary>
            /// Professional client.
            /// </summary>
            Professional,

            /// <summary>
            /// Web player upgrade tool.
            /// </summary>
            WebPlayerUpgradeTool,

            /// <summary>
            /// Package builder.
            /// </summary>
            PackageBuilder
        }
    }
}
