using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;

using log4net;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services.Http;

/// <summary>
/// A simple wrapper around a cookie to be able to lock it before usage.
/// </summary>
internal class CookieContext
{
    #region Private fields and constants

    internal const string ServerSessionCookieName = "JSESSIONID";

    private const string XsrfTokenCookieName = "XSRF-TOKEN";

    private const string XsrfTokenHeaderName = "X-XSRF-TOKEN";

    private readonly CookieContainer cookieContainer = new();

    private static readonly ILog Log = LogManager.GetLogger(typeof(CookieContext));

    #endregion

    #region Constructors

    public CookieContext() { }

    #endregion

    #region Internal, protected and private Methods

    /// <summary>
    /// Always assumes that this is a request to a server NOT offering the Elteno Server API.
    /// Pick any cookies that belong to this request and add it to the request.<br />
    /// Do not set header X-XSRF-TOKEN according to Apache Shiro security framework.
    /// That shall be done even if this isn't a request to a Elteno Server but stick to the current behavior for now.
    /// </summary>
    /// <param name="request">Where to add parameters.</param>
    public void ApplyCookiesToNonEltenoServerRequest(EltenoHttpRequest request)
    {
        Robustness.ValidateArgumentNotNull(nameof(request), request);
        request.ApplyCookies(cookieContainer);
    }

    /// <summary>
    /// Expires all cookies assosiated with the specified URL.
    /// </summary>
    /// <param name="uri">The URI whose cookies expire.</param>
    public void ExpireCookies(Uri uri)
    {
        // Setting Expired changes the cookies held in the container, so later requests to this URL
        // no longer send them.
        foreach (Cookie cookie in GetCookiesForUrl(uri))
        {
            cookie.Expired = true;
        }
    }

    public string GetLogString()
    {
        CookieCollection cookieCollection = GetAllCookies();
        return GetCookiesLogString(cookieCollection);
    }

    public string GetLogString(Uri requestUri)
    {
        CookieCollection cookieCollection = GetCookiesForUrl(requestUri);

        return GetCookiesLogString(cookieCollection);
    }

    /// <summary>
    /// Logs the Set-Cookie header of the response.
    /// </summary>
    /// <param name="response">Response.</param>
    /// <param name="principal">The principal instance.</param>
    public static void LogSetCookieHeader(EltenoHttpResponse response, EltenoPrincipal principal)
    {
        Robustness.ValidateArgumentNotNull(nameof(response), response);
        Robustness.ValidateArgumentNotNull(nameof(principal), principal);
        var headerValue = response.GetHeaderValue(HttpResponseHeader.SetCookie);
        LogSetCookieHeader(headerValue, response.Request.Uri, principal);
    }

    public void ApplyToEltenoServerRequest(EltenoHttpRequest request, Uri requestUri)
    {
        Robustness.ValidateArgumentNotNull(nameof(request), request);
        Robustness.ValidateArgumentNotNull(nameof(requestUri), requestUri);

        // Cookies are applied before the XSRF lookup, but the header is set only if the container
        // already holds a matching cookie.
        request.ApplyCookies(cookieContainer);

        if (EltenoHttpClient.IsHttpTraceEnabled)
        {
            Log.Debug($"Adding principals cookies request to url '{requestUri}': '{GetLogString()}'.");
        }

        //// SetHeader X-XSRF-TOKEN to allow calls after a security token validation.
        Cookie xsrfTokenCookie = GetCookiesForUrl(requestUri)[XsrfTokenCookieName];
        if (xsrfTokenCookie != null)
        {
            if (EltenoHttpClient.IsHttpTraceEnabled)
            {
                Log.Debug($"Set XSRF header for url '{requestUri}': '{xsrfTokenCookie.Value}.");
            }

            request.SetHeaderValue(XsrfTokenHeaderName, xsrfTokenCookie.Value);
        }
        else
        {
            if (EltenoHttpClient.IsHttpTraceEnabled)
            {
                Log.Debug($"No XSRF cookie for url '{requestUri}'.");
            }
        }
    }

