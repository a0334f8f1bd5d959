/*
 * Checks that the supplied credentials fit the authentication mode, keeps the connection settings,
 * and derives a sharing key once by hashing a canonical text of URI, compression flag, mode, user
 * name and password or token. CreateConfig later turns the stored values into a LiveView
 * ConnectionConfig whose authentication object is chosen by the mode. Two configs built from the
 * same inputs get the same hash string, which is how callers can recognise connections that may be
 * shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Elteno.Dxp.Internal.Utilities;
using DraraNor.LiveView.API;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal sealed class DraraNorLdmConnectionConfig
	{
		private readonly bool useCompression;

		public DraraNorLdmConnectionConfig(LiveViewURI uri, bool useCompression, DataAdapterAuthenticationMethod authenticationMode, IThreadSettings threadSettings, AdapterCredentials credentials)
		{
			// Credentials are required for the two modes listed here, and any other mode must get
			// null credentials, otherwise construction throws before any property is set.
			if (authenticationMode == DraraNorLdmAuthenticationMethods.UsernamePassword || authenticationMode == DraraNorLdmAuthenticationMethods.TibcoCloudAuthentication)
			{
				Robustness.Validate(credentials != null, "Expected credentials to be supplied.");
			}
			else if (credentials != null)
			{
				throw ExceptionHelper.InvalidOperation("Did not expect credentials to be supplied.");
			}
			LiveViewUri = uri;
			this.useCompression = useCompression;
			Credentials = credentials;
			ThreadSettings = threadSettings;
			AuthenticationMode = authenticationMode;
			// Computed after validation and never recomputed, so the key stays fixed for the
			// object's lifetime.
			SharingKey = GetConnectionKey(uri, useCompression, authenticationMode, credentials);
		}

		public LiveViewURI LiveViewUri { get; }

		public AdapterCredentials Credentials { get; }

		public SharedConnectionKey SharingKey { get; }

		public IThreadSettings ThreadSettings { get; }

		public DataAdapterAuthenticationMethod AuthenticationMode { get; }

		/// <summary>
		/// Builds a new ConnectionConfig on every call; for a mode outside the three handled below,
		/// Authentication is left unset.
		/// </summary>
		public ConnectionConfig CreateConfig()
		{
			var config = new ConnectionConfig(LiveViewUri)
			{
				RequestAggregateMarks = true,
				UseCompression = useCompression,
			};
			AdapterCredentialsValue credentialsValue = AdapterCredentialsValue.Create(Credentials);
			if (AuthenticationMode == DraraNorLdmAuthenticationMethods.UsernamePassword)
			{
				config.Authentication = new LiveViewBasicAuth(credentialsValue.Username, credentialsValue.Password);
			}
			else if (AuthenticationMode == DraraNorLdmAuthenticationMethods.WindowsAuthentication)
			{
				// This branch reads nothing from credentialsValue.
				config.Authentication = new LiveViewKerberosNtlmAuth {UseKerberosTickets = true};
			}
			else if (AuthenticationMode == DraraNorLdmAuthenticationMethods.TibcoCloudAuthentication)
			{
				AdapterToken token = credentialsValue.Token;
				config.Authentication = new LiveViewBearerAuth {Token = token.AccessToken};
			}
			return config;
		}

		private static SharedConnectionKey GetConnectionKey(LiveViewURI liveViewUri, bool useCompression, DataAdapterAuthenticationMethod authenticationMode, AdapterCredentials credentials)
		{
			var username = string.Empty;
			var password = string.Empty;
			if (credentials == null)
			{
				// With Windows authentication and no credentials, the current thread principal's
				// name goes into the key, so different Windows users get different keys for the
				// same URI.
				if (authenticationMode == DraraNorLdmAuthenticationMethods.WindowsAuthentication && Thread.CurrentPrincipal?.Identity != null)
				{
					username = Thread.CurrentPrincipal.Identity.Name;
				}
				else
				{
					username = string.Empty;
				}
			}
			else
			{
				// Basic credentials fill both user name and password; a token puts its access
				// token in the password slot and leaves the user name empty.
				AdapterCredentialsExtensions.Handle(credentials, (BasicAdapterCredentials x) =>
				{
					username = x.Username;
					password = x.Password;
				}, (AdapterToken x) => password = x.AccessToken);
			}

			string uri = Format(liveViewUri);

			// The password or token is included in the string that is hashed for the sharing key.
			var content = new Dictionary<string, string>
			{
				["URI"] = uri,
				["UseCompression"] = useCompression.ToString(),
				["AuthMode"] = authenticationMode.ToString(),
				["Username"] = username,
				["Password"] = password
			};

			string name = $"{username}@{uri} ({authenticationMode})";
			string cacheKeyInput = string.Join("&", content.Select(kvp => kvp.Key + "=" + kvp.Value));

			byte[] bytes = Encoding.UTF8.GetBytes(cacheKeyInput);
			using (var sha256 = SHA256.Create())
			{
				// SHA-256 yields 32 bytes, giving a 44-character Base64 string.
				return new SharedConnectionKey(Convert.ToBase64String(sha256.ComputeHash(bytes)), name);
			}
		}

		private static string Format(LiveViewURI uri)
		{
			string protocol = uri.UseSSL ? "lvs://" : "lv://";
			string path = string.IsNullOrEmpty(uri.Path) ? string.Empty : "/" + uri.Path;
			string parameters = uri.Parameters.Any()
				? "?" + string.Join("&", uri.Parameters.Select(p => p.Key + "=" + p.Value))
				: string.Empty;

			return $"{protocol}{uri.HostName}:{uri.Port}{path}{parameters}";
		}
	}
}
