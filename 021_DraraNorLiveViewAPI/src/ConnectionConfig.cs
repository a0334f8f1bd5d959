using DraraNor.SB;
using System;
using System.Net;
using System.Text;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Configuration for a connection to a LiveView service.
    /// </summary>
    public sealed class ConnectionConfig
    {
        private LiveViewURI uri;
        /// <summary>
        /// Get the target LiveView URI.
        /// Caution: Clone() the object before modifying the URI in any way to avoid unintended side effects.
        /// </summary>
        public LiveViewURI URI
        {
            get
            {
                return uri;
            }
            set
            {
                LiveViewBasicAuth auth = null;
                // backward compat: accept user/pwd from URL in a backward-compatible way
                if (!String.IsNullOrWhiteSpace(value.UserName) || !String.IsNullOrWhiteSpace(value.Password))
                {
                    auth = new LiveViewBasicAuth(value.UserName, value.Password);
                    // The first clone is modifiable only so the credentials can be cleared; the
                    // second clone freezes the result.
                    uri = value.Clone(false); // unmodifiable clone; components not available in LV-SERVER-7.4, no need to carry these
                    uri.UserName = null;
                    uri.Password = null;
                    uri = uri.Clone(true); // unmodifiable clone;
                }
                else
                {
                    uri = value.Clone(true); // unmodifiable clone
                }

                // An explicitly assigned Authentication wins over credentials found in the URI;
                // URI credentials only fill an empty slot.
                if (Authentication == null && auth != null)
                {
                    Authentication = auth;
                }
            }
        }

        /// <summary>
        /// Ignored after construction. Either connect via URI, or use new LiveViewBasicAuth(u,p);
        /// </summary>
        [Obsolete("Setting and getting the username after construction is deprecated, use Authentication instead")]
        public string Username {
            // Returns null for any authentication kind other than basic, including Kerberos/NTLM
            // and bearer.
            get {
                if (Authentication == null) return null;
                if (Authentication is LiveViewBasicAuth)
                { return ((LiveViewBasicAuth)Authentication).credentials.UserName; }
                return null;
            }
            set {
                // Replaces whatever Authentication was set, even a non-basic one, with basic auth
                // keeping the current password.
                Authentication = new LiveViewBasicAuth(value, Password);
            }
        }

        /// <summary>
        /// Ignored after construction. Either connect via URI, or use new LiveViewBasicAuth(u,p);
        /// </summary>
        [Obsolete("Setting and getting the password after construction is deprecated, use Authentication instead")]
        public string Password {
            get {
                if (Authentication == null) return null;
                if (Authentication is LiveViewBasicAuth)
                { return ((LiveViewBasicAuth)Authentication).credentials.Password; }
                return null;
            }
            set
            {
                // Replaces any Authentication with basic auth keeping the current user name; for a
                // non-basic one that name is null.
                Authentication = new LiveViewBasicAuth(Username, value);
            }
        }

        /// <summary>
        /// True to request compression of the service response.  Defaults to false.
        /// </summary>
        public bool UseCompression { get; set; }

        /// <summary>
        /// Ignored after construction. Use Authentication = new LiveViewKerberosNtlmAuth() instead
        /// </summary>
        [Obsolete("Use Authentication = new LiveViewKerberosNtlmAuth(); instead")]
        public bool UseKerberosTickets
        {
            get {
                return Authentication != null && Authentication is LiveViewKerberosNtlmAuth &&
                    ((LiveViewKerberosNtlmAuth)Authentication).UseKerberosTickets;
            }
            set {
                // Setting false clears Authentication only when it is Kerberos/NTLM, so basic or
                // bearer auth survives.
                if (value) Authentication = new LiveViewKerberosNtlmAuth { UseKerberosTickets = true }; 
                else if (Authentication is LiveViewKerberosNtlmAuth) Authentication = null;
            }
        }

        /// <summary>
        /// Descriptor of the authentication method, if required by LiveView server. Different
        /// kinds are available: basic, Kerberos tickets, etc.
        /// </summary>
        public ILiveViewAuth Authentication { get; set; }

        /// <summary>
        /// Duration of time to wait between attempts to reconnect (in seconds).
        /// Reconnection will be attempted only when there is an active handler that
        /// has requested to be notified of connection changes. 
        /// </summary>
        public int ReconnectionInterval { get; set; }

        /// <summary>
        /// Whether or not to request updates, inserts and deletes tied together by aggregation marks. 
        /// </summary>
        public bool RequestAggregateMarks { get; set; }

        private int timeoutSec = 30;
        /// <summary>
        /// Timeout for a server response in seconds.
        /// </summary>
        public int TimoutSec {
            get {
                // Reads clamp to at least one second, so a stored value of 0 or less reports as 1.
                return (timeoutSec < 1 ? 1 : timeoutSec);
            }
            // For maximum backward compatibility, do not validate right away, just if set.
            set {
                // The check tests the stored field, not the incoming value, so a value below 1 is
                // accepted whenever the current field is at least 1.
                if (timeoutSec < 1)
                    { throw new ArgumentOutOfRangeException("TimeoutSec", value, "Timeout must be 1 second or longer"); }
                timeoutSec = value;
            }
        }

        /// <summary>
        /// Gets or sets the background worker that this connection is bound to.
        /// </summary>
        /// <remarks>
        /// If a connection is bound to a background worker, the background worker
        /// automatically handles re-connects and other administrative tasks.
        /// </remarks>
        public ConnectionBackgroundWorker BackgroundWorker { get; set; }

        public static readonly string DEFAULT_LIVEVIEW_URI  = LiveViewURI.DEFAULT.ToString();

        /// <summary>
        /// Handler for any connection events/state changes.  Can be 
        /// specified here, or hooked up later.
        /// </summary>
        public event EventHandler<ConnectionEventArgs> ConnectionEvent;

        /// <summary>
        /// Default constructor.  
        /// </summary>
        public ConnectionConfig()
        {
            // Starts from a frozen copy of the default URI, so the shared default is never
            // modified through this config.
            uri = LiveViewURI.DEFAULT.Clone(true); // unmodifiable LiveViewURI clone
        }

        /// <summary>
        /// Constructor that defines a connection event handler.
        /// </summary>
        /// <param name="handler"> connection event handler</param>
        public ConnectionConfig(EventHandler<ConnectionEventArgs> handler) : this()
        {
            if (handler != null) ConnectionEvent += handler;
        }

        /// <summary>
        /// Constructor without a URI handler. Authentication can be given as part of the URI. 
        /// </summary>
        /// <param name="uri"> URI of server to connect to </param>
        public ConnectionConfig(LiveViewURI uri)
        {
            // Goes through the URI setter, so credentials in the URI become basic Authentication.
            URI = uri;
        }

        /// <summary>
        /// Deprecated constructor using user/pwd from URI. Authentication is stored in the Password and 
        /// UserName attributes. Use this constructor if you still want to use authentication with password
        /// in the URI: ?u=user&amp;p=pwd or user:pwd@host.
        /// To use password unrelated to the URI authentication part or connecting with
        /// tickets, use another constructor and provide new LiveViewBasicAuth(user, pwd) or
        /// LiveViewKerberosNtlmAuth as the Authentication field.
        /// </summary>
        /// <param name="uri">URI of server to connect to</param>
        /// <param name="handler">Connection event handler</param>
        [Obsolete("Deprecated. Please use ConnectionConfig(handler){URI = uri)}; instead.")]
        public ConnectionConfig(LiveViewURI uri, EventHandler<ConnectionEventArgs> handler) : this(uri, null, null, handler) { }

        /// <summary>
        /// Constructor explicitly providing authentication information.
        /// </summary>
        /// <param name="uri">URI of server to connect to</param>
        /// <param name="username">Username for authentication</param>
        /// <param name="pwd">Password for authentication</param>
        [Obsolete("Deprecated. Please use ConnectionConfig{URI = uri, Authentication=new LiveViewBasicAuth(user, pass)}; instead, or include the authentication in the URI.")]
        public ConnectionConfig(LiveViewURI uri, string username, string pwd) : this(uri, username, pwd, null) { }

        /// <summary>
        /// Constructor explicitly providing authentication information and connection event handler.
        /// </summary>
        /// <param name="uri">URI of server to connect to</param>
        /// <param name="username">Username for authentication</param>
        /// <param name="pwd">Password for authentication</param>
        /// <param name="handler">Connection event handler</param>
        [Obsolete("Deprecated. Please use ConnectionConfig(handler){URI = uri, Authentication=new LiveViewBasicAuth(user, pass)}; instead, or include the authentication in the URI.")]
        public ConnectionConfig(LiveViewURI uri, string username, string pwd, EventHandler<ConnectionEventArgs> handler)
        {
            // A modifiable copy is needed to inject the credentials; blank user name or password
            // arguments leave the URI's own values in place.
            uri = uri.Clone(false); // we will set unmodifiable URI at the end; LV 7.4 does not have abilities to create URIs with usernames and passwords separately
            if (!String.IsNullOrWhiteSpace(username)) uri.UserName = username;
            if (!String.IsNullOrWhiteSpace(pwd)) uri.Password = pwd;
            // The setter then moves the credentials into Authentication and stores a frozen copy
            // of the URI without them.
            URI = uri;

            if (handler != null) ConnectionEvent += handler;
        }

        /// <summary>
        /// Handlers run synchronously on the caller's thread; an exception from a handler
        /// propagates to the caller.
        /// </summary>
        internal void OnConnected(ILiveViewConnection conn)
        {
            ConnectionEvent?.Invoke(this, new ConnectionEventArgs(conn, ConnectionEventArgs.ConnectionEventType.CONNECTION_ESTABLISHED ));
        }

        internal void OnDisconnected(ILiveViewConnection conn)
        {
            ConnectionEvent?.Invoke(this, new ConnectionEventArgs(conn, ConnectionEventArgs.ConnectionEventType.CONNECTION_LOST));
        }

        internal void OnClose(ILiveViewConnection conn)
        {
            ConnectionEvent?.Invoke(this, new ConnectionEventArgs(conn, ConnectionEventArgs.ConnectionEventType.CONNECTION_CLOSED));
        }

        /// <summary>
        /// Using the provided (auth-enabled) TCDS URI, authenticate and retrieve the binding of TCDS URI to target URI and token. 
        /// Should result in a valid configuration using the redirected URI for LiveView. 
        /// </summary>
        /// <exception cref="LiveViewException">Construction fails with ArgumentException if authentication produces a bad redirect, or fails</exception>
        /// <param name="uri">Auth-enabled TCDS URI</param>
        /// <param name="tcdsAuth">An authentication object. If it's Basic as well, the TCDS token will be sent by following username:token conventions.</param>
        /// <returns></returns>
        public static ConnectionConfig FromTcdsAuthUri(LiveViewURI uri, ILiveViewAuth tcdsAuth)
        {
            // Without a TCDS token no precheck is made, and the given authentication goes straight
            // to the target URI.
            string token = uri.TcdsToken;
            if (token == null)
            {
                // token-less auth, no tcds token present. Just let the authentication methods yield appropriate ArgumentException
                return new ConnectionConfig(uri) { Authentication = tcdsAuth };
            }

            // The precheck must not follow redirects automatically, because the redirect response
            // itself carries the target base and credentials in its headers.
            HttpWebRequest precheckConnection = (HttpWebRequest)HttpWebRequest.Create(uri.ToConnectionString() + "/lv/precheck?k=" + token);
            precheckConnection.Method = "GET";
            precheckConnection.ContentType = "application/xml";
            precheckConnection.KeepAlive = false;
            precheckConnection.ServicePoint.Expect100Continue = false;
            precheckConnection.AllowAutoRedirect = false;
            // Every authentication implementation in this library also implements
            // IAppliableLveViewAuth; any other ILiveViewAuth fails this cast.
            if (tcdsAuth != null)
            {
                ((IAppliableLveViewAuth)tcdsAuth).ApplyAuth(precheckConnection); // add authentication method
            }

            HttpWebResponse preresponse = null;
            try
            {
                // A non-success status typically surfaces as a WebException here and is wrapped as
                // UNEXPECTED, so only 2xx and 3xx responses reach the status check below.
                preresponse = (HttpWebResponse)precheckConnection.GetResponse();
            }
            catch (Exception e)
            {
                (e as WebException)?.Response?.Close();
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, string.Format(Strings.LVEWebRequest, e.Message), e);
            }

            using (preresponse)
            {
            // 308 is compared numerically because not every target framework defines a named
            // constant for it.
            if (preresponse.StatusCode == HttpStatusCode.Redirect || preresponse.StatusCode == HttpStatusCode.TemporaryRedirect
                || preresponse.StatusCode == HttpStatusCode.Moved || ((int)preresponse.StatusCode) == 308 // .NET framework vs iOS, older system incompatibility
                )
            {
                string location  = preresponse.Headers["X-LV-Base"];
                string user = preresponse.Headers["X-LV-Creds"];
                // Both headers are required; a redirect lacking either one did not come from an
                // auth-enabled TCDS endpoint.
                if (String.IsNullOrWhiteSpace(location)||String.IsNullOrWhiteSpace(user)) // was not redirected from where I asked
                    throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, string.Format(Strings.LVEWebRequest, "Not an auth-enabled TCDS URI"));

                // Decode user/pwd from Base64 header. Note that this is not an actual authentication, just a 
                // decoding exercise. The ConnecitonConfig constructor does not touch the target URI so no auth at this point.
                user = Encoding.UTF8.GetString(Convert.FromBase64String(user));
                // Splits at the first colon only, so a password may contain colons: "u:a:b" gives
                // user "u" and password "a:b".
                if (user.Contains(":"))
                {
                    int colonAt = user.IndexOf(':');
                    return new ConnectionConfig(LiveViewURI.FromString(location)) { Authentication = new LiveViewBasicAuth(user.Substring(0, colonAt), user.Substring(colonAt + 1)) };
                }
                // A credential without a colon is taken as a user name with a null password.
                return new ConnectionConfig(LiveViewURI.FromString(location)) { Authentication = new LiveViewBasicAuth(user, null) };
            }

            // Any other status, including a plain 200, means the URI did not redirect and is
            // rejected.
            throw new LiveViewHttpException(LiveViewExceptionCode.UNEXPECTED, preresponse.StatusCode, preresponse.StatusDescription, Strings.LVEWebError, preresponse.StatusCode, preresponse.StatusDescription);
            }
        }

        /// <summary>
        /// Carries over handlers and settings but not URI or Authentication, which come from the
        /// TCDS redirect. The field is copied so an invalid timeout does not throw here.
        /// </summary>
        internal void CopyNonTcdsFrom(ConnectionConfig originalConfig)  // reset call backs to support newly created connection
        {
            this.ConnectionEvent = originalConfig.ConnectionEvent;
            this.BackgroundWorker = originalConfig.BackgroundWorker;
            this.ReconnectionInterval = originalConfig.ReconnectionInterval;
            this.RequestAggregateMarks = originalConfig.RequestAggregateMarks;
            this.timeoutSec = originalConfig.timeoutSec;
            this.UseCompression = originalConfig.UseCompression;
        }

        // Undocumented multi-connection factory config
        internal MultiConnectionConfig MultiCfg { get; set; }
    }
}