    /// <summary>
    /// Lets a request to an Elteno Server send and receive the principal's cookies, and sets the
    /// X-XSRF-TOKEN header when the principal holds an XSRF cookie for the address.
    /// </summary>
    public void ApplyCookiesToEltenoServerRequest(HttpWebRequest request)
    {
        Robustness.ValidateArgumentNotNull(nameof(request), request);

        request.CookieContainer = cookieContainer;

        Cookie xsrfTokenCookie = GetCookiesForUrl(request.RequestUri)[XsrfTokenCookieName];
        if (xsrfTokenCookie != null)
        {
            request.Headers[XsrfTokenHeaderName] = xsrfTokenCookie.Value;
        }
    }

    /// <summary>
    /// Lets a SOAP request that WCF sends to an Elteno Server carry the principal's cookies: WCF
    /// shares the principal's container when it manages cookies itself, else they go in the
    /// Cookie header. Sets the X-XSRF-TOKEN header when the principal holds an XSRF cookie.
    /// </summary>
    public void ApplyCookiesToHttpRequestMessageProperty(System.ServiceModel.Channels.HttpRequestMessageProperty request, System.ServiceModel.Channels.IHttpCookieContainerManager cookieManager, Uri absoluteUri)
    {
        Robustness.ValidateArgumentNotNull(nameof(request), request);
        Robustness.ValidateArgumentNotNull(nameof(absoluteUri), absoluteUri);

        if (cookieManager != null)
        {
            cookieManager.CookieContainer = cookieContainer;
        }
        else
        {
            string cookieHeader;
            lock (cookieContainer)
            {
                cookieHeader = cookieContainer.GetCookieHeader(absoluteUri);
            }
            if (!string.IsNullOrEmpty(cookieHeader))
            {
                request.Headers[HttpRequestHeader.Cookie] = cookieHeader;
            }
        }

        Cookie xsrfTokenCookie = GetCookiesForUrl(absoluteUri)[XsrfTokenCookieName];
        if (xsrfTokenCookie != null)
        {
            request.Headers[XsrfTokenHeaderName] = xsrfTokenCookie.Value;
        }
    }

    /// <summary>
    /// Logs the Set-Cookie header of a response of the older <see cref="HttpWebRequest"/> path.
    /// </summary>
    public static void LogSetCookieHeader(HttpWebResponse response, EltenoPrincipal principal)
    {
        Robustness.ValidateArgumentNotNull(nameof(response), response);
        Robustness.ValidateArgumentNotNull(nameof(principal), principal);
        LogSetCookieHeader(response.Headers[HttpResponseHeader.SetCookie], response.ResponseUri, principal);
    }

    private CookieCollection GetCookiesForUrl(Uri requestUri)
    {
        // CookieContainer is locked for every read so that reads are serialized with the
        // reflective walk in GetAllCookies.
        lock (cookieContainer)
        {
            return cookieContainer.GetCookies(requestUri);
        }
    }

    /// <summary>
    /// The cookies the principal holds for <paramref name="requestUri"/>.
    /// </summary>
    public CookieCollection GetCookies(Uri requestUri)
    {
        Robustness.ValidateArgumentNotNull(nameof(requestUri), requestUri);
        return GetCookiesForUrl(requestUri);
    }

    /// <summary>
    /// Takes the cookies of a Set-Cookie header (several cookies separated by ',') that
    /// <paramref name="responseUri"/> answered with; a header that cannot be read is logged and skipped.
    /// </summary>
    public void SetCookies(Uri responseUri, string setCookieHeader)
    {
        Robustness.ValidateArgumentNotNull(nameof(responseUri), responseUri);
        if (string.IsNullOrEmpty(setCookieHeader))
        {
            return;
        }

        lock (cookieContainer)
        {
            try
            {
                cookieContainer.SetCookies(responseUri, setCookieHeader);
            }
            catch (CookieException e)
            {
                Log.Warn("Could not read the cookies that " + responseUri + " set.", e);
            }
        }
    }

