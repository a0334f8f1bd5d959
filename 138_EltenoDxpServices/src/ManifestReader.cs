/*
 * Downloads a server's manifest XML from a fixed path under the server URI and turns it into a
 * ServerInformation, reading each setting through compiled XPath expressions. One reader per
 * server URI is kept in a static map guarded by a lock. GetReader is the entry point: it creates
 * and downloads on the first request, retries a failed download only once the retry window has
 * passed and otherwise rethrows the stored failure, and refreshes a good result only when the
 * caller refuses stale data. DownloadAndParse times the request, parses the document, then loads
 * extended information, storing any failure on the reader so later calls can rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.XPath;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Services
{
    /// <summary>
    /// An manifest server resource reader class
    /// </summary>
    internal sealed class ManifestReader
    {
        #region Private fields
        /// <summary>
        /// Compiled once and shared by every reader. All paths are absolute from the manifest root,
        /// and XPathParser or the Parse* helpers read them in ParseServerInformation.
        /// </summary>
        private static readonly XPathExpression AuthenticationModeNodePath = XPathExpression.Compile("/manifest/server-info/authentication-modes");
        private static readonly XPathExpression OAuth2AuthorizationEndpointNodePath = XPathExpression.Compile("/manifest/server-info/oauth2-authorization-endpoint");
        private static readonly XPathExpression OAuth2TokenEndpointNodePath = XPathExpression.Compile("/manifest/server-info/oauth2-token-endpoint");
        private static readonly XPathExpression OAuthUseRefreshTokenNodePath = XPathExpression.Compile("/manifest/server-info/oauth2-use-refresh-tokens");
        private static readonly XPathExpression OAuth2MetadataEndpointNodePath = XPathExpression.Compile("/manifest/server-info/oauth2-metadata-endpoint");
        /// <summary>
        /// Sits directly under the manifest root, not under server-info like the OAuth2 settings
        /// above it.
        /// </summary>
        private static readonly XPathExpression CloudServiceRegistryEndpointNodePath = XPathExpression.Compile("/manifest/cloud-service-registry-endpoint");
        private static readonly XPathExpression TechnicalVersionPath = XPathExpression.Compile("/manifest/server-info/version");
        private static readonly XPathExpression ProductVersionPath = XPathExpression.Compile("/manifest/server-info/product-version");
        private static readonly XPathExpression LoginShowLoginDialogExpression = XPathExpression.Compile("/manifest/client-login/show-login-dialog");
        private static readonly XPathExpression LoginAlwaysOnlineExpression = XPathExpression.Compile("/manifest/client-login/always-online");
        private static readonly XPathExpression LoginAllowRememberMeExpression = XPathExpression.Compile("/manifest/client-login/allow-save-information");
        private static readonly XPathExpression LoginAllowUserProvidedCredentials = XPathExpression.Compile("/manifest/client-login/allow-user-provided-credentials");
        /// <summary>
        /// Read as an int with a default of int.MaxValue when absent, and capped later for portable
        /// products.
        /// </summary>
        private static readonly XPathExpression LoginOfflineDaysAllowedExpression = XPathExpression.Compile("/manifest/client-login/offline-days-permitted");
        /// <summary>
        /// Values read from this and the next path are passed on unchanged as seconds, with
        /// defaults of 600 and 300.
        /// </summary>
        private static readonly XPathExpression MonitoringCommitPeriodExpression = XPathExpression.Compile("/manifest/monitoring-commit-period");
        private static readonly XPathExpression PrincipalCachingIntervalExpression = XPathExpression.Compile("/manifest/principal-caching-interval");
        private static readonly XPathExpression RssUriExpression = XPathExpression.Compile("/manifest/client-login/rss");
        private static readonly XPathExpression MinTechnicalClientVersionStandard = XPathExpression.Compile("/manifest/client-login/technical-min-version/standard");
        /// <summary>
        /// Matches every logging-category element, not just the first, so
        /// ParseEnabledServerLoggingCategories collects all of them.
        /// </summary>
        private static readonly XPathExpression EnabledServerLoggingCategories = XPathExpression.Compile("/manifest/logging-categories/logging-category");
        private static readonly XPathExpression PublicEndpointsExpression = XPathExpression.Compile("/manifest/public-endpoints/public-endpoint");
        private static readonly XPathExpression ServerDisplayName = XPathExpression.Compile("/manifest/server-info/display-name");

        private const string ManifestPath = "/elteno/manifest";
        /// <summary>
        /// Serves two purposes: how long a stored download failure is rethrown before another
        /// attempt, and how old a good result may get before a caller passing serveStaleIfValid
        /// false forces a refresh.
        /// </summary>
        private static readonly TimeSpan DownloadRetryTimeSpan = TimeSpan.FromSeconds(30);
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ManifestReader));
        /// <summary>
        /// Keyed by server URI. Every read or write happens under lock(map), including the download
        /// itself.
        /// </summary>
        private static IDictionary<Uri, ManifestReader> map = new Dictionary<Uri, ManifestReader>();

        /// <summary>
        /// The URI given to GetReader, used as the base for the manifest path and in error
        /// messages.
        /// </summary>
        private readonly Uri serverUri;
        /// <summary>
        /// Null after a successful download and set to the wrapped exception on any failure.
        /// GetReader rethrows it while the retry window is open, and TryGetCachedServerInformation
        /// treats a non-null value as having no data.
        /// </summary>
        private ManifestWebException downloadException;
        #endregion

        #region Constructors
        private ManifestReader()
        {
        }

        /// <summary>
        /// Only GetReader creates readers, so every instance is stored in the map under this URI.
        /// </summary>
        private ManifestReader(Uri serverUri)
            : this()
        {
            Robustness.ValidateArgumentNotNull("serverUri", serverUri);
            this.serverUri = serverUri;
        }
        #endregion

        /// <summary>
        /// Creates a response for the specified URI.
        /// </summary>
        /// <param name="uri">The URI to request.</param>
        /// <returns>The response.</returns>
        public delegate EltenoHttpResponse ResponseCreator(Uri uri);

        #region Public properties
        /// <summary>
        /// Replaced only when a download parses successfully. A later failed attempt leaves the
        /// previous value in place, but downloadException then hides it from
        /// TryGetCachedServerInformation.
        /// </summary>
        public ServerInformation ServerInformation { get; private set; }

        /// <summary>
        /// Set at the start of each attempt, before the request is sent, so both age checks in
        /// GetReader measure from the start of the last attempt, whether it succeeded or failed.
        /// </summary>
        public DateTime DownloadStartTime { get; private set; }
        public DateTime DownloadEndTime { get; private set; }
        #endregion

        #region Public static methods

        /// <summary>
        /// Gets a manifest reader for the specified URI.
        /// </summary>
        /// <param name="uri">The URI to the Elteno server.</param>
        /// <returns>A manifest reader for the specified URI.</returns>
        public static ManifestReader GetReader(Uri uri)
        {
            // Uses the built-in HTTP request, no metadata callback, and accepts a cached result of
            // any age.
            return GetReader(uri, null, null, true);
        }

        /// <summary>
        /// Gets a manifest reader for the specified URI, re-using a response when one is given.
        /// </summary>
        public static ManifestReader GetReader(Uri uri, ResponseCreator responseCreator)
        {
            // Same as the single-argument overload, but the response comes from responseCreator
            // when one is given.
            return GetReader(uri, responseCreator, null, true);
        }

        /// <summary>
        /// Gets a manifest reader for the specified URI.
        /// </summary>
        /// <param name="uri">The URI to the Elteno server.</param>
        /// <param name="responseCreator">Allows re-use of an existing EltenoHttpClient response.</param>
        /// <param name="metadataRequestAction">A callback for performing additional checks and requests.</param>
        /// <param name="serveStaleIfValid">If <code>true</code>, the method will return the cached <see cref="ServerInformation"/>
        /// without verifying that it is up-to-date (provided that it is not older than <see cref="DownloadRetryTimeSpan"/>).</param>
        /// <returns>A manifest reader for the specified URI.</returns>
        public static ManifestReader GetReader(Uri uri,
                                               ResponseCreator responseCreator,
                                               Action<EltenoHttpRequest> metadataRequestAction,
                                               bool serveStaleIfValid)
        {
            Robustness.ValidateArgumentNotNull("uri", uri);

            // The lock is held across the network download, so callers for any URI wait while one
            // manifest is being fetched, and only one download per URI can run at a time.
            lock (map)
            {
                if (!map.TryGetValue(uri, out ManifestReader reader))
                {
                    reader = new ManifestReader(uri);
                    // Stored before downloading, so if DownloadAndParse throws, the entry stays
                    // with its downloadException set, and the next call within the window rethrows
                    // without contacting the server.
                    map[uri] = reader;
                    reader.DownloadAndParse(responseCreator, metadataRequestAction);
                }
                else if (reader.downloadException != null)
                {
                    // Worked example: an attempt started at 10:00:00 failed; a call at 10:00:20
                    // rethrows the stored exception, while a call at 10:00:31 downloads again.
                    if (DateTime.Now - reader.DownloadStartTime > DownloadRetryTimeSpan)
                    {
                        reader.DownloadAndParse(responseCreator, metadataRequestAction);
                    }
                    else
                    {
                        throw reader.downloadException;
                    }
                }
                else if (!serveStaleIfValid && DateTime.Now - reader.DownloadStartTime > DownloadRetryTimeSpan)
                {
                    reader.DownloadAndParse(responseCreator, metadataRequestAction);
                }

                // Returned only when the last attempt succeeded, or after a fresh attempt here did
                // not throw.
                return reader;
            }
        }

        /// <summary>
        /// The server information of the manifest already read for the URI, without downloading;
        /// null when none was read or its download failed.
        /// </summary>
        internal static ServerInformation TryGetCachedServerInformation(Uri uri)
        {
            lock (map)
            {
                // Returns null both when the URI was never read and when its last download failed,
                // and never triggers a download.
                return map.TryGetValue(uri, out ManifestReader reader) && reader.downloadException == null ? reader.ServerInformation : null;
            }
        }

        /// <summary>
        /// Clears the manifest in the map for the specified URI
        /// </summary>
        /// <param name="uri">The URI to the Elteno server.</param>
        public static void ClearReader(Uri uri)
        {
            lock (map)
            {
                // Removing the entry makes the next GetReader call for this URI create a new
                // reader and download again, which also discards any stored failure without
                // waiting for the retry window.
                if (map.ContainsKey(uri))
                {
                    Log.DebugFormat("Removing manifest for uri '{0}'.", uri);
                    map.Remove(uri);
                }
            }
        }

        #endregion

        #region Private instance methods
        /// <summary>
        /// Derives from WebException, so callers that catch WebException also catch manifest
        /// failures. The private constructor supports deserialization.
        /// </summary>
        [Serializable]
        internal class ManifestWebException : WebException
        {
            public ManifestWebException(string message)
                : base(message)
            {

            }
            public ManifestWebException()
                : base()
            {

            }
            public ManifestWebException(string message, Exception innerException)
                : base(message, innerException)
            {

            }

            private ManifestWebException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// Called only from GetReader while it holds the map lock. On any failure it stores the
        /// wrapped exception in downloadException and rethrows it.
        /// </summary>
        private void DownloadAndParse(ResponseCreator responseCreator = null, Action<EltenoHttpRequest> metadataRequestAction = null)
        {
            // A supplied responseCreator takes over entirely. Otherwise a single request is made
            // without retries, using the manifest download timeout.
            EltenoHttpResponse ExecuteRequest(Uri uri)
            {
                if (responseCreator != null)
                {
                    return responseCreator(uri);
                }
                else
                {
                    return EltenoHttpClient.ExecuteNonEltenoServerRequestWithoutRetry(() =>
                                                                                          {
                                                                                              var options = new RequestOptions{Timeout = HttpSettings.ManifestDownloadTimeout};
                                                                                              return EltenoHttpRequest.CreateWithEltenoServerCertificate(uri, options);
                                                                                          });
                }
            }

            try
            {
                var manifestUri = new Uri(serverUri, ManifestPath);
                DownloadStartTime = DateTime.Now;
                if (Log.IsDebugEnabled)
                {
                    Log.Debug(string.Format("Downloading manifest from {0}...", manifestUri));
                }

                using (var response = ExecuteRequest(manifestUri))
                {
                    // Rebuilt from the response URI so that a redirect is followed. The host that
                    // actually answered becomes the base of ServerInformation and appears in the
                    // log message.
                    manifestUri = new Uri(response.ResponseUri, ManifestPath);

                    using (var responseStream = response.GetBodyAsStreamNotNull())
                    {
                        // Parsing goes through SafeXmlHelper. An XML error lands in the general
                        // catch below.
                        var manifestDocument = SafeXmlHelper.GetXPathDocument(responseStream);

                        if (Log.IsInfoEnabled)
                        {
                            DownloadEndTime = DateTime.Now;
                            Log.InfoFormat("Downloading the manifest from '{0}' took {1:0.0} milliseconds", manifestUri, DownloadEndTime.Subtract(DownloadStartTime).TotalMilliseconds);
                        }

                        // ServerInformation is assigned before LoadExtendedInformation runs. If
                        // that call throws, the new value stays assigned, but the catch still
                        // records the failure.
                        ServerInformation = ParseServerInformation(manifestDocument, manifestUri);
                        ServerInformation.LoadExtendedInformation(metadataRequestAction);
                        // Cleared only after both parsing and extended loading succeed, so one
                        // good retry lifts an earlier failure.
                        downloadException = null;
                    }
                }
            }
            catch (EltenoHttpClientException missingRedirectException)
            {
                // The message carries both the web status and the HTTP status of the failed
                // connection, and a localized user message naming the server is attached.
                downloadException = new ManifestWebException(string.Format("Could not connect to server '{0}' to download manifest ({1} - {2}).",
                                                                           serverUri, missingRedirectException.WebStatus, missingRedirectException.HttpStatus),
                                                             missingRedirectException);
                downloadException.SetUserMessage(Properties.Resources.ManifestCouldNotConnect.FormatInvariant(serverUri), true);

                throw downloadException;
            }
            catch (Exception e)
            {
                // Catches everything else, including the XmlException thrown by
                // ParseServerInformation and the XML errors from the helper parsers, and prefixes
                // the original message with the server URI.
                downloadException = new ManifestWebException(string.Format("Failed to download and parse manifest from '{0}'. {1}", serverUri, e.Message), e);
                throw downloadException;
            }
        }

        /// <summary>
        /// Reads each setting with a default for when it is absent. Only the technical version and
        /// the authentication mode are required, and a missing mode makes ParseAuthenticationMode
        /// throw.
        /// </summary>
        private ServerInformation ParseServerInformation(XPathDocument manifest, Uri manifestUri)
        {
            var rootNavigator = manifest.CreateNavigator();
            XPathParser parser = new XPathParser(rootNavigator, GetType());

            var version = parser.ReadVersion(TechnicalVersionPath, new Version(0, 0));
            // The default 0.0 marks a missing version, so a manifest that literally states 0.0 is
            // rejected as well.
            if (version == new Version(0, 0))
            {
                throw new XmlException("The server manifest file does not comply to expected format, since server version could not be read.");
            }

            var productVersion = parser.ReadString(ProductVersionPath, null);

            AuthenticationSchemeSubType subType;
            var authType = ParseAuthenticationMode(rootNavigator, out subType);

            // The authorization and token endpoints must be relative URIs, while the metadata
            // endpoint may be relative or absolute; every one of them is null when absent.
            var oAuth2AuthorizationEndpoint = parser.ReadUri(OAuth2AuthorizationEndpointNodePath, UriKind.Relative, null);
            var oAuth2TokenEndpoint = parser.ReadUri(OAuth2TokenEndpointNodePath, UriKind.Relative, null);
            var oAuth2MetadataEndpoint = parser.ReadUri(OAuth2MetadataEndpointNodePath, UriKind.RelativeOrAbsolute, null);
            var useOAuth2RefreshToken = parser.ReadBool(OAuthUseRefreshTokenNodePath, false);

            var cloudRegistryUri = parser.ReadUri(CloudServiceRegistryEndpointNodePath, UriKind.Absolute, null);

            // These three login flags default to true when their elements are missing.
            var allowRememberMe = parser.ReadBool(LoginAllowRememberMeExpression, true);
            var alwaysOnline = parser.ReadBool(LoginAlwaysOnlineExpression, true);
            var allowUserProvidedCredentials = parser.ReadBool(LoginAllowUserProvidedCredentials, true);
            var monitoringCommitPeriodInSeconds = parser.ReadInt(MonitoringCommitPeriodExpression, 600);
            var principalCachingIntervalInSeconds = parser.ReadInt(PrincipalCachingIntervalExpression, 300);
            var daysOfflineAllowed = parser.ReadInt(LoginOfflineDaysAllowedExpression, int.MaxValue);
            if (ProductConstants.IsPortable)
            {
                // Portable products allow at most 14 offline days. For example, a manifest value
                // of 30 becomes 14, and a missing value, which defaults to int.MaxValue, also
                // becomes 14.
                daysOfflineAllowed = Math.Min(14, daysOfflineAllowed);
            }
            // Parsed as a LoginFormShowStyle value, and Standard when absent.
            var loginStyle = parser.ReadEnum<LoginFormShowStyle>(LoginShowLoginDialogExpression, LoginFormShowStyle.Standard);

            // 0.0 when the manifest states no minimum client version.
            var minTechnicalClientVersion = parser.ReadVersion(MinTechnicalClientVersionStandard, new Version(0, 0));
            var serverLoggingCategories = ParseEnabledServerLoggingCategories(rootNavigator);

            var publicEndpoints = ParsePublicEndpoints(rootNavigator);
            var rssUri = parser.ReadUri(RssUriExpression, UriKind.RelativeOrAbsolute, null);
            var serverDisplayName = parser.ReadString(ServerDisplayName, null);

            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Server manifest:  serverProductVersion={0}, serverTechnicalVersion={1}, AuthenticationScheme={2} ({3}), AlwaysOnline={4}, AllowRememberMe={5}, AllowUserProvidedCredentials={6}, LoginFormShowStyle={7}, OfflineDaysPermitted={8}, RssUri={9}, minTechnicalClientVersion={10}, serverLoggingCategories={11} MonitoringCommitPeriod={12}, PrincipalCachingInterval={13}, PublicEndpoints={14}", productVersion, version, authType, subType, alwaysOnline, allowRememberMe, allowUserProvidedCredentials, loginStyle, daysOfflineAllowed, rssUri, minTechnicalClientVersion, string.Join(", ", serverLoggingCategories), monitoringCommitPeriodInSeconds, principalCachingIntervalInSeconds, string.Join(", ", publicEndpoints.Select(u => u.ToString())));
            }

            return new ServerInformation(new Uri((manifestUri ?? serverUri).GetLeftPart(UriPartial.Authority)),
                                          version,
                                          authType,
                                          subType,
                                          !alwaysOnline,
                                          allowRememberMe,
                                          allowUserProvidedCredentials,
                                          loginStyle,
                                          daysOfflineAllowed,
                                          rssUri,
                                          minTechnicalClientVersion,
                                          serverLoggingCategories,
                                          monitoringCommitPeriodInSeconds,
                                          principalCachingIntervalInSeconds,
                                          publicEndpoints,
                                          oAuth2AuthorizationEndpoint,
                                          oAuth2TokenEndpoint,
                                          oAuth2MetadataEndpoint,
                                          useOAuth2RefreshToken,
                                          cloudRegistryUri,
                                          serverDisplayName,
                                          productVersion);
        }

        /// <summary>
        /// Returns the text of each logging-category element in document order. When none are
        /// present, the result is an empty array.
        /// </summary>
        private static String[] ParseEnabledServerLoggingCategories(XPathNavigator rootNavigator)
        {
            try
            {
                var loggingCategoriesIterator = rootNavigator.Select(EnabledServerLoggingCategories);
                var categories = new List<String>();
                foreach (XPathNavigator loggingCategoryNavigator in loggingCategoriesIterator)
                {
                    categories.Add(loggingCategoryNavigator.Value);
                }

                return categories.ToArray();
            }
            catch (XPathException xpe)
            {
                throw ExceptionHelper.Xml("The manifest file does not comply to expected format as it defines no logging categories.", xpe);
            }
        }

        #region Authentication

        /// <summary>
        /// Walks the children of each authentication-modes element in document order and returns
        /// the first recognized name. Unknown names are logged and skipped. For example, children
        /// custom-x then ntlm log custom-x and return IntegratedWindowsAuthentication with the Ntlm
        /// subtype.
        /// </summary>
        private static AuthenticationScheme ParseAuthenticationMode(XPathNavigator rootNavigator, out AuthenticationSchemeSubType subType)
        {
            var authenticationModesIterator = rootNavigator.Select(AuthenticationModeNodePath);
            subType = AuthenticationSchemeSubType.None;

            // v7.0 - multiple allowed authentication_modes are unsupported. Pick first specified authentication node, since it supports some clients.
            while (authenticationModesIterator.MoveNext())
            {
                // MoveToFirstChild and MoveToNext move the iterator's Current navigator itself,
                // which is why the switch reads Current.Name on every pass.
                if (authenticationModesIterator.Current.MoveToFirstChild())
                {
                    // nest further to see which one of the child nodes of authentication-modes is enabled.
                    do
                    {
                        switch (authenticationModesIterator.Current.Name)
                        {
                            case "sf-tsc-oauth2":
                                return AuthenticationScheme.EltenoTscOAuth2;
                            case "sf-oauth2":
                                return AuthenticationScheme.EltenoOAuth2;
                            case "sf-password-oauth2":
                                return AuthenticationScheme.EltenoOAuth2Password;
                            case "username-and-password":
                                return AuthenticationScheme.Basic;
                            case "kerberos":
                                // Only kerberos and ntlm set a subtype. Every other recognized
                                // name, including integrated-authentication, leaves it as None.
                                subType = AuthenticationSchemeSubType.Kerberos;
                                return AuthenticationScheme.IntegratedWindowsAuthentication;
                            case "ntlm":
                                subType = AuthenticationSchemeSubType.Ntlm;
                                return AuthenticationScheme.IntegratedWindowsAuthentication;
                            case "integrated-authentication":
                                return AuthenticationScheme.IntegratedWindowsAuthentication;
                            case "client-certificate":
                                return AuthenticationScheme.ClientCertificate;
                            case "sf-backend-trust":
                                return AuthenticationScheme.EltenoBackendTrust;
                            case "cluster":
                                return AuthenticationScheme.Cluster;
                            default:
                                Log.Debug("Unknown authentication type from server " + authenticationModesIterator.Current.Name);
                                break;
                        }
                    } while (authenticationModesIterator.Current.MoveToNext());
                }
            }

            // Reached when there is no authentication-modes element or none of its children is
            // recognized.
            throw ExceptionHelper.Xml("The manifest file node {0} do not contain any known authentication mode.".FormatInvariant(AuthenticationModeNodePath.Expression));
        }

        /// <summary>
        /// Keeps only values that parse as absolute URIs. A relative or malformed entry, such as
        /// /x, is silently dropped, and no entries give an empty array.
        /// </summary>
        private static Uri[] ParsePublicEndpoints(XPathNavigator navigator)
        {
            try
            {
                var iterator = navigator.Select(PublicEndpointsExpression);
                var uris = new List<Uri>();
                foreach (XPathNavigator queryResult in iterator)
                {
                    // The text value of the public-endpoint element is used as it stands, and
                    // relative URIs are not resolved against the server URI.
                    if (Uri.TryCreate(queryResult.Value, UriKind.Absolute, out Uri uri))
                    {
                        uris.Add(uri);
                    }
                }

                return uris.ToArray();
            }
            catch (XPathException xpe)
            {
                throw ExceptionHelper.Xml("The manifest file does not comply to expected format as the public endpoints cannot be read.", xpe);
            }
        }
        #endregion
        #endregion
    }
}
