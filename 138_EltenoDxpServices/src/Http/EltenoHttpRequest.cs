#nullable disable
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Services.Http;

/// <summary>
/// A wrapper for the HTTP .NET class with logging and built in retry and special handling of throttling if that is turned on in the 
/// <see cref="ServicesSettings"/>.
/// </summary>
[EltenoInternal(Justification = "Internal API to connectors.")]
public abstract class EltenoHttpRequest : IDisposable
{
    /// <summary>
    /// Standard http header that we write the request id to when we create the request. The request id is a guid that is unique within that machine
    /// only. 
    /// The server logs the header in the request logs so that the guid can be used to track what happens in a servers log as a result of the 
    /// initial guid of this request. The request is a random guid.
    /// </summary>
    internal const string EltenoRequestIdHeaderName = "x-elteno-req-id";

    private static HostsToAddWindowsAuthenticationTo hostsToAddDefaultWindowsCredentialsTo;

    /// <summary>
    /// Standard http header that we use to send the authenticated principal of the request to the Elteno Server. This is only used
    /// if the authenticated principal is different from the one that was gotten from Windows/Azure login.
    /// </summary>
    internal const string EltenoPrincipalHeaderName = "Elteno.Principal";

    internal abstract string Method { get; }

    /// <summary>
    /// Sets the value of the Content-Type HTTP header.
    /// </summary>
    public abstract string ContentType { set; }

    /// <summary>
    /// Sets the value of the Content-Encoding HTTP header.
    /// </summary>
    public abstract string ContentEncoding { set; }

    public abstract long ContentLength { set; }

    /// <summary>
    /// Sets the value of the Accept HTTP header.
    /// </summary>
    public abstract string Accept { set; }

    /// <summary>
    /// Sets a bool indicating whether or not to use the cache when accessing a resource.
    /// </summary>
    internal abstract bool CacheIfAvailable { set; }

    /// <exclude/>
    internal abstract bool SendChunked { set; }

    /// <exclude/>
    public abstract bool AllowAutoRedirect { set; }

    /// <exclude/>
    public abstract Version ProtocolVersion { set; }

    internal abstract void AddRange(long start, long end);

    internal abstract IWebProxy Proxy { get; }

