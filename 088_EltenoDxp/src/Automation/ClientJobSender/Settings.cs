/*
 * Reads typed values from the executable's appSettings and resolves secrets and the client
 * certificate from them. Each secret has a root key and two encrypted variants formed by adding a
 * suffix: GetEncryptedString accepts exactly one of the three and decrypts the chosen variant. The
 * three secret properties and GetCertificate cache their first result in static fields, so later
 * calls reuse it without reading the config again. EncryptPassword is the command-line path that
 * works the other way: it takes plain-text secrets from the config, writes encrypted copies for
 * either the user or the machine, blanks the plain text and saves the file.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.ClientJobSender
{
	/// <summary>
	/// Public constants are appSettings keys that callers read through the GetAppConfigSetting
	/// overloads; the private ones are only read by the secret and certificate helpers below.
	/// </summary>
	internal static class Settings
	{
		#region Settings
		public const string LoggingLevel = "Elteno.Logging.Level";

		public const string ServerRequestTimeout = "Elteno.Server.RequestTimeoutSeconds";

		public const string SendExpect100Continue = "Elteno.Server.SendExpect100Continue";

		public const string HttpRetryDelayMs = "Elteno.Server.RetryDelayMs";

		public const string HttpRetryCount = "Elteno.Server.RetryCount";

		public const string UseKeepAliveOnConnections = "Elteno.Server.UseKeepAliveOnConnections";

		public const string ProxyUserName = "Elteno.Server.Proxy.UserName";

		public const string ProxyPasswordPath = "Elteno.Server.Proxy.Password";

		public const string MinPollIntervalMs = "Elteno.MinPollIntervalMs";

		public const string MaxPollIntervalMs = "Elteno.MaxPollIntervalMs";

		public const string MaxJobExecutionTime = "Elteno.MaxJobExecutionTimeSeconds";

		public const string AllowedCertificateValidationErrors = "Elteno.AllowedCertificateValidationErrors";

		public const string AllowedTlsVersions = "Elteno.AllowedTlsVersions";

		public const string BasicUserName = "Elteno.Authentication.Basic.UserName";

		private const string BasicPasswordPath = "Elteno.Authentication.Basic.Password";

		public const string OAuth2ClientId = "Elteno.Authentication.OAuth2.ClientId";

		private const string OAuth2ClientSecretPath = "Elteno.Authentication.OAuth2.ClientSecret";

		/// <summary>
		/// A suffix is added to a root secret key to form the key for an encrypted value, so the
		/// config must use this exact text, for example the Basic password key followed by
		/// ".EncryptedUserscope".
		/// </summary>
		private const string EncryptedUserScopeSuffix = ".EncryptedUserscope";

		private const string EncryptedMachineScopeSuffix = ".EncryptedMachineScope";

		public const string CertificateEnabled = "Elteno.Authentication.ClientCertificate.Enabled";

		private const string CertificateStoreLocation = "Elteno.Authentication.ClientCertificate.StoreLocation";

		private const string CertificateStoreName = "Elteno.Authentication.ClientCertificate.StoreName";

		private const string CertificateSerialNumber = "Elteno.Authentication.ClientCertificate.SerialNumber";

		private const string CertificateMustBeValid = "Elteno.Authentication.ClientCertificate.RequireValidCertificate";

		/// <summary>
		/// Set by the first GetCertificate call that finds a certificate; nothing shown here ever
		/// clears it.
		/// </summary>
		private static X509Certificate2 cachedClientCertificate = null;

		/// <summary>
		/// Null means the value has not been loaded yet. An unset secret comes back from
		/// GetEncryptedString as an empty string, which is not null, so it is cached as well.
		/// </summary>
		private static string basicPassword = null;
		public static string BasicPassword
		{ 
			get 
			{
				if (basicPassword == null)
				{
					basicPassword = GetEncryptedString(BasicPasswordPath);
				}
				return basicPassword;
			}
		}

		private static string oauth2ClientSecret = null;
		public static string OAuth2ClientSecret
		{
			get
			{
				if (oauth2ClientSecret == null)
				{
					oauth2ClientSecret = GetEncryptedString(OAuth2ClientSecretPath);
				}
				return oauth2ClientSecret;
			}
		}

		private static string proxyPassword = null;
		public static string ProxyPassword 
		{
			get 
			{
				if (proxyPassword == null)
				{
					proxyPassword = GetEncryptedString(ProxyPasswordPath);
				}
				return proxyPassword;
			}
		}
		#endregion
		
		/// <summary>
		/// Encrypts every one of the three secret keys whose plain-text value is non-blank.
		/// EncryptAndSet either returns Success or throws, so ret ends up as Success if at least
		/// one key was encrypted.
		/// </summary>
		public static Program.ExitCode EncryptPassword(CommandLineManager cmd)
		{
			Global.ValidateArgumentNotNull("cmd", cmd);

			Program.ExitCode ret = Program.ExitCode.NotSet;

			if (!string.IsNullOrWhiteSpace(GetAppConfigSetting(OAuth2ClientSecretPath, null)))
			{
				ret = EncryptAndSet(cmd, OAuth2ClientSecretPath);
			}

			if (!string.IsNullOrWhiteSpace(GetAppConfigSetting(BasicPasswordPath, null)))
			{
				ret = EncryptAndSet(cmd, BasicPasswordPath);
			}

			if (!string.IsNullOrWhiteSpace(GetAppConfigSetting(ProxyPasswordPath, null)))
			{
				ret = EncryptAndSet(cmd, ProxyPasswordPath);
			}

			// Still NotSet here means no plain-text secret was found, so there was nothing to
			// encrypt.
			if (ret != Program.ExitCode.NotSet)
			{
				// No error.
				return ret;
			}

			Logger.Console(Global.FormatInvariant("\nERROR: To encrypt '{0}', '{1}' or '{2}': add the plain text password/secret to the configuration file and run the command again.\n",
				BasicPasswordPath, OAuth2ClientSecretPath, ProxyPasswordPath), Logger.Level.Error);
			return Program.ExitCode.CommandLineParameterError;
		}

		/// <summary>
		/// Plain text is read through ConfigurationManager, while the write goes through a
		/// separately opened, editable Configuration. cmd.EncryptPasswordWithUserScope selects
		/// which suffix and which Cryptography.ApplicationType are used. An existing encrypted
		/// entry is overwritten; otherwise a new one is added.
		/// </summary>
		private static Program.ExitCode EncryptAndSet(CommandLineManager cmd, string rootPath)
		{
			Global.ValidateArgumentNotNull("cmd", cmd);
			Global.ValidateArgumentNotNullOrEmptyString("rootPath", rootPath);

			string password = GetAppConfigSetting(rootPath, null);
			// EncryptPassword checks this condition before calling, so the exception only happens
			// when this method is called with an empty key.
			if (string.IsNullOrWhiteSpace(password))
            {
                string message = "Plain text to encrypt not set: " + rootPath;
				throw new InvalidOperationException(message);
            }
            
			// ConfigurationUserLevel.None opens the application-level config file of the
			// executable, which is the file Save later writes back.
			Configuration exeConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			KeyValueConfigurationCollection appSettings = exeConfig.AppSettings.Settings;
			if (cmd.EncryptPasswordWithUserScope)
			{
				string encryptedUserScopeSettingName = rootPath + EncryptedUserScopeSuffix;
				Logger.Console("Encrypting '{0}' using the current Windows user account to '{1}'.", rootPath, encryptedUserScopeSettingName);
				if (appSettings[encryptedUserScopeSettingName] != null)
				{
					appSettings[encryptedUserScopeSettingName].Value = Cryptography.Encrypt(password, Cryptography.ApplicationType.SingleUser);
				}
				else { appSettings.Add(encryptedUserScopeSettingName, Cryptography.Encrypt(password, Cryptography.ApplicationType.SingleUser)); }
			}
			else
			{
				string encryptedMachineScopeSettingName = rootPath + EncryptedMachineScopeSuffix;
				Logger.Console("Encrypting '{0}' using the current Machine account to '{1}'.", rootPath, encryptedMachineScopeSettingName);
				if (appSettings[encryptedMachineScopeSettingName] != null)
				{
					appSettings[encryptedMachineScopeSettingName].Value = Cryptography.Encrypt(password, Cryptography.ApplicationType.MultiUser);
				}
				else { appSettings.Add(encryptedMachineScopeSettingName, Cryptography.Encrypt(password, Cryptography.ApplicationType.MultiUser)); }
			}

			// Clear the unecrypted password in the config file.
			appSettings[rootPath].Value = string.Empty;

			Logger.Console("Saving encrypted configuration file.", Logger.Level.Info);
			// ConfigurationSaveMode.Modified writes only the entries that changed, which are the
			// new encrypted value and the blanked plain-text key.
			exeConfig.Save(ConfigurationSaveMode.Modified);

			return Program.ExitCode.Success;
		}

		#region Local Settings Helper Methods
		/// <summary>
		/// A missing or blank value returns the default silently. Text that is not an integer, such
		/// as "abc", logs a warning and also returns the default, so a typo never stops startup.
		/// </summary>
		public static int GetAppConfigSetting(string name, int defaultValue)
		{
			Global.ValidateArgumentNotNullOrEmptyString("name", name);

			string valueString = ConfigurationManager.AppSettings[name];
			if (!string.IsNullOrWhiteSpace(valueString))
			{
				if (int.TryParse(valueString, out int ret))
				{
					return ret;
				}

				Logger.Warning("Settings", "Failed to parse int setting '{0}', value {1}.", name, valueString);
			}

			return defaultValue;
		}
		
		/// <summary>
		/// bool.TryParse only accepts "true" or "false" in any letter case. Values such as "1" or
		/// "yes" log a warning and fall back to the default.
		/// </summary>
		public static bool GetAppConfigSetting(string name, bool defaultValue)
		{
			Global.ValidateArgumentNotNullOrEmptyString("name", name);

			string valueString = ConfigurationManager.AppSettings[name];
			if (!string.IsNullOrWhiteSpace(valueString))
			{
				if (bool.TryParse(valueString, out bool ret))
				{
					return ret;
				}
				
				Logger.Warning("Settings", "Failed to parse bool setting '{0}', value {1}.", name, valueString);
			}

			return defaultValue;
		}

		/// <summary>
		/// A whitespace-only value counts as missing, and a value that is present is returned
		/// untrimmed. When null is passed as the default, callers can tell whether the key is
		/// present, which is how EncryptPassword and GetEncryptedString use it.
		/// </summary>
		public static string GetAppConfigSetting(string name, string defaultValue)
		{
			Global.ValidateArgumentNotNullOrEmptyString("name", name);

			string valueString = ConfigurationManager.AppSettings[name];
			if (!string.IsNullOrWhiteSpace(valueString))
			{
				return valueString;
			}

			return defaultValue;
		}


		/// <summary>
		/// Returns the cached certificate if there is one. Otherwise it validates the settings,
		/// opens the configured store read-only, searches by serial number and caches the first
		/// match. Every failure throws and caches nothing, so the next call tries again.
		/// </summary>
		public static X509Certificate2 GetCertificate()
		{
			// Client certificates are expensive to initialize, so cache the object.
			if (cachedClientCertificate != null)
			{
				return cachedClientCertificate;
			}

			string storeLocation = ConfigurationManager.AppSettings[CertificateStoreLocation];
			string storeName = ConfigurationManager.AppSettings[CertificateStoreName];
			string serialNumber = ConfigurationManager.AppSettings[CertificateSerialNumber];
			bool enabled = GetAppConfigSetting(Settings.CertificateEnabled, false);
			// The default is true, and the value is passed as the validOnly argument of Find, so
			// unless it is turned off, certificates that fail validation are not matched.
			bool mustBeValid = GetAppConfigSetting(Settings.CertificateMustBeValid, true);

			Logger.Debug("JobServiceHandler", "Getting certificate '{0}' '{1}' '{2}', enabled {3}, must be valid {4}.", storeLocation, storeName, serialNumber, enabled, mustBeValid);
			// Client certificates must be enabled, and the location, the store name and the serial
			// number must all be non-blank, before the store is opened.
			if (!enabled || String.IsNullOrWhiteSpace(storeLocation) ||
				String.IsNullOrWhiteSpace(storeName) ||
				String.IsNullOrWhiteSpace(serialNumber))
			{
				throw new ConfigurationErrorsException("Worker certificate configuration is not correct. " +
					"Client certificates is not enabled or StoreName, StoreName or SerialNumber is missing in configuration file.");
			}

			// Parsing ignores letter case, so "my" gives StoreName.My and "localmachine" gives
			// StoreLocation.LocalMachine. Unknown text throws InvalidEnumArgumentException.
			StoreName certificateStoreName = ParseEnum<StoreName>(storeName, CertificateStoreName);
			StoreLocation certificateStoreLocation = ParseEnum<StoreLocation>(storeLocation, CertificateStoreLocation);

			var store = new X509Store(certificateStoreName, certificateStoreLocation);
			using (store)
			{
				store.Open(OpenFlags.ReadOnly);

				// Listing every certificate calls Verify on each one, so this is done only when
				// debug logging is on.
				if (Logger.IsLevelEnabled(Logger.Level.Debug))
				{
					X509Certificate2Enumerator certificateEnumerator = store.Certificates.GetEnumerator();
					while (certificateEnumerator.MoveNext())
					{
						var cert = certificateEnumerator.Current;
						Logger.Debug("Settings", "Looking for certificate to use: {0}.", GetCertificateDebugInformation(cert));
					}
				}

				// If more than one certificate matches, the store's order decides which one is
				// cached.
				X509Certificate2Collection foundCerts = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, mustBeValid);
				if (foundCerts.Count == 0)
				{
					throw new ConfigurationErrorsException("Client certificate configuration is not correct. " +
						"Certificate not found. Either the certificate do not exist with the configured information"
						+ " or the certificate is not valid. Enable debug logging to see what certificates are in the store that is configured.");
				}
				
				cachedClientCertificate = foundCerts[0];
				return cachedClientCertificate;
			}
		}

		/// <summary>
		/// Enum.TryParse with ignoreCase set to true also accepts numeric text. On failure, the
		/// exception message lists all values of T so the setting can be corrected.
		/// </summary>
		public static T ParseEnum<T>(string str, string settingName) where T : struct
		{
			if (Enum.TryParse(str, true, out T parsedEnum))
			{
				return parsedEnum;
			}

			throw new InvalidEnumArgumentException(Global.FormatInvariant(Properties.Resources.SettingsEnumParseError, str, settingName, string.Join(", ", (T[])Enum.GetValues(typeof(T)))));
		}
		
		/// <summary>
		/// Only blank input falls back to the default. A non-blank value that cannot be parsed
		/// still throws through ParseEnum.
		/// </summary>
		public static T TryParseEnum<T>(string str, T defaultValueIfEmpty, string settingName) where T : struct
		{
			if (string.IsNullOrWhiteSpace(str))
			{
				return defaultValueIfEmpty;
			}

			return ParseEnum<T>(str, settingName);
		}
		#endregion Local Settings Helper Methods
		
		/// <summary>
		/// The plain-text value is checked first, then the user-scope value, then the machine-scope
		/// value, and at most one may be set. For example, setting both plain text and machine
		/// scope throws ConfigurationErrorsException. User scope alone is decrypted as SingleUser,
		/// machine scope alone as MultiUser, and none at all returns an empty string.
		/// </summary>
		private static string GetEncryptedString(string rootPath)
		{
			Global.ValidateArgumentNotNullOrEmptyString("rootPath", rootPath);

			string plainText = GetAppConfigSetting(rootPath, null);
			string encryptedUserScopeSettingName = rootPath + EncryptedUserScopeSuffix;
			string encryptedMachineScopeSettingName = rootPath + EncryptedMachineScopeSuffix;

			string encryptedUserScopeText = GetAppConfigSetting(encryptedUserScopeSettingName, null);
			string encryptedMachineScopeText = GetAppConfigSetting(encryptedMachineScopeSettingName, null);

			string errorMessage = Global.FormatInvariant("Setting file can only contain values one of the settings: '{0}', '{1}', '{2}'.",
				rootPath, encryptedUserScopeSettingName, encryptedMachineScopeSettingName);

			// If plaintext is set..
			if (!string.IsNullOrEmpty(plainText))
			{
				if (!string.IsNullOrEmpty(encryptedUserScopeText) || !string.IsNullOrEmpty(encryptedMachineScopeText))
				{
					throw new ConfigurationErrorsException(errorMessage);
				}

				return plainText;
			}

			// If encrypted user scope is set..
			if (!string.IsNullOrEmpty(encryptedUserScopeText))
			{
				if (!string.IsNullOrEmpty(encryptedMachineScopeText))
				{
					throw new ConfigurationErrorsException(errorMessage);
				}

				Logger.Console("Decrypting password using the current Windows user account.", Logger.Level.Info);

				return Cryptography.Decrypt(encryptedUserScopeText, Cryptography.ApplicationType.SingleUser);
			}

			// if encrypted machine scope is set..
			if (!string.IsNullOrEmpty(encryptedMachineScopeText))
			{
				Logger.Console("Decrypting password using the current Machine account.", Logger.Level.Info);
				return Cryptography.Decrypt(encryptedMachineScopeText, Cryptography.ApplicationType.MultiUser);
			}

			// Settings are not set.
			return string.Empty;
		}

		/// <summary>
		/// Builds a single-line description for debug logs. X509Certificate2 instances get the
		/// detailed branch, which includes the result of Verify; other certificate types only get
		/// subject, issuer, serial number and expiry.
		/// </summary>
		private static string GetCertificateDebugInformation(X509Certificate certificate)
		{
			if (certificate == null)
			{
				return "NULL";
			}

			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			if (certificate is X509Certificate2 cert2)
			{
				builder.Append("Friendly Name: " + cert2.FriendlyName);
				builder.Append(", Name: " + cert2.GetNameInfo(X509NameType.SimpleName, false));
				builder.Append(", SubjectName: " + cert2.SubjectName.Name);
				builder.Append(", Issuer: " + cert2.IssuerName.Name);
				builder.Append(", SerialNumber: " + cert2.SerialNumber);
				builder.Append(", Has private key: " + cert2.HasPrivateKey.ToString());
				builder.Append(", Verified: " + cert2.Verify().ToString());
				builder.Append(", NotAfter: " + cert2.NotAfter.ToString());
				builder.Append(", NotBefore: " + cert2.NotBefore.ToString());
				builder.Append(", Thumbprint: " + cert2.Thumbprint);
				builder.Append(", Version: " + cert2.Version.ToString());
				builder.Append(", Signature algorithm: " + cert2.SignatureAlgorithm.FriendlyName);
			}
			else
			{
				builder.Append(", Name: " + certificate.Subject);
				builder.Append(", Issuer: " + certificate.Issuer);
				builder.Append(", Serial Number: " + certificate.GetSerialNumberString());
				builder.Append(", Expiration Date: " + certificate.GetExpirationDateString());
			}

			return builder.ToString();
		}
	}
}
