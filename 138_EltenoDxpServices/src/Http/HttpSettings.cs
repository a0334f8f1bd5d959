using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services.Http
{
	/// <summary>
	/// Settings for <see cref="EltenoHttpRequest"/> calls. Including client level settings.
	/// </summary>
	internal class HttpSettings
	{
		/// <summary>
		/// Time to wait between retry attempts (milliseconds).
		/// </summary>
		public static readonly int RetryAttemptDelayMilliseconds = Settings.Default.WebService_RetryAttemptDelayMilliseconds;
		public static readonly int RetryAttemptJitterMilliseconds = Settings.Default.WebService_RetryAttemptJitterMilliseconds;
		/// <summary>
		/// Default number of times the client tries to make a request before giving up.
		/// </summary>
		public static readonly int NoOfRetries = Settings.Default.WebService_RetryAttemptCount;

		public static readonly int TimeoutMs = ServicesSettings.Instance.Timeout.Value;
		public static readonly bool KeepAlive = ServicesSettings.Instance.KeepAlive.Value;
		public static readonly bool HttpDecodingEnabled = ServicesSettings.Instance.HttpDecodingEnabled;
		public static readonly bool UseParentWindowWhenPrompting = ServicesSettings.Instance.UseParentWindowWhenPrompting;
		public static readonly TimeSpan ManifestDownloadTimeout = TimeSpan.FromMilliseconds(Settings.Default.ManifestDownloadTimeoutMilliseconds);
		public static readonly bool HttpLoggingEnabled = ServicesSettings.Instance.HttpLoggingEnabled;
		internal static readonly bool UseNagleAlgorithm = ServicesSettings.Instance.UseNagleAlgorithm;
		/// <summary>
		/// Scales with cores: 4 per core on 8 cores gives 32 connections.
		/// </summary>
		public int MaxConnections { get; } = ServicesSettings.Instance.MaxHttpConnectionsPerCore * Environment.ProcessorCount;
		public int ConnectionIdleTimeoutSeconds { get; } = ServicesSettings.Instance.ConnectionIdleTimeoutSeconds;
		public bool UseLegacyHttpClientForCore { get; } = ServicesSettings.Instance.UseLegacyHttpClientForCore;
		public int PooledConnectionLifetimeSeconds { get; } = ServicesSettings.Instance.PooledConnectionLifetimeSeconds;
		public static readonly SecurityProtocolType AllowedTlsTypes = GetTlsVersionFromConfiguration();
		public static readonly HttpRequestCachePolicy CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);

		private X509Certificate2 globalClientCertificate;
		private readonly ConcurrentDictionary<string, X509Certificate2> clientCertificatePerUrl = new ConcurrentDictionary<string, X509Certificate2>();

		/// <summary>
		/// By default no certificate error is ever accepted.
		/// </summary>
		public Func<X509Certificate, SslPolicyErrors, bool> AllowCertificateErrors { get; set; } = (_certificate, sslPolicyErrors) => false;

		public HttpSettings(EltenoHttpClient.ClientType clientType)
		{
			ClientType = clientType;
		}

		/// <summary>
		/// The current client type.
		/// </summary>
		public EltenoHttpClient.ClientType ClientType { get; }

		/// <summary>
		/// Is the client allowed to prompt things like certificate dialogs (or TryLogon)?
		/// </summary>
		public bool IsInteractiveClient => ClientType == EltenoHttpClient.ClientType.Professional || ClientType == EltenoHttpClient.ClientType.PackageBuilder;
		/// <summary>
		/// Should a multi user client create connections that are per user or per app instance?
		/// </summary>
		public bool IsMultiUserClient => ClientType == EltenoHttpClient.ClientType.Server || ClientType == EltenoHttpClient.ClientType.AutomationServices;

		/// <summary>
		/// Called when a certificate is required to identify this Client to the server.
		/// </summary>
		public Func<Uri, X509Certificate2> PromptForClientCertificateAuthentication { get; set; }
		/// <summary>
		/// Called when credentials are required to authenticate with a proxy server
		/// </summary>
		public Func<ProxyPromptInformation, ICredentials> PromptForProxyUsernamePassword { get; set; }
		/// <summary>
		/// If set, allows prompts from reAuthentication is needed and IsInteractiveClient is set. If null, no prompting on account information update.
		/// </summary>
		public IServiceProvider ServiceProviderForPromptingReAuthentication { get; set; }
		/// <summary>
		/// Proxy credentials, normally auto-determined for a client from current uer.
		/// </summary>
		public ICredentials ProxyCredentials { get; set; }
		/// <summary>
		/// The authentication scheme that the proxy accepts. Settings are automatically updated on new proxy errors.
		/// </summary>
		public AuthenticationSchemes ProxyAuthenticationSchemes { get; set; }

		/// <summary>
		/// Tries to get correct client certificate for calling the specified URI.
		/// </summary>
		/// <param name="absoluteUri"></param>
		/// <param name="certificate"></param>
		/// <returns></returns>
		public bool TryGetClientCertificate(Uri absoluteUri, out X509Certificate2 certificate)
		{
			// A global certificate takes precedence over every per-authority entry.
			if (globalClientCertificate != null)
			{
				certificate = globalClientCertificate;
				return true;
			}
			// Authority is host and port only, without the scheme, so http and https on the same
			// port share an entry.
			var key = absoluteUri.Authority; // Should include protocol, server name and port.
			return clientCertificatePerUrl.TryGetValue(key, out certificate);
		}
		/// <summary>
		/// Gets Base64 encoded value for the Proxy-authorization header value used to authenticate against a proxy which requires Basic authentication
		/// </summary>
		/// <param name="base64EncodedHeaderValue"></param>
		/// <returns></returns>
		public bool TryGetProxyCredentialsAsAuthHeaderValue(out string base64EncodedHeaderValue)
		{
			if (ProxyCredentials is NetworkCredential netCred)
			{
				// Basic proxy header value is base64 of "user:password"; ASCII encoding turns
				// non-ASCII characters into '?'.
				base64EncodedHeaderValue = Convert.ToBase64String(Encoding.ASCII.GetBytes(netCred.UserName + ":" + netCred.Password));
				return true;
			}

			base64EncodedHeaderValue = null;
			return false;
		}

		/// <summary>
		/// Sets a new certificate to be used for a specified URI.
		/// </summary>
		public void SetClientCertificate(Uri absoluteUri, X509Certificate2 certificate)
		{
			// Throws for a null certificate; use RemoveClientCertificate to clear an entry.
			Robustness.ValidateArgumentNotNull(nameof(certificate), certificate);
			var key = absoluteUri.Authority; // Should include protocol, server name and port.
			clientCertificatePerUrl[key] = certificate;
		}

		/// <summary>
		/// Sets a new certificate that should be used for all connections.
		/// </summary>
		public void SetGlobalClientCertificate(X509Certificate2 certificate)
		{
			// Passing null turns the global override off, restoring per-authority lookup.
			globalClientCertificate = certificate;
		}

		/// <summary>
		/// Removes the certificate from the cache so it won't be used anymore for the specified URI.
		/// </summary>
		public void RemoveClientCertificate(Uri absoluteUri)
		{
			var key = absoluteUri.Authority; // Should include protocol, server name and port.
			clientCertificatePerUrl.TryRemove(key, out _);
		}

		public override string ToString()
		{
			return $"ClientType: {ClientType}, "
					+ $"Allowed TLS types: {AllowedTlsTypes}, "
					+ $"Timeout: {TimeoutMs}, "
					+ $"Keep alive: {KeepAlive}, "
					+ $"No of retry {NoOfRetries}, "
					+ $"Logging {HttpLoggingEnabled}, "
					+ $"HttpDecoding: {HttpDecodingEnabled}, "
					+ $"Max Connections: {MaxConnections}, "
					+ $"UseLegacyHttpClient: {UseLegacyHttpClientForCore}, "
					+ $"ConnectionIdleTimeout: {ConnectionIdleTimeoutSeconds}, "
					+ $"PooledConnectionLifetime: {PooledConnectionLifetimeSeconds}, "
					+ $"Proxy: {ProxyCredentials}, "
					+ $"Client Certificate: {GetCertificateInfo()}.";
		}

		private string GetCertificateInfo()
		{
			if (clientCertificatePerUrl.IsEmpty)
				return string.Empty;
			// Only per-authority certificates are listed; the global certificate is not shown.
			return string.Join(", ", clientCertificatePerUrl.Select(kvp => $"({kvp.Key},{kvp.Value.GetCertificateDebugInformation()})"));
		}

		private static SecurityProtocolType GetTlsVersionFromConfiguration()
		{
			string tlsVersionsString = Settings.Default.AllowedTlsVersions;
			// Starts from SystemDefault, and names that fail to parse are skipped, so an empty or
			// invalid setting leaves SystemDefault.
			var result = SecurityProtocolType.SystemDefault;
			foreach (var versionString in tlsVersionsString.Split(','))
			{
				if (Enum.TryParse(versionString, true, out SecurityProtocolType tlsType))
					result |= tlsType;
			}

			return result;
		}

		internal class ProxyPromptInformation
		{
			public Uri RequestUri { get; }
			public Uri ProxyUri { get; }
			public string Realm { get; internal set; }
			public string AuthenticateHeaderParameter { get; internal set; }
			public string ResponseText { get; internal set; }

			internal ProxyPromptInformation(Uri requestUri, Uri proxyUri)
			{
				RequestUri = requestUri;
				ProxyUri = proxyUri;
			}
			public override string ToString()
			{
				return $"Request {RequestUri}, Proxy {ProxyUri}, Realm {Realm}, Header {AuthenticateHeaderParameter}, Response {ResponseText}";
			}
		}
	}
}