    /// <summary>
    /// A unique id for this request. This is the same id as the http header <see cref="EltenoRequestIdHeaderName"/>. We can 
    /// use this id to see what happens in the server log as a result of this request. The id is a random guid written as
    /// 32 hexadecimal digits without separators.
    /// </summary>
    public string Id { get; private set; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Sets a header directly in a generic way. It can be any header.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    public abstract void SetHeaderValue(string name, string value);

    internal abstract string GetAllHeaderValues();

    /// <summary>
    /// Adds Kerberos/Sspi authentication to the request with the given user <paramref name="username"/>.
    /// </summary>
    /// <param name="username">Username to use.</param>
    public abstract void AddKerberosAuthentication(string username);

    /// <summary>
    /// Adds basic authentication with the UTF8 encoding (used in Linux and Server).
    /// </summary>
    /// <param name="username">Username to use.</param>
    /// <param name="password">Password to use.</param>
    public abstract void AddUtf8BasicAuthentication(string username, string password);

    /// <summary>
    /// Adds the oauth2 token to the authentication header.
    /// </summary>
    /// <param name="token"></param>
    public abstract void AddOAuth2Authentication(string token);

    /// <summary>
    /// Adds a specific username/password or the users default windows logon (via Negotiate which uses Sspi or Kerberos).
    /// </summary>
    /// <param name="credentials"></param>
    /// <param name="useDefault"></param>
    /// <param name="username"></param>
    public abstract void AddWindowsAuthentication(NetworkCredential credentials, bool useDefault, string username);

    /// <summary>
    /// Adds client certificate authentication to the request using the provided <paramref name="certificate"/>.
    /// </summary>
    /// <param name="certificate"></param>
    public abstract void AddClientCertificateAuthentication(X509Certificate2 certificate);

    /// <summary>
    /// Sets custom credentials to use when connecting to the server. These can be used instead of windows default
    /// credentials. They are usually created by the connector and not the client using the API in production code,
    /// and the client of the API define their own credentials when acquiring a principal.
    /// </summary>
    /// <param name="credentials"></param>
    public abstract void SetCustomCredentials(ICredentials credentials);

    private protected abstract void ApplyDefaultCredentials();

    private protected abstract void SetClientCertificate(X509Certificate2 clientCertificate);

    /// <summary>
    /// Applies the cookie container to the request.
    /// </summary>
    /// <param name="cookieContainer"></param>
    public abstract void ApplyCookies(CookieContainer cookieContainer);

    private protected abstract void ApplyProxy();

    /// <summary>
    /// Writes the body of the request using the method callback argument. The method callback argument is called with a
    /// <see cref="StreamWriter"/> which can be written to using the .Write and WriteLine methods. The use of WriteLine
    /// can be used as long as the server can handle all CR LF combinations.
    /// </summary>
    /// <param name="writerAction"></param>
    /// <param name="encoding"></param>
    public abstract void SetBody(Action<StreamWriter> writerAction, Encoding encoding = null);

    /// <summary>
    /// Sets the body of a request using the method argument as a callback. The <see cref="Stream"/> argument can be written to via arbitrary
    /// Write methods on the <see cref="Stream"/>, the contents will be accessible on the server for processing, but it is up to the client to 
    /// determine what the contents are.
    /// </summary>
    /// <param name="writerAction"></param>
    public abstract void SetBody(Action<Stream> writerAction);

    internal abstract void SetBody(Stream stream);

    /// <summary>
    /// This sets the body of the request to an <see cref="Encoding.UTF8"/> encoded string of the provided <paramref name="text"/>.
    /// </summary>
    /// <param name="text"></param>
    public abstract void SetBody(string text);

    /// <summary>
    /// This sets the body of the request to a byte array supplied through <paramref name="bytes"/> param.
    /// </summary>
    /// <param name="bytes"></param>
    public abstract void SetBody(byte[] bytes);

    internal abstract void SetBody(MultipartContent content, bool useGzip, CompressionLevel compressionLevel);

    internal abstract EltenoHttpResponse Execute();

    internal abstract bool TryDownloadBytesAsync(Action<byte[]> resultHandler);

    internal static string UserAgentString { get; private set; }

    /// <summary>
    /// Cancellation token registered on this object, if any. This object's internal task must be aborted when the cancellation token is
    /// cancelled.
    /// </summary>
    private protected CancellationToken? CancellationToken { get; }

    private readonly DateTime createTimeUtc = DateTime.UtcNow;

    /// <summary>
    /// The principal used by the connector when making the call to the server.
    /// </summary>
    private protected EltenoPrincipal Principal { get; private set; }

    /// <summary>
    /// Uri to the resource to connect to. It must be a complete absolute uri, not a relative one.
    /// </summary>
    public Uri Uri { get; }

    internal static IWebProxy DefaultProxy
    {
        get { return WebRequest.DefaultWebProxy; }
    }

    private protected static readonly ILog Log = LogManager.GetLogger(typeof(EltenoHttpRequest));

    private protected EltenoHttpRequest(Uri absoluteUri, CancellationToken? cancellationToken)
    {
        CancellationToken = cancellationToken;
        Uri = absoluteUri;
    }

    /// <summary>
    /// This initializes the http code from <see cref="EltenoHttpClient"/> with some default settings that are global to all
    /// the implementations that inherit this class.
    /// </summary>
    /// <param name="settings"></param>
    /// <param name="userAgent"></param>
    internal static void Init(HttpSettings settings, string userAgent)
    {
        Log.Debug($"{nameof(Init)}({settings.ClientType}) - KeepAlive {HttpSettings.KeepAlive}, automatic decompression {HttpSettings.HttpDecodingEnabled}");

        // Init rebuilds the host list from current settings; requests built before Init would find
        // the field null.
        hostsToAddDefaultWindowsCredentialsTo = HostsToAddWindowsAuthenticationTo.Create();
        UserAgentString = userAgent;

        if (settings.ProxyCredentials != null && DefaultProxy != null)
        {
            Log.Debug($"Adding global proxy credentials to {DefaultProxy}.");
            DefaultProxy.Credentials = settings.ProxyCredentials;
        }

        // Uses += so every repeated Init call adds the callback again to the global list.
        ServicePointManager.ServerCertificateValidationCallback += EltenoHttpClient.Instance.RemoteCertificateValidationCallback;
        ServicePointManager.SecurityProtocol = HttpSettings.AllowedTlsTypes;
        // Disabling Expect: 100-continue stops POST bodies from waiting on a 100 response that
        // some servers and proxies never send.
        ServicePointManager.Expect100Continue = false;
        ServicePointManager.DefaultConnectionLimit = settings.MaxConnections;
        // Settings are in seconds and ServicePointManager expects milliseconds: 90 seconds becomes
        // 90000.
        ServicePointManager.MaxServicePointIdleTime = settings.ConnectionIdleTimeoutSeconds * 1000;
        ServicePointManager.DnsRefreshTimeout = settings.PooledConnectionLifetimeSeconds * 1000;
        ServicePointManager.UseNagleAlgorithm = HttpSettings.UseNagleAlgorithm;
    }

    /// <summary>
    /// This creates a new <see cref="EltenoHttpRequest"/> object. The <see cref="RequestOptions"/> can be used to set options on the request such as method and cancellation.
    /// </summary>
    /// <param name="absoluteUri"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    /// <exception cref="EltenoHttpClientException"></exception>
    internal static EltenoHttpRequest Create(Uri absoluteUri, RequestOptions options = null)
    {
        if (!absoluteUri.IsAbsoluteUri)
        {
            throw new EltenoHttpClientException($"Relative urls cannot be used. In url '{ absoluteUri }'.", WebExceptionStatus.UnknownError, absoluteUri, null, null);
        }

        if (!((absoluteUri.Scheme == Uri.UriSchemeHttp) || (absoluteUri.Scheme == Uri.UriSchemeHttps)))
        {
            throw new EltenoHttpClientException($"Only HTTP schemas http and https are allowed. In url '{ absoluteUri }'.", WebExceptionStatus.UnknownError, absoluteUri, null, null);
        }

        // CheckHostName accepts underscores in some names, so they are rejected explicitly to
        // match the message below.
        if (Uri.CheckHostName(absoluteUri.Host) == UriHostNameType.Unknown || absoluteUri.Host.ContainsOrdinal("_"))
        {
            Log.Error($"{nameof(Create)}({absoluteUri}).The host '{absoluteUri.Host}' contains illegal characters.");
            throw new EltenoHttpClientException($"The host '{absoluteUri.Host}' contains illegal characters. Only 'a-z', 'A-Z', '0-9', '-' and '.' are allowed in a hostname.", WebExceptionStatus.UnknownError, absoluteUri, null, null);
        }

        var requestOptions = options ?? new RequestOptions();

        var request = new EltenoHttpRequestNetFramework(absoluteUri, requestOptions);
        // The id header is set at creation so every request carries it, even one never changed by
        // a retry.
        request.SetHeaderValue(EltenoRequestIdHeaderName, request.Id);
        // Proxy is applied once, at creation, from the process-wide default proxy.
        request.ApplyProxy();

        return request;
    }

    /// <summary>
    /// This creates a new <see cref="EltenoHttpRequest"/> object. The <see cref="RequestOptions"/> can be used to set options on the request such as method and cancellation.
    /// The <see cref="EltenoHttpRequest"/> will use default Windows credentials (if they are set to be sent to the requested host) otherwise no credentials are used.
    /// </summary>
    /// <param name="absoluteUri"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    /// <exception cref="EltenoHttpClientException"></exception>
    internal static EltenoHttpRequest CreateWithDefaultWindowsCredentialsIfAllowed(Uri absoluteUri, RequestOptions options = null)
    {
        var request = Create(absoluteUri, options);
        if (hostsToAddDefaultWindowsCredentialsTo.IsAllowed(absoluteUri))
        {
            if (EltenoHttpClient.IsHttpTraceEnabled)
            {
                Log.Debug($"{nameof(CreateWithDefaultWindowsCredentialsIfAllowed)}({absoluteUri}): Adding Windows default credentials.");
            }

            request.ApplyDefaultCredentials();
        }

        return request;
    }

    /// <summary>
    /// Creates the request for sending to the Team Elteno Security Service for authenticating as a certain <paramref name="principal"/>. This will apply both cookies from
    /// the cookie context as well as the credentials available to this principal.
    /// </summary>
    /// <param name="absoluteUri">The address the request should be sent to.</param>
    /// <param name="principal">The principal to authenticate as.</param>
    /// <param name="customCredentials">Custom credentials to use when sending the request.</param>
    /// <param name="options">Options for the request.</param>
    /// <returns></returns>
    internal static EltenoHttpRequest CreateTsssRequest(Uri absoluteUri, EltenoPrincipal principal, ICredentials customCredentials, RequestOptions options = null)
    {
        if (EltenoHttpClient.IsHttpTraceEnabled)
        {
            Log.Debug($"{nameof(CreateTsssRequest)}({absoluteUri}, {principal.Identity.Name}).");
        }

        var request = CreateWithDefaultWindowsCredentialsIfAllowed(absoluteUri, options);
        // Principal is set before cookies and credentials so anything reading it during setup sees
        // the right one.
        request.Principal = principal;
        request.SetCustomCredentials(customCredentials);
        principal.CookieContext.ApplyCookiesToNonEltenoServerRequest(request);

        return request;
    }

    /// <summary>
    /// Creates the request for sending to a elteno server for an unspecified principal (e.g. anonymous user) using the default server certificate.
    /// </summary>
    /// <param name="absoluteUri"></param>
    /// <param name="options"></param>
    /// <returns></returns>
    internal static EltenoHttpRequest CreateWithEltenoServerCertificate(Uri absoluteUri, RequestOptions options = null)
    {
        var request = CreateWithDefaultWindowsCredentialsIfAllowed(absoluteUri, options);

        if (EltenoHttpClient.Instance.Settings.TryGetClientCertificate(absoluteUri, out var clientCertificate))
        {
            if (EltenoHttpClient.IsHttpTraceEnabled)
            {
                Log.Debug($"{nameof(CreateWithEltenoServerCertificate)}({absoluteUri}): Adding client certificate {X509CertificateInformation.GetCertificateDebugInformation(clientCertificate)}.");
            }

            request.SetClientCertificate(clientCertificate);
        }

        return request;
    }

    /// <summary>
    /// Creates the request for sending to a Team Elteno Server for a certain <see cref="EltenoPrincipal"/>. This will apply both cookies from
    /// the cookie context as well as the credentials available to this principal.
    /// </summary>
    /// <param name="absoluteUri">The uri to the specific TS server to call.</param>
    /// <param name="principal">The principal to act as.</param>
    /// <param name="options"></param>
    /// <returns></returns>
    internal static EltenoHttpRequest CreateOnSpecificEltenoServer(Uri absoluteUri, EltenoPrincipal principal, RequestOptions options = null)
    {
        Robustness.ValidateArgumentNotNull(nameof(principal), principal);

        if (EltenoHttpClient.IsHttpTraceEnabled)
        {
            Log.Debug($"{nameof(CreateOnSpecificEltenoServer)}({absoluteUri}, {principal.Identity?.Name}).");
        }

        var request = CreateWithEltenoServerCertificate(absoluteUri, options);

        request.Principal = principal;
        request.SetHeaderValue(HttpRequestHeader.AcceptLanguage, principal.HttpAcceptLanguageHeader);
        // Server information is looked up with null, so authentication is configured the same way
        // whatever server absoluteUri points at.
        Servers.GetAnyServerInformation(null).Authenticator.ConfigureWebRequest(request, principal);
        principal.CookieContext.ApplyToEltenoServerRequest(request, absoluteUri);

        // Absent operation context means no context header is sent.
        HttpOperationContext.Current?.SetContextHttpHeader(request, absoluteUri);

        return request;
    }

    /// <summary>
    /// Creates the request for sending to a Team Elteno Server for the specific principal.This will apply both cookies from
    /// the cookie context as well as the credentials of the principal if it has any.
    /// </summary>
    /// <remarks>This load balances any relative url you send it with the <see cref="Servers.LoadBalanceUri(Uri)"/> before sending it.</remarks>
    /// <param name="relativeUri">A relative url that will be load balanced.</param>
    /// <param name="principal">The principal to authenticate as.</param>
    /// <param name="options"></param>
    /// <returns>An http request that is setup to pass credentials and cookies through the <see cref="EltenoHttpClient"/>.</returns>
    internal static EltenoHttpRequest CreateOnAnyEltenoServer(Uri relativeUri, EltenoPrincipal principal, RequestOptions options = null)
    {
        Robustness.ValidateArgumentNotNull(nameof(relativeUri), relativeUri);
        Robustness.ValidateArgumentNotNull(nameof(principal), principal);

        if (EltenoHttpClient.IsHttpTraceEnabled)
        {
            Log.Debug($"{nameof(CreateOnAnyEltenoServer)}: {relativeUri} as {principal.Identity.Name}).");
        }

        var loadBalancedUri = Servers.LoadBalanceUri(relativeUri);
        return CreateOnSpecificEltenoServer(loadBalancedUri, principal, options);
    }

    public void SetHeaderValue(HttpRequestHeader header, string value)
    {
        SetHeaderValue(EltenoHeaderCollection.ToHeaderName(header), value);
    }

    public void SetHeaderValues(string name, IEnumerable<string> values)
    {
        Robustness.ValidateArgumentNotNull(nameof(name), name);
        Robustness.ValidateArgumentNotNull(nameof(values), values);

        SetHeaderValue(name, EltenoHeaderCollection.ToHeaderValueString(values));
    }

    public void SetHeaderValues(HttpRequestHeader header, IEnumerable<string> values)
    {
        SetHeaderValues(EltenoHeaderCollection.ToHeaderName(header), values);
    }

    public override string ToString()
    {
        return $"{Id}: {Uri} {GetAllHeaderValues()}";
    }

    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal void SetRequestIdFromRetryIfOne(HttpRetryContext retryContext)
    {
        // A retry reuses the first attempt's id so that all attempts show up under one id in the
        // server log; with no original id the new random id stays.
        if (!String.IsNullOrEmpty(retryContext.RequestIdOfOriginalRequest))
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug("Changed request id from " + Id + " to " + retryContext.RequestIdOfOriginalRequest + ".");
            }

            Id = retryContext.RequestIdOfOriginalRequest;
            SetHeaderValue(EltenoRequestIdHeaderName, Id);
        }
    }

    /// <summary>
    /// Disposes all resources that are needed for the call for a particular <see cref="EltenoPrincipal"/> such as SSL sessions etc.
    /// </summary>
    /// <param name="principal"></param>
    internal static void DisposePerPrincipalResources(EltenoPrincipal principal)
    {
    }

    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal static void DisposeGlobalResources()
    {
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Only logs the request lifetime; the wrapped HttpWebRequest holds nothing to release here.
    /// </summary>
    private protected virtual void Dispose(bool disposing)
    {
        if (disposing && EltenoHttpClient.IsHttpTraceEnabled)
        {
            Log.Debug($"Request.Dispose({Uri})|{Id}, Request time: {DateTime.UtcNow - createTimeUtc}");
        }
    }

    /// <summary>
    /// Decides which hosts receive the user's default Windows credentials. Hosts are kept
    /// upper-cased and compared ordinally, so matching ignores case.
    /// </summary>
    private class HostsToAddWindowsAuthenticationTo
    {
        private readonly bool alwaysAllowOnAllDomains;
        private readonly Set<string> serversToPreAuthenticate = new Set<string>();

        private HostsToAddWindowsAuthenticationTo(bool alwaysAllowOnAllDomains)
        {
            this.alwaysAllowOnAllDomains = alwaysAllowOnAllDomains;
        }

        public static HostsToAddWindowsAuthenticationTo Create()
        {
            var settings = ServicesSettings.Instance;
            Robustness.ValidateArgumentNotNullAfterContractBlock(nameof(ServicesSettings), settings);

            var hostsToSendWindowsAuthentication = new HostsToAddWindowsAuthenticationTo(settings.Authentication.AllowAutomaticLogonPolicyForWindowsCredentialsOnAllDomains);
            if (Internal.Properties.Settings.Default.TrustLocalDomainForSecuritySensitiveData)
            {
                var machineDomains = Network.GetMachineDomains();
                if (machineDomains.Length != 0)
                {
                    // Entry becomes "*.DOMAIN", so only hosts below the machine domain match; the
                    // bare domain does not, since its text lacks the leading dot.
                    hostsToSendWindowsAuthentication.Add("*." + machineDomains[0]); // Only add first machine domain as getting more causes rather awkward login popups.
                }
            }

            foreach (var host in settings.Authentication.HostsToAuthenticate)
            {
                hostsToSendWindowsAuthentication.Add(host);
            }

            return hostsToSendWindowsAuthentication;
        }

        private void Add(string hostname)
        {
            // Null or empty hosts are skipped, which also keeps host[0] in IsAllowed from being
            // read on an empty string.
            if (!String.IsNullOrEmpty(hostname))
            {
                if (EltenoHttpRequest.Log.IsDebugEnabled)
                {
                    EltenoHttpRequest.Log.Debug("Adding server to add Windows authentication on: " + hostname);
                }

                serversToPreAuthenticate.Add(hostname.ToUpperInvariant());
            }
        }

        public bool IsAllowed(Uri requestUri)
        {
            Robustness.ValidateArgumentNotNull(nameof(requestUri), requestUri);

            var hostToCheck = requestUri.Host.ToUpperInvariant();
            return alwaysAllowOnAllDomains || serversToPreAuthenticate.Any(host =>
            {
                // Stripping only the asterisk leaves ".DOMAIN", so the suffix match needs a dot
                // boundary: "a.corp.x" matches "*.corp.x", while "evilcorp.x" does not.
                if (host[0] == '*')
                {
                    host = host.TrimStart('*');
                    return hostToCheck.Equals(host, StringComparison.Ordinal) || hostToCheck.EndsWith(host, StringComparison.Ordinal);
                }

                return hostToCheck.Equals(host, StringComparison.Ordinal);
            });
        }
    }

    /// <summary>
    /// Wraps a request of the older <see cref="HttpWebRequest"/> path, so that what is set through
    /// the wrapper (credentials, headers, cookies) lands on that request.
    /// </summary>
    internal static EltenoHttpRequest Wrap(HttpWebRequest request)
    {
        Robustness.ValidateArgumentNotNull(nameof(request), request);
        return new EltenoHttpRequestNetFramework(request);
    }

    private class EltenoHttpRequestNetFramework : EltenoHttpRequest
    {
        private bool hasBodyBeenWritten;
        private readonly HttpWebRequest request;

        internal override string Method => request.Method;

        public override string ContentType
        {
            set { request.ContentType = value; }
        }

        public override string ContentEncoding
        {
            set { SetHeaderValue(HttpRequestHeader.ContentEncoding, value); }
        }

        public override long ContentLength
        {
            set { request.ContentLength = value; }
        }

        public override string Accept
        {
            set { request.Accept = value; }
        }

        internal override bool CacheIfAvailable
        {
            set
            {
                // Turning the cache off restores the global policy rather than a no-cache policy.
                request.CachePolicy = value ? new HttpRequestCachePolicy(HttpRequestCacheLevel.CacheIfAvailable) : HttpSettings.CachePolicy;
            }
        }

        internal override bool SendChunked
        {
            set { request.SendChunked = value; }
        }

        public override bool AllowAutoRedirect
        {
            set { request.AllowAutoRedirect = value; }
        }

        public override Version ProtocolVersion
        {
            set { request.ProtocolVersion = value; }
        }

        internal override void AddRange(long start, long end)
        {
            // Both ends are inclusive: start 0 and end 99 request the first 100 bytes.
            request.AddRange("bytes", start, end);
        }

        internal override IWebProxy Proxy
        {
            get { return request.Proxy; }
        }

        /// <summary>
        /// Timeout and ReadWriteTimeout take the same value, so connecting and each stream read or
        /// write may each take up to TimeoutMs.
        /// </summary>
        internal EltenoHttpRequestNetFramework(Uri absoluteUri, RequestOptions options) : base(absoluteUri, options.CancellationToken)
        {
            var request = WebRequest.CreateHttp(absoluteUri);

            if (EltenoHttpClient.IsHttpTraceEnabled)
            {
                Log.Debug($"Creating Net Framework {options.MethodString} request to '{absoluteUri}', id {Id}, timeout {options.TimeoutMs}ms.");
            }

            request.Method = options.MethodString;
            request.UserAgent = UserAgentString;
            request.Timeout = options.TimeoutMs;
            request.ReadWriteTimeout = options.TimeoutMs;
            request.KeepAlive = HttpSettings.KeepAlive;
            request.CachePolicy = HttpSettings.CachePolicy;

            if (HttpSettings.HttpDecodingEnabled)
            {
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            // A per-request decompression option overrides the global one, including turning it
            // off.
            if (options.AutomaticDecompression.HasValue)
            {
                request.AutomaticDecompression = options.AutomaticDecompression.Value;
            }

            // Set on the service point as well as globally because Init may not have run, or may
            // have run with other values, when the service point was created.
            request.ServicePoint.Expect100Continue = false;
            request.ServerCertificateValidationCallback = EltenoHttpClient.Instance.RemoteCertificateValidationCallback;
            request.ServicePoint.UseNagleAlgorithm = HttpSettings.UseNagleAlgorithm;

            this.request = request;
        }

        /// <summary>
        /// Wraps a request that is already made and set up.
        /// </summary>
        internal EltenoHttpRequestNetFramework(HttpWebRequest request) : base(request.RequestUri, null)
        {
            this.request = request;
        }

        public override void SetHeaderValue(string name, string value)
        {
            request.Headers[name] = value;
        }

        internal override string GetAllHeaderValues()
        {
            return string.Join(", ", request.Headers.AllKeys.Select(k => k + "=" + request.Headers[k]));
        }

        /// <summary>
        /// Sharing authenticated connections per ConnectionGroupName keeps connections of different
        /// users apart; the username is the group name, so it must not be empty.
        /// </summary>
        public override void AddKerberosAuthentication(string username)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(username), username);

            request.UnsafeAuthenticatedConnectionSharing = true;
            request.ConnectionGroupName = username;
            request.UseDefaultCredentials = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
        }

        public override void AddUtf8BasicAuthentication(string username, string password)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(username), username);
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(password), password);

            // Example: user "a" and password "b" give "Basic YTpi", the base64 of the UTF-8 bytes
            // of "a:b".
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        public override void AddOAuth2Authentication(string token)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(token), token);

            request.Headers[HttpRequestHeader.Authorization] = Localization.FormatInvariant("Bearer {0}", token);
        }

        /// <summary>
        /// Same connection grouping as Kerberos; a null username puts the request in the default
        /// connection group shared with unauthenticated requests.
        /// </summary>
        public override void AddWindowsAuthentication(NetworkCredential credentials, bool useDefault, string username)
        {
            request.UnsafeAuthenticatedConnectionSharing = true;
            request.ConnectionGroupName = username;
            request.UseDefaultCredentials = useDefault;
            request.Credentials = credentials;
        }

        public override void AddClientCertificateAuthentication(X509Certificate2 certificate)
        {
            request.ClientCertificates.Add(certificate);
        }

        public override void SetCustomCredentials(ICredentials credentials)
        {
            request.Credentials = credentials;
        }

        private protected override void ApplyDefaultCredentials()
        {
            request.UseDefaultCredentials = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
        }

        private protected override void SetClientCertificate(X509Certificate2 clientCertificate)
        {
            Robustness.ValidateArgumentNotNull(nameof(clientCertificate), clientCertificate);

            request.ClientCertificates.Add(clientCertificate);
        }

        public override void ApplyCookies(CookieContainer cookieContainer)
        {
            request.CookieContainer = cookieContainer;
        }

        /// <summary>
        /// Order of precedence: explicit proxy credentials from settings win and return early;
        /// otherwise default network credentials are used when Negotiate or Ntlm is configured or
        /// the proxy already asks for default credentials.
        /// </summary>
        private protected override void ApplyProxy()
        {
            request.Proxy = DefaultProxy;

            if (EltenoHttpClient.Instance.Settings.ProxyCredentials != null)
            {
                if (EltenoHttpClient.IsHttpTraceEnabled)
                {
                    Log.Debug($"{nameof(ApplyProxy)}({Uri}): Appending proxy credentials to {request.Proxy}.");
                }

                // PreAuthenticate sends credentials with the first request instead of waiting for
                // a 407 challenge.
                request.PreAuthenticate = true;
                // Proxy may be null when no default proxy exists, in which case no credentials are set on it.
                if (request.Proxy != null)
                {
                    request.Proxy.Credentials = EltenoHttpClient.Instance.Settings.ProxyCredentials;
                }

                if (EltenoHttpClient.Instance.Settings.TryGetProxyCredentialsAsAuthHeaderValue(out var proxyAuthorizationValue))
                {
                    // Preset Proxy-Authorization header lets basic proxy authentication succeed
                    // without a challenge round trip.
                    request.Headers[HttpRequestHeader.ProxyAuthorization] = "Basic " + proxyAuthorizationValue;
                }

                return;
            }

            switch (request.Proxy)
            {
                // Only WebProxy exposes UseDefaultCredentials, so the other proxy types fall to
                // the default branch, which can set Credentials only.
                case WebProxy webProxy when EltenoHttpClient.Instance.Settings.ProxyAuthenticationSchemes == AuthenticationSchemes.Negotiate
                    || EltenoHttpClient.Instance.Settings.ProxyAuthenticationSchemes == AuthenticationSchemes.Ntlm
                    || webProxy.UseDefaultCredentials:
                    {
                        request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                        webProxy.UseDefaultCredentials = true;

                        if (EltenoHttpClient.IsHttpTraceEnabled)
                        {
                            Log.Debug($"{nameof(ApplyProxy)}({Uri}): Appending default proxy credentials to {webProxy}.");
                        }

                        break;
                    }
                default:
                    {
                        if (request.Proxy != null && (EltenoHttpClient.Instance.Settings.ProxyAuthenticationSchemes == AuthenticationSchemes.Negotiate
                            || EltenoHttpClient.Instance.Settings.ProxyAuthenticationSchemes == AuthenticationSchemes.Ntlm))
                        {
                            request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                            if (EltenoHttpClient.IsHttpTraceEnabled)
                            {
                                Log.Debug($"{nameof(ApplyProxy)}({Uri}): Cannot set UseDefaultCredentials on proxy object {request.Proxy}, not correct type.");
                            }
                        }

                        break;
                    }
            }
        }

        public override void SetBody(Action<StreamWriter> writerAction, Encoding encoding = null)
        {
            CheckToMakeSureBodyIsNotWrittenTwice();

            // The request stream must be closed before Execute for the body to be completed; the
            // using blocks ensure that.
            using (var stream = SafeGetRequestStream())
            {
                if (encoding == null)
                {
                    // Without an encoding StreamWriter writes UTF-8 without a byte order mark.
                    using (var sw = new StreamWriter(stream))
                    {
                        writerAction(sw);
                    }
                }
                else
                {
                    using (var sw = new StreamWriter(stream, encoding))
                    {
                        writerAction(sw);
                    }
                }
            }
        }

        public override void SetBody(Action<Stream> writerAction)
        {
            CheckToMakeSureBodyIsNotWrittenTwice();

            using (var stream = SafeGetRequestStream())
            {
                writerAction(stream);
            }
        }

        internal override void SetBody(Stream stream)
        {
            CheckToMakeSureBodyIsNotWrittenTwice();

            using (var rs = SafeGetRequestStream())
            {
                stream.CopyTo(rs);
            }
        }

        public override void SetBody(string text)
        {
            CheckToMakeSureBodyIsNotWrittenTwice();

            // Writes UTF-8 with no byte order mark, as StreamWriter does by default.
            using (var sw = new StreamWriter(SafeGetRequestStream()))
            {
                sw.Write(text);
            }
        }

        public override void SetBody(byte[] bytes)
        {
            CheckToMakeSureBodyIsNotWrittenTwice();

            using (var stream = SafeGetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        internal override void SetBody(MultipartContent content, bool useGzip, CompressionLevel compressionLevel)
        {
            CheckToMakeSureBodyIsNotWrittenTwice();

            // With gzip the GZipStream owns the request stream and closes it on dispose, which
            // also flushes the final gzip block before the body is sent.
            using (var stream = useGzip ? new GZipStream(SafeGetRequestStream(), compressionLevel) : SafeGetRequestStream())
            {
                using (var task = content.CopyToAsync(stream))
                {
                    // Wait is bounded by the request timeout in milliseconds; if it returns false
                    // the stream is closed while the copy may still be running.
                    task.Wait(request.Timeout);
                }
            }
        }

        /// <summary>
        /// Wraps every failure to open the request stream in an EltenoHttpClientException carrying
        /// the uri and request id, so callers handle one exception type.
        /// </summary>
        private Stream SafeGetRequestStream()
        {
            try
            {
                return request.GetRequestStream();
            }
            catch (WebException webException)
            {
                throw EltenoHttpClientException.Create(webException, Uri, Id);
            }
            catch (ProtocolViolationException protocolViolationException)
            {
                throw new EltenoHttpClientException(protocolViolationException.Message, WebExceptionStatus.ProtocolError, Uri, Id, protocolViolationException);
            }
            catch (Exception exception)
            {
                throw new EltenoHttpClientException(exception.Message, WebExceptionStatus.UnknownError, Uri, Id, exception);
            }
        }

        /// <summary>
        /// A request stream can only be obtained and written once per HttpWebRequest, so a second
        /// body is rejected. The flag is set before writing, so a failed first write also blocks
        /// any retry on the same object.
        /// </summary>
        private void CheckToMakeSureBodyIsNotWrittenTwice()
        {
            if (hasBodyBeenWritten)
            {
                throw new InvalidOperationException("Cannot set body more than once.");
            }

            hasBodyBeenWritten = true;
        }

        private class EltenoHttpResponseNetFramework : EltenoHttpResponse
        {
            private readonly HttpWebResponse response;

            public EltenoHttpResponseNetFramework(EltenoHttpRequest request, HttpWebResponse response) : base(request)
            {
                this.response = response;
            }

            public override Uri ResponseUri
            {
                get { return response.ResponseUri; }
            }

            public override string ContentType
            {
                get { return response.ContentType; }
            }

            public override MediaTypeHeaderValue ContentTypeAsMediaType
            {
                get
                {
                    if (!String.IsNullOrEmpty(ContentType) && MediaTypeHeaderValue.TryParse(ContentType, out var contentTypeHeader))
                    {
                        return contentTypeHeader;
                    }

                    return null;
                }
            }

            internal override ContentRangeHeaderValue ContentRangeHeader
            {
                get
                {
                    string contentRangeHeaderString = response?.Headers[HttpResponseHeader.ContentRange];
                    if (!String.IsNullOrEmpty(contentRangeHeaderString) && ContentRangeHeaderValue.TryParse(contentRangeHeaderString, out var contentRangeHeaderValue))
                    {
                        return contentRangeHeaderValue;
                    }

                    return null;
                }
            }

            public override ContentDispositionHeaderValue ContentDisposition
            {
                get
                {
                    // TryParse on a missing header fails, so a missing header gives null rather
                    // than an exception.
                    if (!ContentDispositionHeaderValue.TryParse(GetHeaderValue("Content-Disposition"), out var contentDispositionHeader))
                    {
                        return null;
                    }

                    return contentDispositionHeader;
                }
            }

            public override HttpStatusCode StatusCode
            {
                get { return response.StatusCode; }
            }

            public override string StatusDescription
            {
                get { return response.StatusDescription; }
            }

            public override Stream GetBodyAsStream()
            {
                return response.GetResponseStream();
            }

            public override IEnumerable<string> GetHeaderValues(string headerName)
            {
                return response.Headers.GetValues(headerName);
            }

            private protected override EltenoHeaderCollection GetResponseHeaders()
            {
                var coll = response.Headers;
                return new EltenoHeaderCollection(coll);
            }

            /// <summary>
            /// Base runs first, then the response is disposed, which closes its stream and returns
            /// the connection to the pool.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    response?.Dispose();
                }
            }
        }

        /// <summary>
        /// WebClient that hands back this request's prepared HttpWebRequest, so headers,
        /// credentials, proxy and certificates set on it are used for the download.
        /// </summary>
        private class EltenoWebClient : WebClient
        {
            private readonly EltenoHttpRequestNetFramework request;

            public EltenoWebClient(EltenoHttpRequestNetFramework request)
            {
                this.request = request;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                // Only the request's own uri may be downloaded; any other address would otherwise
                // silently reuse this request's settings against a different uri.
                if (address != request.request.RequestUri)
                {
                    throw new InvalidOperationException($"Download client uri '{address}' must be the same as the request uri '{request.request.RequestUri}'.");
                }

                return request.request;
            }
        }

        internal override EltenoHttpResponse Execute()
        {
            try
            {
                {
                    // Registering Abort makes a cancelled token tear down a blocking GetResponse;
                    // disposing the registration after the response is obtained stops a later
                    // cancel from aborting an already returned response.
                    using var unRegisterToken = CancellationToken?.Register(request.Abort);
                    var allocatedResponse = (HttpWebResponse)request.GetResponse();
                    return new EltenoHttpResponseNetFramework(this, allocatedResponse);
                }
            }
            catch (WebException webException)
            {
                // Abort surfaces as a WebException, so the token is checked first to report a
                // cancellation as OperationCanceledException rather than as an http client error.
                CancellationToken?.ThrowIfCancellationRequested(); // Throw a cancellation if it has been canceled.
                throw EltenoHttpClientException.Create(webException, Uri, Id);
            }
        }

        internal override bool TryDownloadBytesAsync(Action<byte[]> resultHandler)
        {
            // The wrapped HttpWebRequest is reused as is by the web client, so only Get requests
            // are accepted here.
            if (request.Method != HttpMethod.Get.Method)
            {
                throw new InvalidOperationException("TryDownloadBytesAsync can only be used with Get, not " + request.Method + ".");
            }

            // The web client is disposed when this method returns, while the asynchronous download
            // started below may still be running.
            using (var webClient = new EltenoWebClient(this))
            {
                var result = true;
                // Runs when the asynchronous download completes. Cancelled downloads and empty
                // results are dropped without calling resultHandler, and only a real error clears
                // result.
                webClient.DownloadDataCompleted += (_, args) =>
                {
                    if (args.Cancelled)
                    {
                        return;
                    }

                    if (args.Error != null)
                    {
                        Log.Error("Failed to download bytes.", args.Error);
                        result = false;
                        return;
                    }

                    var bytes = args.Result;
                    if (bytes == null || bytes.Length == 0)
                    {
                        Log.Error("Received no bytes.");
                        return;
                    }

                    resultHandler(bytes);
                };

                try
                {
                    webClient.DownloadDataAsync(request.RequestUri);
                    // DownloadDataAsync returns before the download finishes, so this is the value
                    // of result at start time, normally true; a failure reported later in the
                    // completion handler does not change what the caller already got.
                    return result;
                }
                catch (WebException downloadException)
                {
                    Log.Error("Could not download bytes.", EltenoHttpClientException.Create(downloadException, Uri, Id));
                }

                return false;
            }
        }
    }
}