    internal static string GetCookieLogString(Cookie cookie)
    {
        if (cookie == null)
        {
            return null;
        }

        var sb = new StringBuilder();

        sb.Append(cookie.Name);
        sb.Append('=');
        // The session id is logged only as a hash, so log files never contain a usable session
        // cookie; the match ignores case.
        sb.Append(String.Equals(cookie.Name, ServerSessionCookieName, StringComparison.OrdinalIgnoreCase)
            ? Cryptography.GetHash(cookie.Value)
            : cookie.Value);
        sb.Append(" (");
        sb.Append(cookie.HttpOnly ? "HttpOnly " : String.Empty);
        sb.Append(cookie.Secure ? "Secure " : String.Empty);
        // DateTime.MinValue means the cookie has no expiry set, so nothing is printed for it.
        sb.Append(cookie.Expires == DateTime.MinValue ? String.Empty : $"expire={cookie.Expires}");
        sb.Append(')');

        return sb.ToString();
    }

    private static string GetCookiesLogString(CookieCollection cookieCollection)
    {
        // A null collection gives an empty string rather than null.
        if (cookieCollection == null)
        {
            return String.Empty;
        }

        var items = new Dictionary<string, StringBuilder>();

        foreach (Cookie cookie in cookieCollection)
        {
            if (cookie != null)
            {
                // Cookies are grouped by domain, optional port and path, e.g.
                // "example.org:8080/app: a=1 (); b=2 (Secure )", and the groups are joined with "
                // || ".
                string url = cookie.Domain + (String.IsNullOrEmpty(cookie.Port)
                    ? String.Empty
                    : ":" + cookie.Port) + cookie.Path;
                string cookieStr = GetCookieLogString(cookie);

                StringBuilder cookieSb;
                if (items.TryGetValue(url, out cookieSb))
                {
                    cookieSb.Append("; " + cookieStr);
                }
                else
                {
                    items[url] = new StringBuilder(cookieStr);
                }
            }
        }

        var sb = new StringBuilder();

        foreach (KeyValuePair<string, StringBuilder> pair in items)
        {
            if (sb.Length > 0)
            {
                sb.Append(" || ");
            }

            sb.Append($"{pair.Key}: {pair.Value}");
        }

        return sb.ToString();
    }

    private CookieCollection GetAllCookies()
    {
        var collection = new CookieCollection();
        try
        {
            lock (cookieContainer)
            {
                // Reads the private domain table of CookieContainer through reflection because the
                // container offers no public way to list every cookie; if the field is missing or
                // not a Hashtable, an empty collection is returned.
                if (cookieContainer.GetType().InvokeMember(
                        "m_domainTable",
                        BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField,
                        null,
                        cookieContainer,
                        Array.Empty<object>(),
                        Localization.InvariantCulture) is not Hashtable table)
                {
                    return collection;
                }

                // The container's internal tables are locked as well as the container itself so
                // that the enumeration does not see them change mid-walk.
                lock (table.SyncRoot)
                {
                    foreach (DictionaryEntry entry in table)
                    {
                        object pathList = entry.Value;
                        if (pathList != null)
                        {
                            var list = pathList.GetType().InvokeMember("m_list",
                                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField,
                                    null,
                                    pathList,
                                    Array.Empty<object>(),
                                    Localization.InvariantCulture) as SortedList;

                            if (list != null)
                            {
                                lock (list.SyncRoot)
                                {
                                    foreach (DictionaryEntry e in list)
                                    {
                                        var cookies = e.Value as CookieCollection;
                                        if (cookies != null)
                                        {
                                            collection.Add(cookies);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception exception)
        {
            Log.Debug("Failed to get all cookies. " + exception.Message);
        }

        return collection;
    }

    private static void LogSetCookieHeader(string setCookieHeader, Uri uri, EltenoPrincipal principal)
    {
        // A response without a Set-Cookie header logs nothing.
        if (String.IsNullOrEmpty(setCookieHeader))
        {
            return;
        }

        // A separate container is used only to parse the header for logging, so the shared cookies
        // are not changed.
        var cookieContainer = new CookieContainer();
        try
        {
            cookieContainer.SetCookies(uri, setCookieHeader);
            Log.Debug(
                $"Set-Cookie header returned on '{uri}': '{GetCookiesLogString(cookieContainer.GetCookies(uri))}' for '{principal}'.");
        }
        catch (CookieException)
        {
            Log.Debug("Failed to parse cookie header returned on '" + uri + "'.");
        }
    }

    #endregion
}
