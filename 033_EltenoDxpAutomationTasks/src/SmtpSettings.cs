/*
 * Maps the smtp configuration section to typed settings: TLS, timeout, port, and nested elements
 * for certificate-store lookup and authentication, each falling back to its declared default when
 * absent.
 */
using System.Configuration;
using System.Net;
using System.Security.Cryptography.X509Certificates;


namespace Elteno.Dxp.Automation.Tasks
{
	internal class SmtpSettings : ConfigurationSection
	{
		private SmtpSettings()
		{ }

		[ConfigurationProperty("useTls", DefaultValue = false)]
		public bool UseTls => (bool)this["useTls"];

		/// <summary>
		/// Configured values outside 5 to 5000 seconds, or ports outside 0 to 65535, fail
		/// validation when the section is read; the defaults are 100 seconds and port 25.
		/// </summary>
		[ConfigurationProperty("timeoutSeconds", DefaultValue = 100)]
		[IntegerValidator(MinValue = 5, MaxValue = 5000)]
		public int TimeoutSeconds => (int)this["timeoutSeconds"];

		[ConfigurationProperty("port", DefaultValue = 25)]
		[IntegerValidator(MinValue = 0, MaxValue = 65535)]
		public int Port => (int)this["port"];

		[ConfigurationProperty("certificates")]
		internal CertificateSettings Certificates
		{
			get => (CertificateSettings)this["certificates"];
			set => this["certificates"] = value;
		}

		[ConfigurationProperty("authentication")]
		internal AuthenticationSettings Authentication
		{
			get => (AuthenticationSettings)this["authentication"];
			set => this["authentication"] = value;
		}

		internal class AuthenticationSettings : ConfigurationElement
		{
			[ConfigurationProperty("useWindowsDefaultCredentials", DefaultValue = false)]
			public bool UseWindowsAuthentication => (bool)this["useWindowsDefaultCredentials"];

			[ConfigurationProperty("username", DefaultValue = "")]
			public string Username => (string)this["username"];

			[ConfigurationProperty("password", DefaultValue = "")]
			public string Password => (string)this["password"];

			/// <summary>
			/// Explicit credentials win: a NetworkCredential is built only when both username and
			/// password are non-empty. Otherwise Windows default network credentials are used if
			/// enabled, else null. For example, a username set with an empty password and
			/// useWindowsDefaultCredentials true gives the default credentials.
			/// </summary>
			public NetworkCredential Credentials
			{
				get
				{
					if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
					{
						return new NetworkCredential(Username, Password);
					}

					if (UseWindowsAuthentication)
					{
						return CredentialCache.DefaultNetworkCredentials;
					}

					return null;
				}
			}
		}

		internal class CertificateSettings : ConfigurationElement
		{
			[ConfigurationProperty("useCertificates", DefaultValue = false)]
			public bool UseCertificates => (bool)this["useCertificates"];

			/// <summary>
			/// The defaults select the personal store of the local machine; with no serial number
			/// configured, it reads as an empty string.
			/// </summary>
			[ConfigurationProperty("storeName", DefaultValue = StoreName.My)]
			public StoreName StoreName => (StoreName)this["storeName"];

			[ConfigurationProperty("storeLocation", DefaultValue = StoreLocation.LocalMachine)]
			public StoreLocation StoreLocation => (StoreLocation)this["storeLocation"];

			[ConfigurationProperty("serialNumber", DefaultValue = "")]
			public string SerialNumber => (string)this["serialNumber"];
		}
	}
}
