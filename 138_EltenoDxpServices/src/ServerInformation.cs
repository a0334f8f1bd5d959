using System;
using System.Net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Services.OAuth2;
using Newtonsoft.Json;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// What the client knows about one server, read from its manifest: where it is, its version,
	/// how users sign in to it and what the client may do offline; and the authenticator that signs
	/// users in to it. Builds the addresses of the server's web services.
	/// </summary>
	[Serializable]
	internal sealed class ServerInformation
	{
		/// <summary>
		/// The first server technical version that serves the current user and licences over REST
		/// ("/elteno/rest/user/v1/me").
		/// </summary>
		private static readonly Version LoginServiceUsingRestMinimumVersion = new Version(40, 0);

		/// <summary>
		/// The first server technical version whose MD5 body checksums are computed correctly.
		/// </summary>
		private static readonly Version CorrectMd5HashesMinimumVersion = new Version(38, 0);

		[NonSerialized]
		private Authenticator authenticator;

		[NonSerialized]
		private ServerLoadBalancing loadBalancing;

		[NonSerialized]
		private OAuth2AuthorizationServerMetadata oAuth2Metadata;

		public ServerInformation(Uri uri,
								 Version technicalVersion,
								 AuthenticationScheme authentication,
								 AuthenticationSchemeSubType authenticationSubType,
								 bool isOfflineAllowed,
								 bool isRememberMeAllowed,
								 bool isUserProvidedCredentialsAllowed,
								 LoginFormShowStyle loginFormShowStyle,
								 int offlineDaysPermitted,
								 Uri rssUri,
								 Version minimumTechnicalClientVersion,
								 string[] serverLoggingCategories,
								 int monitoringCommitPeriodInSeconds,
								 int principalCachingIntervalInSeconds,
								 Uri[] publicEndpoints,
								 Uri oAuth2AuthorizationEndpoint,
								 Uri oAuth2TokenEndpoint,
								 Uri oAuth2MetadataEndpoint,
								 bool useOAuth2RefreshToken,
								 Uri cloudServiceRegistryUri,
								 string displayName,
								 string productVersion)
		{
			Robustness.ValidateArgumentNotNull(nameof(uri), uri);
			Robustness.ValidateArgumentNotNull(nameof(technicalVersion), technicalVersion);

			Uri = uri;
			TechnicalVersion = technicalVersion;
			Authentication = authentication;
			AuthenticationSubType = authenticationSubType;
			IsOfflineAllowed = isOfflineAllowed;
			IsRememberMeAllowed = isRememberMeAllowed;
			IsUserProvidedCredentialsAllowed = isUserProvidedCredentialsAllowed;
			LoginFormShowStyle = loginFormShowStyle;
			OfflineDaysPermitted = offlineDaysPermitted;
			RssUri = rssUri;
			MinimumTechnicalClientVersion = minimumTechnicalClientVersion;
			ServerLoggingCategories = serverLoggingCategories ?? new string[0];
			MonitoringCommitPeriod = TimeSpan.FromSeconds(monitoringCommitPeriodInSeconds);
			PrincipalCachingInterval = TimeSpan.FromSeconds(principalCachingIntervalInSeconds);
			PublicEndpoints = publicEndpoints ?? new Uri[0];
			OAuth2AuthorizationEndpoint = oAuth2AuthorizationEndpoint;
			OAuth2TokenEndpoint = oAuth2TokenEndpoint;
			OAuth2MetadataEndpoint = oAuth2MetadataEndpoint;
			UseOAuth2RefreshToken = useOAuth2RefreshToken;
			CloudServiceRegistryUri = cloudServiceRegistryUri;
			DisplayName = displayName;
			ProductVersion = productVersion;
		}

		/// <summary>
		/// The server's address: scheme, host and port.
		/// </summary>
		public Uri Uri { get; }

		/// <summary>
		/// The address relative request paths are resolved against; the same as <see cref="Uri"/>.
		/// </summary>
		public Uri BaseUri => Uri;

		/// <summary>
		/// Whether the server is reached over HTTPS.
		/// </summary>
		public bool UriIsHttps => Uri.Scheme == Uri.UriSchemeHttps;

		public Version TechnicalVersion { get; }

		public string ProductVersion { get; }

		public string DisplayName { get; }

		public AuthenticationScheme Authentication { get; }

		public AuthenticationSchemeSubType AuthenticationSubType { get; }

		public bool IsOfflineAllowed { get; }

		public bool IsRememberMeAllowed { get; }

		public bool IsUserProvidedCredentialsAllowed { get; }

		public LoginFormShowStyle LoginFormShowStyle { get; }

		public int OfflineDaysPermitted { get; }

		public Uri RssUri { get; }

		public Version MinimumTechnicalClientVersion { get; }

		public string[] ServerLoggingCategories { get; }

		public TimeSpan MonitoringCommitPeriod { get; }

		public TimeSpan PrincipalCachingInterval { get; }

		public Uri[] PublicEndpoints { get; }

		public Uri OAuth2AuthorizationEndpoint { get; }

		public Uri OAuth2TokenEndpoint { get; }

		public Uri OAuth2MetadataEndpoint { get; }

		public bool UseOAuth2RefreshToken { get; }

		public Uri CloudServiceRegistryUri { get; }

		/// <summary>
		/// The address of the cloud service registry: the same as <see cref="CloudServiceRegistryUri"/>.
		/// </summary>
		public Uri CloudServiceRegistryEndpoint => CloudServiceRegistryUri;

		/// <summary>
		/// The OAuth2 authorization server metadata read by <see cref="LoadExtendedInformation"/>,
		/// or null when the manifest names no metadata endpoint.
		/// </summary>
		public OAuth2AuthorizationServerMetadata OAuth2Metadata => this.oAuth2Metadata;

		/// <summary>
		/// The base address services register at: the scheme, host and port of the cloud service
		/// registry endpoint, or null when the manifest names none.
		/// </summary>
		public Uri RegistrationPortBaseUri => CloudServiceRegistryUri == null ? null : new Uri(CloudServiceRegistryUri.GetLeftPart(UriPartial.Authority));

		/// <summary>
		/// Whether the server answers the sign-in with the user, groups and licences over REST;
		/// otherwise the SOAP login and user directory services are used.
		/// </summary>
		public bool SupportsLoginServiceUsingRestVersion => TechnicalVersion >= LoginServiceUsingRestMinimumVersion;

		/// <summary>
		/// Whether the MD5 checksums the server sends can be checked; older servers compute them wrongly.
		/// </summary>
		public bool SupportsCorrectMd5Hashes => TechnicalVersion >= CorrectMd5HashesMinimumVersion;

		/// <summary>
		/// The inner (container) manifest of this server, read with <see cref="Services.InnerManifest.Read"/>
		/// for a signed-in user; null until it has been read or when it could not be downloaded.
		/// </summary>
		public InnerManifest InnerManifest { get; internal set; }

		/// <summary>
		/// The authenticator that signs users in to this server; null until <see cref="InitializeAuthenticator"/>.
		/// </summary>
		public Authenticator Authenticator => this.authenticator;

		/// <summary>
		/// Load balancing for the requests of the SOAP clients of this server.
		/// </summary>
		public ServerLoadBalancing LoadBalancing => this.loadBalancing ?? (this.loadBalancing = new ServerLoadBalancing(this));

		/// <summary>
		/// Sets the authenticator that signs users in to this server.
		/// </summary>
		/// <param name="newAuthenticator">The authenticator, made for this server.</param>
		/// <param name="addToManifestReader">Also set it on the server information that the cached
		/// manifest of the same server holds, so later readers of the manifest get it.</param>
		public void InitializeAuthenticator(Authenticator newAuthenticator, bool addToManifestReader)
		{
			Robustness.ValidateArgumentNotNull(nameof(newAuthenticator), newAuthenticator);

			this.authenticator = newAuthenticator;
			if (addToManifestReader)
			{
				var cached = ManifestReader.TryGetCachedServerInformation(Uri);
				if (cached != null && !ReferenceEquals(cached, this) && cached.authenticator == null)
				{
					cached.authenticator = newAuthenticator;
				}
			}
		}

		/// <summary>
		/// The absolute address of a path on this server.
		/// </summary>
		public Uri GetAbsoluteUri(string relativeUri)
		{
			Robustness.ValidateArgumentNotNull(nameof(relativeUri), relativeUri);

			return new Uri(Uri, relativeUri);
		}

		/// <summary>
		/// The address of a SOAP web service of this server, e.g. "https://host/elteno/ws/LoginService".
		/// </summary>
		public Uri GetWebServicesUri(string serviceName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(serviceName), serviceName);

			return GetAbsoluteUri(Servers.WebServicesRelativeUrl + serviceName);
		}

		/// <summary>
		/// The absolute address of a relative path, on the server load balancing picks when this
		/// server is registered for load balancing, else on this server.
		/// </summary>
		public Uri TranslateAndLoadBalanceUri(Uri relativeUri)
		{
			Robustness.ValidateArgumentNotNull(nameof(relativeUri), relativeUri);

			if (relativeUri.IsAbsoluteUri)
			{
				return relativeUri;
			}

			return Servers.TryGetSpecificServerInformation(Uri) != null ? Servers.LoadBalanceUri(relativeUri) : new Uri(Uri, relativeUri);
		}

		/// <summary>
		/// Reads what the manifest only points at: the OAuth2 authorization server metadata, when
		/// the manifest names its endpoint.
		/// </summary>
		/// <param name="metadataRequestAction">Applied to the metadata request before it is sent, or null.</param>
		public void LoadExtendedInformation(Action<EltenoHttpRequest> metadataRequestAction)
		{
			if (OAuth2MetadataEndpoint == null)
			{
				return;
			}

			var metadataUri = OAuth2MetadataEndpoint.IsAbsoluteUri ? OAuth2MetadataEndpoint : new Uri(Uri, OAuth2MetadataEndpoint);
			using (var response = EltenoHttpClient.ExecuteNonEltenoServerRequestWithoutRetry(() =>
			{
				var request = EltenoHttpRequest.CreateWithEltenoServerCertificate(metadataUri, new RequestOptions { Timeout = HttpSettings.ManifestDownloadTimeout });
				metadataRequestAction?.Invoke(request);
				return request;
			}))
			using (var reader = new System.IO.StreamReader(response.GetBodyAsStreamNotNull()))
			{
				this.oAuth2Metadata = JsonConvert.DeserializeObject<OAuth2AuthorizationServerMetadata>(reader.ReadToEnd());
			}
		}

		/// <summary>
		/// Prepares a request of a SOAP client for this server: the current principal's language and
		/// session cookies, and the connection settings.
		/// </summary>
		public void ConfigureWebRequest(WebRequest request)
		{
			Robustness.ValidateArgumentNotNull(nameof(request), request);

			if (request is HttpWebRequest httpRequest)
			{
				httpRequest.KeepAlive = true;
				httpRequest.Timeout = HttpSettings.TimeoutMs;

				var principal = EltenoPrincipal.Current;
				if (principal != null)
				{
					httpRequest.Headers[HttpRequestHeader.AcceptLanguage] = principal.HttpAcceptLanguageHeader;
					principal.CookieContext.ApplyCookiesToEltenoServerRequest(httpRequest);
				}
			}
		}

		/// <summary>
		/// The first server technical version that stores mods (visualization and action mods) in the library.
		/// </summary>
		public static readonly Version ModsVersion = new Version(43, 0);

		/// <summary>
		/// The first server technical version that stores shape collections in the library.
		/// </summary>
		public static readonly Version ShapeCollectionsVersion = new Version(44, 0);

		/// <summary>
		/// The first server technical version with the library service for items shared between users.
		/// </summary>
		private static readonly Version TcsLibraryServiceMinimumVersion = new Version(44, 0);

		/// <summary>
		/// The first server technical version that signs users in to data virtualization sources through its own OAuth2.
		/// </summary>
		private static readonly Version TdvOAuthMinimumVersion = new Version(45, 0);

		/// <summary>
		/// The stand-in server of the client when it runs without any server.
		/// </summary>
		public static readonly ServerInformation ServerlessServer = new ServerInformation(
			new Uri("http://serverless.localhost/"), new Version(0, 0), AuthenticationScheme.Basic, default(AuthenticationSchemeSubType),
			true, false, false, default(LoginFormShowStyle), 0, null, null, null, 0, 0, null, null, null, null, false, null, "Serverless", null);

		/// <summary>
		/// Whether requests keep their connection open, as the settings say.
		/// </summary>
		public static bool DefaultKeepAliveFlag => ServicesSettings.Instance.KeepAlive.Value;

		/// <summary>
		/// The address the server is reached on from outside: its first public endpoint, else its own address.
		/// </summary>
		public Uri PublicEndpointUri => PublicEndpointUriOrNull ?? Uri;

		/// <summary>
		/// The first public endpoint of the server, or null when it names none.
		/// </summary>
		public Uri PublicEndpointUriOrNull => PublicEndpoints.Length > 0 ? PublicEndpoints[0] : null;

		/// <summary>
		/// Whether the server has the library service for items shared between users.
		/// </summary>
		public bool SupportsTcsLibraryService => TechnicalVersion >= TcsLibraryServiceMinimumVersion;

		/// <summary>
		/// Whether the server signs users in to data virtualization sources through its own OAuth2.
		/// </summary>
		public bool SupportsTdvOAuth => TechnicalVersion >= TdvOAuthMinimumVersion;

		/// <summary>
		/// Whether the server stores mods in the library.
		/// </summary>
		public bool SupportsMods => TechnicalVersion >= ModsVersion;

		/// <summary>
		/// Whether the server keeps data source credentials for its clients. No server version that
		/// does is known to this client, so the client keeps them itself.
		/// </summary>
		public bool SupportsDistributedCredentialsCache => false;

		/// <summary>
		/// The first server version that lets administrators change a user's display name and
		/// match principal searches against display names as well as user names.
		/// </summary>
		private static readonly Version PrincipalDisplayNameMinimumVersion = new Version(40, 0);

		/// <summary>
		/// Whether the server lets administrators change the display name of a user.
		/// </summary>
		public bool SupportChangeDisplayNameOfUser => TechnicalVersion >= PrincipalDisplayNameMinimumVersion;

		/// <summary>
		/// Whether principal searches on the server can match display names as well as user names.
		/// </summary>
		public bool SupportsSearchPrincipalMatchUserOrDisplayName => TechnicalVersion >= PrincipalDisplayNameMinimumVersion;

		/// <summary>
		/// The registered server that <paramref name="uri"/> belongs to, or null.
		/// </summary>
		public static ServerInformation GetServerInformation(Uri uri)
		{
			return uri == null ? null : Servers.TryGetSpecificServerInformation(uri);
		}

		/// <summary>
		/// Whether the user's Windows credentials may be sent to the host of <paramref name="request"/>
		/// without a challenge: a registered server, or a host (or "*.domain") the settings list.
		/// </summary>
		public static bool IsAmongPreAuthenticationServers(WebRequest request)
		{
			if (request == null || request.RequestUri == null)
			{
				return false;
			}

			if (GetServerInformation(request.RequestUri) != null)
			{
				return true;
			}

			string host = request.RequestUri.Host;
			foreach (string allowed in ServicesSettings.Instance.Authentication.HostsToAuthenticate)
			{
				if (allowed.StartsWith("*.", StringComparison.Ordinal)
					? host.EndsWith(allowed.Substring(1), StringComparison.OrdinalIgnoreCase)
					: string.Equals(host, allowed, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The path, relative to the server, of a file of the client update area <paramref name="area"/>.
		/// </summary>
		public static Uri GetRelativeUpdateFilePath(string area, string fileName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(fileName), fileName);

			string areaName = string.IsNullOrEmpty(area) ? "Production" : area;
			return new Uri("/elteno/deployment/" + Uri.EscapeDataString(areaName) + "/" + Uri.EscapeDataString(fileName), UriKind.Relative);
		}

		/// <summary>
		/// The id this client is registered with at the server's OAuth2 authorization server, or null before it is registered.
		/// </summary>
		public string OAuth2ClientId { get; set; }

		/// <summary>
		/// The secret of the client registration, or null for a public client.
		/// </summary>
		public string OAuth2ClientSecret { get; set; }

		/// <summary>
		/// Takes over the OAuth2 client registration (client id and secret, and the authorization
		/// server's metadata) of <paramref name="other"/>, when both servers use the same OAuth2
		/// authorization server and this one has no registration yet.
		/// </summary>
		public void CopyOAuth2ClientRegistrationFromServerIfTheSameOAuth2Server(ServerInformation other)
		{
			if (other == null || ReferenceEquals(other, this))
			{
				return;
			}

			bool sameServer = this.oAuth2Metadata != null && other.oAuth2Metadata != null
				? this.oAuth2Metadata.AreTheSameServer(other.oAuth2Metadata)
				: OAuth2TokenEndpoint != null && OAuth2TokenEndpoint == other.OAuth2TokenEndpoint && OAuth2AuthorizationEndpoint == other.OAuth2AuthorizationEndpoint;
			if (sameServer && string.IsNullOrEmpty(OAuth2ClientId))
			{
				OAuth2ClientId = other.OAuth2ClientId;
				OAuth2ClientSecret = other.OAuth2ClientSecret;
				if (this.oAuth2Metadata == null)
				{
					this.oAuth2Metadata = other.oAuth2Metadata;
				}
			}
		}

		public override string ToString()
		{
			return Localization.FormatInvariant("{0} ({1}, {2})", Uri, TechnicalVersion, Authentication);
		}
	}
}
