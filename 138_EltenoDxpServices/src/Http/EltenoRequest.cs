using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Services.Http
{
    /// <summary>
    /// Contains methods for creating and executing Http requests.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Utility class")]
    internal static class EltenoRequest
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EltenoRequest));

        /// <summary>
        /// Used for logging request ID to use for correlating http request log.
        /// </summary>
        internal const string EltenoReqIdHeaderName = "x-elteno-req-id";

        private static string userAgentText;

        private static HostsToAddWindowsAuthenticationTo hostsToAddDefaultWindowsCredentialsTo;

        /// <summary>
        /// Call once to set up the Elteno HTTP and SOAP request basis.
        /// </summary>
        /// <param name="userAgent">The User-Agent description.</param>
        public static void Init(string userAgent)
        {
            // Must be called before any request is created: CreateDefault copies this User-Agent
            // into every request, and CreateWithProxyAndDefaultWindowsCredentialsIfAllowed
            // dereferences the host set built here, so calling it first throws a
            // NullReferenceException.
            userAgentText = userAgent;

            // The host set is built once from the settings read at this moment. A later change to
            // the authentication settings or the machine domain has no effect until Init is called
            // again.
            hostsToAddDefaultWindowsCredentialsTo = HostsToAddWindowsAuthenticationTo.Create();
        }

        /// <summary>
        /// Creates a file web request.
        /// </summary>
        /// <param name="absoluteUri">the absolute URI (path) to create the request with.</param>
        /// <returns>A created and initialized file access web request.</returns>
        public static FileWebRequest CreateFileRequest(Uri absoluteUri)
        {
            Robustness.ValidateArgumentNotNull(nameof(absoluteUri), absoluteUri);
            if (!absoluteUri.IsAbsoluteUri || absoluteUri.Scheme != Uri.UriSchemeFile)
            {
                throw new InvalidOperationException(string.Format("Cannot use internal file request function with relative urls or with other schema than file:// for uri '{0}'.", absoluteUri));
            }

            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format("Creating file request to '{0}'.", absoluteUri));
            }

            var request = (FileWebRequest)WebRequest.Create(absoluteUri);
            // File requests share the HTTP timeout setting so that file and web downloads fail
            // after the same time.
            request.Timeout = HttpSettings.TimeoutMs;
            return request;
        }

        /// <summary>
        /// Creates a request with the default properties for a web request, that is a connection with kept channel and no proxy pre-authentication.
        /// The ip-host is required and only http: and https: are supported.
        /// </summary>
        /// <param name="absoluteUri">the absolute URI (path) to create the request with.</param>
        /// <returns>A created and initialized web request.</returns>
        public static HttpWebRequest CreateDefault(Uri absoluteUri)
        {
            Robustness.ValidateArgumentNotNull(nameof(absoluteUri), absoluteUri);
            if (!absoluteUri.IsAbsoluteUri || (absoluteUri.Scheme != Uri.UriSchemeHttp && absoluteUri.Scheme != Uri.UriSchemeHttps))
            {
                throw new InvalidOperationException("Cannot use internal http functions with relative urls or with other schema than http and https: " + absoluteUri);
            }

            // CheckHostName accepts many forms, but underscores are rejected separately so the
            // error message stays accurate. For example "my_host.local" fails here before any
            // network access.
            if (Uri.CheckHostName(absoluteUri.Host) == UriHostNameType.Unknown || absoluteUri.Host.ContainsOrdinal("_"))
            {
                var message = string.Format("{0}({1}).The host '{2}' contains illegal characters.", nameof(CreateDefault), absoluteUri, absoluteUri.Host);
                Log.Error(message);
                throw new WebException("The host '{0}' contains illegal characters. Only 'a-z', 'A-Z', '0-9', '-' and '.' are allowed in a hostname.".FormatInvariant(absoluteUri.Host));
            }

            var httpWebRequest = WebRequest.CreateHttp(absoluteUri);

            // For error tracing: Add a unique request id http header.
            if (HttpClient.IsHttpTraceEnabled)
            {
                // The "N" format gives 32 hex digits with no hyphens; the value is only used to
                // correlate trace logs.
                var tracingRequestId = Guid.NewGuid().ToString("N");
                httpWebRequest.Headers.Add(EltenoReqIdHeaderName, tracingRequestId);
                Log.Debug(string.Format("{0}({1}): Creating request Id {2}, Timeout {3}, KeepAlive {4}, Cache policy {5}, automatic decompression {6}.", nameof(CreateDefault), absoluteUri, tracingRequestId, HttpSettings.TimeoutMs, HttpSettings.KeepAlive, HttpSettings.CachePolicy, HttpSettings.HttpDecodingEnabled));
            }
            else if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format("Creating request to '{0}'.", absoluteUri));
            }

            httpWebRequest.UserAgent = userAgentText;
            httpWebRequest.Timeout = HttpSettings.TimeoutMs;
            httpWebRequest.ReadWriteTimeout = HttpSettings.TimeoutMs;
            httpWebRequest.KeepAlive = HttpSettings.KeepAlive;
            // The cast assumes HttpSettings.CachePolicy holds a RequestCachePolicy; any other type
            // throws InvalidCastException here.
            httpWebRequest.CachePolicy = (System.Net.Cache.RequestCachePolicy)HttpSettings.CachePolicy;
            if (HttpSettings.HttpDecodingEnabled)
            {
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            // This is a ServicePoint setting, so it changes every connection to this host, not
            // only this request. It avoids the extra round trip of waiting for a 100-Continue
            // response before the body is sent.
            httpWebRequest.ServicePoint.Expect100Continue = false;

            // Every HTTP request gets the shared validation callback. The manifest download path
            // wraps it to record the result.
            httpWebRequest.ServerCertificateValidationCallback = HttpClient.Instance.RemoteCertificateValidationCallback;

            return httpWebRequest;
        }

        /// <summary>
        /// Creates a request with a specific proxy.
        /// </summary>
        /// <param name="absoluteUri">the absolute URI (path) to create the request with.</param>
        /// <returns>A created and initialized web request.</returns>
        public static HttpWebRequest CreateWithProxy(Uri absoluteUri)
        {
            var request = CreateDefault(absoluteUri);
            // DefaultWebProxy is shared by the whole process, so setting Credentials on it below
            // affects every request that uses the default proxy, not just this one.
            request.Proxy = WebRequest.DefaultWebProxy;
            if (HttpClient.Instance.Settings.ProxyCredentials != null)
            {
                if (HttpClient.IsHttpTraceEnabled)
                {
                    Log.Debug(string.Format("{0}({1}): Appending proxy credentials to {2}.", nameof(CreateWithProxy), absoluteUri, request.Proxy));
                }

                // Issue InitiateSend failed code -2147467259 WSAECONNRESET (request send failed / ConnectionClosed: The network connection was closed).
                // "If PreAuthenticate is true and Credentials is a CredentialCache, the current HttpWebRequest tries to preauthenticate the request with the Basic authentication scheme."
                request.PreAuthenticate = true;
                // Explicit proxy credentials take precedence: the method returns here and skips
                // the default-credential handling below. Without a default proxy there is nothing
                // to set them on.
                if (request.Proxy != null)
                {
                    request.Proxy.Credentials = HttpClient.Instance.Settings.ProxyCredentials;
                }
                return request;
            }

            // The cast gives null when the default proxy is not a WebProxy, for example the system
            // proxy wrapper. In that case only the Credentials assignment below takes effect.
            var webProxy = request.Proxy as WebProxy;

            // This property is not defined on all IE Proxy configurations, so for example user=johndoe added to proxy through IE the connection succeeds but when the option is enabled it fails. Only on http though, https must thus be configuration through internet options.
            if (request.Proxy != null && (HttpClient.Instance.Settings.ProxyAuthenticationSchemes == AuthenticationSchemes.Negotiate ||
                HttpClient.Instance.Settings.ProxyAuthenticationSchemes == AuthenticationSchemes.Ntlm ||
                (webProxy != null && webProxy.UseDefaultCredentials)))
            {
                request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                if (webProxy != null)
                {
                    webProxy.UseDefaultCredentials = true;
                    if (HttpClient.IsHttpTraceEnabled)
                    {
                        Log.Debug(string.Format("{0}({1}): Appending default proxy credentials to {2}.", nameof(CreateWithProxy), absoluteUri, webProxy));
                    }
                }
                else
                {
                    if (HttpClient.IsHttpTraceEnabled)
                    {
                        Log.Debug(string.Format("{0}({1}): Cannot set UseDefaultCredentials on proxy object {2}, not correct type.", nameof(CreateWithProxy), absoluteUri, request.Proxy));
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Create a request to a specific url, adding Windows default credentials if allowed according to setting.
        /// </summary>
        /// <seealso cref="CreateWithProxy(Uri)"/>
        /// <param name="absoluteUri">the target of the request.</param>
        public static HttpWebRequest CreateWithProxyAndDefaultWindowsCredentialsIfAllowed(Uri absoluteUri)
        {
            var request = CreateWithProxy(absoluteUri);

            if (hostsToAddDefaultWindowsCredentialsTo.IsAllowed(absoluteUri))
            {
                // Windows credentials go only to hosts in the allow list, or to every host when
                // the all-domains policy is on. This keeps the user's network credentials away
                // from other servers.
                request.UseDefaultCredentials = true;
                request.Credentials = CredentialCache.DefaultNetworkCredentials;
                if (HttpClient.IsHttpTraceEnabled)
                {
                    Log.Debug(string.Format("{0}({1}): Adding Windows default credentials.", nameof(CreateWithProxyAndDefaultWindowsCredentialsIfAllowed), absoluteUri));
                }
            }

            return request;
        }

        /// <summary>
        /// Create a request with client credentials to a specific url.
        /// </summary>
        public static HttpWebRequest CreateWithProxyAndEltenoServerCertificate(Uri absoluteUri)
        {
            var request = CreateWithProxy(absoluteUri);

            X509Certificate2 clientAuthenticationCertificate;
            // A certificate is attached only when the settings return one for this URI. Otherwise
            // the request goes out without client authentication and nothing is reported.
            if (HttpClient.Instance.Settings.TryGetClientCertificate(absoluteUri, out clientAuthenticationCertificate))
            {
                if (HttpClient.IsHttpTraceEnabled)
                {
                    Log.Debug(string.Format("{0}({1}): Adding client certificate {2}.", nameof(CreateWithProxyAndEltenoServerCertificate), absoluteUri, X509CertificateInformation.GetCertificateDebugInformation(clientAuthenticationCertificate)));
                }

                request.ClientCertificates.Add(clientAuthenticationCertificate);
            }

            return request;
        }

        /// <summary>
        /// Creates a request to access a specific Elteno Server principal session ad hoc, i.e. uses login if no existing session ticket.
        /// Throws web exception if a request failure.
        /// </summary>
        /// <param name="absoluteUri">the absolute URI (path) to create the request with.</param>
        /// <param name="serverInformation">the server information associated with the request.</param>
        /// <param name="principal">the principal that authorizes to access the content requested.</param>
        /// <returns>A created and initialized web request.</returns>
        public static HttpWebRequest CreateOnSpecificEltenoServer(Uri absoluteUri, ServerInformation serverInformation, EltenoPrincipal principal)
        {
            if (HttpClient.IsHttpTraceEnabled)
            {
                // Logging runs before the argument checks, so it uses null-conditional access to
                // cope with a null principal.
                Log.Debug(string.Format("{0}({1}, {2}).", nameof(CreateOnSpecificEltenoServer), absoluteUri, principal?.Identity?.Name));
            }

            Robustness.ValidateArgumentNotNull(nameof(principal), principal);
            Robustness.ValidateArgumentNotNull(nameof(serverInformation), serverInformation);

            var request = CreateWithProxyAndEltenoServerCertificate(absoluteUri);

            // The principal's language header is sent on every server request, so responses come
            // back in that principal's language.
            request.Headers.Add(HttpRequestHeader.AcceptLanguage, principal.HttpAcceptLanguageHeader);

            // Authentication is configured before cookies are applied, so whatever the
            // authenticator sets on the request is in place when the cookie context adds its
            // cookies.
            serverInformation.Authenticator.ConfigureWebRequest(request, principal);

            principal.CookieContext.ApplyCookiesToEltenoServerRequest(request);

            var context = HttpOperationContext.Current;
            context?.SetContextHttpHeader(request);

            return request;
        }

        /// <summary>
        /// Configures a soap request according to the normal Elteno standard for such requests.
        /// </summary>
        /// <param name="requestMessage">the parsable request object.</param>
        /// <param name="request">a configured request message.</param>
        /// <param name="cookieManager">The cookie manager.</param>
        /// <param name="absoluteUri">the absolute URI (path) to create the request with.</param>
        /// <param name="serverInformation">the server information associated with the request.</param>
        /// <param name="principal">the principal that authorizes to access the content requested.</param>
        public static void ConfigureSoapRequest(Message requestMessage, HttpRequestMessageProperty request, IHttpCookieContainerManager cookieManager, Uri absoluteUri, ServerInformation serverInformation, EltenoPrincipal principal)
        {
            if (HttpClient.IsHttpTraceEnabled)
            {
                Log.Debug(string.Format("{0}({1}, {2}).", nameof(ConfigureSoapRequest), absoluteUri, principal?.Identity?.Name));
            }

            Robustness.ValidateArgumentNotNull(nameof(requestMessage), requestMessage);
            Robustness.ValidateArgumentNotNull(nameof(request), request);
            Robustness.ValidateArgumentNotNull(nameof(absoluteUri), absoluteUri);
            Robustness.ValidateArgumentNotNull(nameof(serverInformation), serverInformation);
            Robustness.ValidateArgumentNotNull(nameof(principal), principal);

            // The User-Agent is set before the authenticator runs, so the authenticator can still
            // replace it. userAgentText stays null until Init has been called.
            request.Headers[HttpRequestHeader.UserAgent] = userAgentText;

            serverInformation.Authenticator.ConfigureSoapRequest(requestMessage, request, absoluteUri, principal);

            // The cookies depend on absoluteUri, so the URI passed must be the one the SOAP
            // message is actually sent to.
            principal.CookieContext.ApplyCookiesToHttpRequestMessageProperty(request, cookieManager, absoluteUri);

            var context = HttpOperationContext.Current;
            // The context header is added last, only when an operation context exists on this
            // call.
            context?.SetContextHttpHeader(request, absoluteUri);
        }

        /// <summary>
        /// Creates a request specific to a principal session that can access all Elteno Servers.
        /// Requires that the user already logged on to the a server.
        /// </summary>
        /// <seealso cref="EltenoPrincipal.ConnectedToServer"/>
        /// <param name="relativeUri">the relative URI (path) to create the request with.</param>
        /// <param name="server">the server which translation &amp; load balancing to apply to the request.</param>
        /// <param name="principal">the principal that authorizes to access the content requested.</param>
        /// <returns>A created and initialized web request.</returns>
        public static HttpWebRequest CreateOnAnyEltenoServer(Uri relativeUri, ServerInformation server, EltenoPrincipal principal)
        {
            Robustness.ValidateArgumentNotNull(nameof(relativeUri), relativeUri);
            Robustness.ValidateArgumentNotNull(nameof(server), server);
            Robustness.ValidateArgumentNotNull(nameof(principal), principal);

            if (HttpClient.IsHttpTraceEnabled)
            {
                // This reads principal.Identity.Name without null checks, so it throws if Identity
                // is null while tracing is on.
                Log.Debug(string.Format("{0}: {1}/{2} as {3}).", nameof(CreateOnAnyEltenoServer), server.BaseUri, relativeUri, principal.Identity.Name));
            }

            // The relative path is mapped to a concrete server URI here, so each call, and
            // therefore each retry, can reach a different server.
            return CreateOnSpecificEltenoServer(server.TranslateAndLoadBalanceUri(relativeUri), server, principal);
        }

        /// <summary>
        /// Manipulates the web read write timeout in order to provide a longer timeout that what Http supports.
        /// To be used primarily with the soap requests.
        /// Use with care. Only use if it is verified that the recepient is not storing a lot of resources server side such that bounching
        /// the timeout may fill up the OS tcp ports (65535 max).
        /// </summary>
        public static HttpWebRequest ApplyTimeOut(HttpWebRequest request, TimeSpan timeout)
        {
            if (HttpClient.IsHttpTraceEnabled)
            {
                Log.Debug(string.Format("Add timeout {0} to request.", timeout));
            }

            // ReadWriteTimeout not implemented on .net core.
            request.Timeout = (int)timeout.TotalMilliseconds;
            request.ReadWriteTimeout = (int)timeout.TotalMilliseconds;
            return request;
        }

        /// <summary>
        /// Executes a request.
        /// </summary>
        public static HttpWebResponse ExecuteRequestOnEltenoServerWithoutRetry(Func<HttpWebRequest> requestCreator)
        {
            if (HttpClient.IsHttpTraceEnabled)
            {
                Log.Debug(string.Format("{0}().", nameof(ExecuteRequestOnEltenoServerWithoutRetry)));
            }

            Robustness.ValidateArgumentNotNull(nameof(requestCreator), requestCreator);
            HttpWebRequest request = null;
            try
            {
                request = requestCreator.Invoke();
                Robustness.ValidateNotNull(request);
                var response = (HttpWebResponse)request.GetResponse();
                // Load-balancing information is read from the response before it is handed back,
                // because the caller may dispose the response right away.
                Servers.UpdateLoadBalancingInformation(response); // Force load balancing information update. (All other can be without since it comes as responses to the web requests.)
                return response;
            }
            catch (WebException exception)
            {
                // If requestCreator threw a WebException, the request is still null and the update
                // receives a null URI.
                Servers.UpdateLoadBalancingInformation(exception, request?.RequestUri); // Also on involvement in the exception force update.
                HttpClient.LogHttpWarningException(nameof(ExecuteRequestOnEltenoServerWithoutRetry), "Failed to make request.", exception, request, false);
                throw;
            }
        }
        /// <summary>
        /// Creates and executes a Elteno Server specific request.
        /// </summary>
        /// <param name="absoluteUri">the absolute URI (path) to create the request with.</param>
        /// <param name="principal">the principal that authorizes to access the content requested.</param>
        /// <param name="server">the server which translation &amp; load balancing to apply to the request.</param>
        /// <param name="requestApply">an optional function that takes a web request and applies / configures or makes use of it right before each execution is made.</param>
        /// <param name="retryOptions">a collection of options, if null not options.</param>
        /// <returns>A created and initialized web request.</returns>
        public static HttpWebResponse ExecuteRequestOnSpecificEltenoServerWithRetry(Uri absoluteUri, EltenoPrincipal principal, ServerInformation server, Action<HttpWebRequest> requestApply, RetryOptions retryOptions = null)
        {
            return ExecuteEltenoServerRequestWithRetry(principal, server, () =>
            {
                var request = CreateOnSpecificEltenoServer(absoluteUri, server, principal);
                requestApply?.Invoke(request);
                return request;
            }, retryOptions);
        }

        /// <summary>
        /// Creates and executes a Elteno Server specific request.
        /// </summary>
        /// <param name="relativeUri">the relative URI (path) to create the request with.</param>
        /// <param name="principal">the principal that authorizes to access the content requested.</param>
        /// <param name="server">the server which translation &amp; load balancing to apply to the request.</param>
        /// <param name="requestApply">an optional function that takes a web request and applies / configures or makes use of it right before each execution is made.</param>
        /// <param name="retryOptions">a collection of options, if null not options.</param>
        /// <returns>A created and initialized web request.</returns>
        public static HttpWebResponse ExecuteRequestOnAnyEltenoServerWithRetry(Uri relativeUri, EltenoPrincipal principal, ServerInformation server, Action<HttpWebRequest> requestApply = null, RetryOptions retryOptions = null)
        {
            return ExecuteEltenoServerRequestWithRetry(principal, server, () =>
            {
                var request = CreateOnAnyEltenoServer(relativeUri, server, principal);
                requestApply?.Invoke(request);
                return request;
            }, retryOptions);
        }

        /// <summary>
        /// Executes a web request to a Elteno Server with retry handling such as instructed by the request options.
        /// </summary>
        public static HttpWebResponse ExecuteEltenoServerRequestWithRetry(EltenoPrincipal principal, ServerInformation server, Func<HttpWebRequest> requestCreator, RetryOptions retryOptions = null)
        {
            Robustness.ValidateArgumentNotNull(nameof(principal), principal);
            Robustness.ValidateArgumentNotNull(nameof(server), server);
            Robustness.ValidateArgumentNotNull(nameof(requestCreator), requestCreator);

            // The retry context is disposed on every exit path, including success and the final
            // rethrow.
            using (var context = new ServerRetryContext(principal, retryOptions))
            {
                HttpWebRequest request = null;
                while (true)
                {
                    try
                    {
                        // Cleared so that a failure in BeforeRequest or the creator is not
                        // attributed to the previous attempt's request when logging or updating
                        // load balancing.
                        request = null;
                        // BeforeRequest runs before the request is created, so any state it
                        // prepares for the principal or server is in place before the creator
                        // reads it.
                        context.BeforeRequest();
                        request = requestCreator.Invoke();
                        if (HttpClient.IsHttpTraceEnabled)
                        {
                            Log.Debug(string.Format("{0}: GetResponse({1}).", nameof(ExecuteEltenoServerRequestWithRetry), request.RequestUri));
                        }

                        var response = (HttpWebResponse)request.GetResponse();

                        if (Log.IsDebugEnabled)
                        {
                            // Set-Cookie headers are logged only when debug logging is on; they
                            // are not applied to the principal here.
                            CookieContext.LogSetCookieHeader(response, principal);
                        }
                        Servers.UpdateLoadBalancingInformation(response);
                        if (HttpClient.IsHttpTraceEnabled)
                        {
                            Log.Debug(string.Format("{0}({1}): OK.", nameof(ExecuteEltenoServerRequestWithRetry), response.ResponseUri));
                        }
                        return response;
                    }
                    catch (Exception e)
                    {
                        var exception = e as WebException;
                        if (exception != null)
                        {
                            // Load-balancing state is also updated from the failed response,
                            // before deciding whether to retry, so that a retry that translates
                            // its URI again can be sent to another server.
                            Servers.UpdateLoadBalancingInformation(exception, request?.RequestUri);
                        }

                        // Any exception type can be retried here, not only WebException. The
                        // decision rests entirely with ServerRetryContext.
                        if (!context.ShouldRetry(Wrapped(request), AsHttpClientException(e, request)))
                        {
                            HttpClient.LogHttpWarningException(nameof(ExecuteEltenoServerRequestWithRetry), "Failed to make request, giving up.", e, request, false);
                            throw;
                        }

                        Log.Debug(string.Format("{0}: Waiting to retry request to {1}...", nameof(ExecuteEltenoServerRequestWithRetry), request?.RequestUri));
                        context.WaitBeforeNextRetry(Wrapped(request));
                    }
                }
            }
        }

        /// <summary>
        /// Executes a web request to a non-Elteno Server with retry handling such as instructed by the request options.
        /// </summary>
        public static HttpWebResponse ExecuteNonEltenoServerRequestWithRetry(Uri absoluteUri, Action<HttpWebRequest> requestAction = null, RetryOptions retryOptions = null)
        {
            // The request is built inside the lambda so that each retry gets a new HttpWebRequest;
            // an HttpWebRequest cannot be sent twice.
            return ExecuteNonEltenoServerRequestWithRetry(() =>
            {
                var request = CreateWithProxyAndDefaultWindowsCredentialsIfAllowed(absoluteUri);
                requestAction?.Invoke(request);
                return request;
            }, retryOptions);
        }

        /// <summary>
        /// Executes a web request to a non-Elteno Server with retry handling such as instructed by the request options.
        /// </summary>
        public static HttpWebResponse ExecuteNonEltenoServerRequestWithRetry(Func<HttpWebRequest> requestCreator, RetryOptions retryOptions = null)
        {
            // Unlike the server variant, this context is not disposed and has no BeforeRequest
            // step. All retry limits and waits come from HttpRetryContext and the options given;
            // null options are passed straight through.
            var context = new HttpRetryContext(retryOptions);
            HttpWebRequest request = null;
            while (true)
            {
                try
                {
                    request = null;
                    request = requestCreator.Invoke();
                    if (HttpClient.IsHttpTraceEnabled)
                    {
                        Log.Debug(string.Format("{0}: GetResponse({1}).", nameof(ExecuteNonEltenoServerRequestWithRetry), request.RequestUri));
                    }

                    var response = (HttpWebResponse)request.GetResponse();
                    if (HttpClient.IsHttpTraceEnabled)
                    {
                        Log.Debug(string.Format("{0}({1}): OK.", nameof(ExecuteNonEltenoServerRequestWithRetry), response.ResponseUri));
                    }

                    return response;
                }
                catch (Exception e)
                {
                    // The request is reset to null before each attempt. If the creator throws,
                    // ShouldRetry receives null, and the log line below prints an empty URI.
                    if (!context.ShouldRetry(Wrapped(request), AsHttpClientException(e, request)))
                    {
                        HttpClient.LogHttpWarningException(nameof(ExecuteNonEltenoServerRequestWithRetry), "Failed to make request, giving up.", e, request, false);
                        throw;
                    }
                    Log.Debug(string.Format("{0}: Waiting to retry request to {1}...", nameof(ExecuteNonEltenoServerRequestWithRetry), request?.RequestUri));
                    context.WaitBeforeNextRetry(Wrapped(request));
                }
            }
        }

        /// <summary>
        /// Executes a http request and gets the response.
        /// </summary>
        /// <param name="requestTimeout">use a number above the net.tcp binding timeout to shorten the propagation of a timeout to the server session.</param>
        /// <param name="absoluteUri">the target of the http request.</param>
        /// <param name="requestAction">an optional function that takes a web request and applies / configures or makes use of it right before each execution is made.</param>
        /// <returns>the web response from the server, usually containing the retrieved html page.</returns>
        public static HttpWebResponse ExecuteNonEltenoServerRequestWithoutRetry(TimeSpan requestTimeout, Uri absoluteUri, Action<HttpWebRequest> requestAction = null)
        {
            return ExecuteNonEltenoServerRequestWithRetry(() =>
            {
                var request = CreateWithProxyAndDefaultWindowsCredentialsIfAllowed(absoluteUri);
                // The timeout is applied before the caller's action, so requestAction can still
                // override it.
                request = ApplyTimeOut(request, requestTimeout);
                requestAction?.Invoke(request);
                return request;
            }, new RetryOptions { MaxNoOfRetry = 1 });
        }

        /// <summary>
        /// Executes a http request and gets the response.
        /// </summary>
        /// <param name="requestTimeout">use a number above the net.tcp binding timeout to shorten the propagation of a timeout to the server session.</param>
        /// <param name="requestCreator">a method creating the request; request modifications can be made as well.</param>
        /// <returns>the web response from the server, usually containing the retrieved html page.</returns>
        public static HttpWebResponse ExecuteNonEltenoServerRequestWithoutRetry(TimeSpan requestTimeout, Func<HttpWebRequest> requestCreator)
        {
            // The factory runs again on every attempt, so the timeout is reapplied to each fresh
            // request. MaxNoOfRetry = 1 is passed even though the method name says no retry; how
            // many attempts that allows depends on HttpRetryContext.
            return ExecuteNonEltenoServerRequestWithRetry(() => ApplyTimeOut(requestCreator(), requestTimeout), new RetryOptions { MaxNoOfRetry = 1 });
        }

        /// <summary>
        /// Executes an http request and gets the response for a manifest download, interactive clients are prompted for a client selection certificate.
        /// </summary>
        /// <param name="absoluteUri">the target of the http request.</param>
        /// <returns>the web response from the server, usually containing the retrieved html page.</returns>
        internal static HttpWebResponse ExecuteEltenoManifestRequestWithPromptForClientCertificate(Uri absoluteUri)
        {
            if (HttpClient.IsHttpTraceEnabled)
            {
                Log.Debug(string.Format("Manifest download '{0}'.", absoluteUri));
            }

            // Manifest downloads may show a certificate prompt, so non-interactive clients are
            // rejected up front instead of blocking on a prompt nobody can answer.
            Robustness.Validate(HttpClient.Instance.Settings.IsInteractiveClient, "Cannot prompt in non interactive client " + HttpClient.Instance.Settings.ClientType);

            while (true)
            {
                // This is reset on every pass of the outer loop, so a timeout is only retried when
                // the certificate was accepted during that same attempt.
                var promptedOkForCertificateWarning = false; // The request may time out, but usually the prompt is resolved before the timeout. Regard it as intact if prompted.
                HttpWebRequest request = null;
                try
                {
                    return ExecuteNonEltenoServerRequestWithRetry(() =>
                    {
                        request = CreateWithProxyAndEltenoServerCertificate(absoluteUri);
                        request = ApplyTimeOut(request, HttpSettings.ManifestDownloadTimeout);

                        // The global validation callback set in CreateDefault is wrapped so that
                        // its result can also be recorded for the timeout decision below.
                        request.ServerCertificateValidationCallback = (object sender, X509Certificate certificateToValidate, X509Chain chain, SslPolicyErrors errors) =>
                        {
                            var accepted = HttpClient.Instance.RemoteCertificateValidationCallback(sender, certificateToValidate, chain, errors);
                            promptedOkForCertificateWarning = accepted && errors != SslPolicyErrors.None;
                            return accepted;
                        };

                        return request;
                    }, new RetryOptions { MaxNoOfRetry = 1 });
                }
                catch (WebException webex)
                {
                    if (HttpRetryContext.CheckAndPromptForClientCertificateAuthenticationError(absoluteUri, AsHttpClientException(webex, request)))
                    {
                        // The prompt resolved a client certificate error, so the whole request is
                        // rebuilt. CreateWithProxyAndEltenoServerCertificate then picks up
                        // whatever certificate the settings now return. This loop has no upper
                        // bound on these retries.
                        continue;
                    }

                    // The non-short-circuit '&' evaluates both sides, but the outcome is the same
                    // as '&&'. The retry happens only when the timeout came after the certificate
                    // callback had accepted a server certificate that had policy errors.
                    if (webex.Status == WebExceptionStatus.Timeout & promptedOkForCertificateWarning)
                    {
                        // Manifest download sequence is anyway used for download manager allowing slow downloads, that there
                        // is no file available until after the download, does not mean that downloads cannot continue for a long.
                        // Since it then times out the download will be retried within the registry retry setting
                        // - but the client authentication certificate prompt won't fire again in retry mode.
                        Log.Info("Retry for request timeout since was prompted for certificate error.");
                        continue;
                    }

                    HttpClient.LogHttpWarningException(nameof(ExecuteEltenoManifestRequestWithPromptForClientCertificate), $"No retry on manifest request error {webex.HResult}/{webex.Status}.", webex, request, false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Executes a http request as asynchronous request until finished without a retry if failure.
        /// </summary>
        /// <param name="uri">the target of the http request.</param>
        /// <param name="resultHandler">a method to evaluate the request result.</param>
        /// <returns>true if successfully executed.</returns>
        internal static bool TryDownloadBytesAsyncWithProxyAndNoRetry(Uri uri, Action<byte[]> resultHandler)
        {
            Robustness.ValidateArgumentNotNull(nameof(uri), uri);
            Robustness.Validate(uri.IsWellFormedOriginalString(), "Not a well formed Url");

            if (Log.IsDebugEnabled)
            {
                Log.Debug(string.Format("Download bytes from {0}.", uri));
            }

            // CreateWithProxy is used as the request factory, so each request WebClient issues
            // gets the standard defaults and proxy credentials, but no client certificate and no
            // Windows credentials.
            using (var client = new EltenoWebClient(CreateWithProxy))
            {
                // The completion handler runs on another thread after DownloadDataAsync returns.
                // The value returned below is therefore read before the handler has run and is
                // normally still true. Empty or cancelled downloads never set it to false.
                bool success = true;
                client.DownloadDataCompleted += (sender, args) =>
                {
                    if (args.Cancelled)
                    {
                        return;
                    }

                    if (args.Error != null)
                    {
                        Log.Error("Failed to download bytes.", args.Error);
                        success = false;
                        return;
                    }

                    byte[] result = args.Result;
                    if (result == null || result.Length == 0)
                    {
                        Log.Error("Received no bytes.");
                        return;
                    }

                    resultHandler(result);
                };

                try
                {
                    // DownloadDataAsync only starts the download. The using block then disposes
                    // the client while the transfer may still be running.
                    client.DownloadDataAsync(uri);
                    return success;
                }
                catch (WebException e)
                {
                    Log.Error("Download failed.", e);
                }

                return false;
            }
        }

        /// <summary>
        /// Tries to find the request id added if the HTTP trace setting is enabled, null otherwise.
        /// </summary>
        [SuppressMessage("ReSharper", "MemberCanBePrivate.Global", Justification = "To be used when debugging custom HTTP messaging.")]
        [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "To be used when debugging.")]
        internal static string TryGetRequestId(HttpWebRequest request)
        {
            // Returns null when tracing was off at creation, because the header is added only
            // while tracing is enabled.
            return request?.Headers[EltenoReqIdHeaderName];
        }

        /// <summary>
        /// The request as the retry contexts take it, or null.
        /// </summary>
        private static EltenoHttpRequest Wrapped(HttpWebRequest request)
        {
            return request == null ? null : EltenoHttpRequest.Wrap(request);
        }

        /// <summary>
        /// The failure as the retry contexts take it: a <see cref="WebException"/> with its status
        /// and response, any other exception as an unknown error.
        /// </summary>
        private static EltenoHttpClientException AsHttpClientException(Exception exception, HttpWebRequest request)
        {
            if (exception is EltenoHttpClientException httpException)
            {
                return httpException;
            }

            if (exception is WebException webException)
            {
                return EltenoHttpClientException.Create(webException, request?.RequestUri, TryGetRequestId(request));
            }

            return new EltenoHttpClientException(exception.Message, WebExceptionStatus.UnknownError, request?.RequestUri, TryGetRequestId(request), exception);
        }

        /// <summary>
        /// A web client that supports access to http requests from WCF services.
        /// </summary>
        private class EltenoWebClient : WebClient
        {
            private readonly Func<Uri, HttpWebRequest> requestCreator;

            public EltenoWebClient(Func<Uri, HttpWebRequest> requestCreator)
            {
                this.requestCreator = requestCreator;
            }

            /// <summary>
            /// Every request goes through the supplied factory instead of WebClient's own creation,
            /// so the HttpWebRequest defaults apply. The factory must return a non-null request for
            /// the address.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                return requestCreator(address);
            }
        }

        /// <summary>
        /// This data structure class is responsible for determining which hosts shall be subject to automatic authentication
        /// at logon/download time. Format on disk is with space or , or ; between hosts foo.example.com *.Example.com (case insensitive).
        /// </summary>
        private class HostsToAddWindowsAuthenticationTo
        {
            /// <summary>
            /// Entries are kept upper-cased, so duplicates that differ only in case collapse into
            /// one.
            /// </summary>
            private readonly Set<string> serversToPreAuthenticate = new Set<string>();

            private readonly bool alwaysAllowOnAllDomains;

            private HostsToAddWindowsAuthenticationTo(bool alwaysAllowOnAllDomains)
            {
                this.alwaysAllowOnAllDomains = alwaysAllowOnAllDomains;
            }

            /// <summary>
            /// Creates a default instance which will always intentionally consider local security domain as trusted if the settings indicate this.
            /// </summary>
            public static HostsToAddWindowsAuthenticationTo Create()
            {
                var servicesSettings = ServicesSettings.Instance;
                Robustness.ValidateArgumentNotNullAfterContractBlock(nameof(ServicesSettings), servicesSettings);

                var instance = new HostsToAddWindowsAuthenticationTo(servicesSettings.Authentication.AllowAutomaticLogonPolicyForWindowsCredentialsOnAllDomains);

                // Automatically allow for pre authentication to the computers in the local security domain.
                if (Elteno.Dxp.Internal.Properties.Settings.Default.TrustLocalDomainForSecuritySensitiveData)
                {
                    // The local domain is added before the configured hosts. The set ignores order
                    // for matching, so this only affects the order of the debug log lines.
                    var localDomains = Network.GetMachineDomains();
                    if (localDomains.Length > 0)
                    {
                        // Only the first domain returned is trusted, as a wildcard suffix entry.
                        // Further domains are ignored.
                        instance.Add("*." + localDomains[0]);
                    }
                }

                foreach (var host in servicesSettings.Authentication.HostsToAuthenticate)
                {
                    instance.Add(host);
                }

                return instance;
            }

            private void Add(string hostname)
            {
                // Null or empty entries are skipped. This also guarantees that every stored entry
                // has at least one character, so host[0] in IsAllowed never goes out of range.
                if (string.IsNullOrEmpty(hostname))
                {
                    return;
                }
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Adding server to add Windows authentication on: " + hostname);
                }
                serversToPreAuthenticate.Add(hostname.ToUpperInvariant());
            }

            public bool IsAllowed(Uri requestUri)
            {
                Robustness.ValidateArgumentNotNull(nameof(requestUri), requestUri);
                // Entries were stored upper-cased by Add, so upper-casing the request host gives a
                // case-insensitive match using ordinal comparison.
                var hostToCheck = requestUri.Host.ToUpperInvariant();
                return this.alwaysAllowOnAllDomains || serversToPreAuthenticate.Any(host =>
                {
                    // A leading '*' makes the entry a suffix match. After trimming,
                    // "*.EXAMPLE.COM" becomes ".EXAMPLE.COM", which matches "A.EXAMPLE.COM" but
                    // not "EXAMPLE.COM" itself. A bare "*" trims to "", and every host ends with
                    // "", so it matches all hosts.
                    if (host[0] == '*')
                    {
                        host = host.TrimStart('*');
                        return hostToCheck.Equals(host, StringComparison.Ordinal) || hostToCheck.EndsWith(host, StringComparison.Ordinal);
                    }
                    return hostToCheck.Equals(host, StringComparison.Ordinal);
                });
            }
        }
    }
}
