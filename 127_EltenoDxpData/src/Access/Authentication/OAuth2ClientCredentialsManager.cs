/*
 * Keeps OAuth2 client registrations per issuer, both in memory and in an XML file under the local
 * application settings. Each registration is stored as encrypted JSON. The constructor loads the
 * file once; after that, StoreCredentials swaps in a new immutable collection under a lock and
 * rewrites the whole file. TryGetCredentials decrypts and parses an entry, then accepts it only if
 * its software statement matches the caller's. Blank-keyed or duplicate entries are dropped on
 * load, and a missing or malformed file yields an empty collection.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
using XmlElement = System.Xml.XmlElement;
using XmlNode = System.Xml.XmlNode;
using XmlNodeList = System.Xml.XmlNodeList;
using XmlWriter = System.Xml.XmlWriter;
using XmlWriterSettings = System.Xml.XmlWriterSettings;

namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Manages OAuth2 client registration information.
	/// </summary>
	internal sealed class OAuth2ClientCredentialsManager
	{
		[SuppressMessage("ReSharper", "AssignNullToNotNullAttribute", Justification = "By design.")]
		private sealed class UniqueSecretsCollection
		{
			private const string SecretsCollectionXmlLocalName = "secrets";
			private const string SecretXmlLocalName = "secret";
			private const string KeyXmlAttributeLocalName = "key";

			private readonly IEncryptor encryptor;
			private readonly ImmutableDictionary<string, EncryptedValue> secrets;

			private UniqueSecretsCollection(IEncryptor encryptor, ImmutableDictionary<string, EncryptedValue> secrets)
			{
				Robustness.ValidateArgumentNotNull(nameof(encryptor), encryptor);
				this.encryptor = encryptor;
				// A null map becomes the empty one, so lookups and writes need no null check.
				this.secrets = secrets ?? ImmutableDictionary<string, EncryptedValue>.Empty;
			}

			public static UniqueSecretsCollection Create(IEncryptor encryptor, XmlNode node)
			{
				// The null-conditional steps turn a null node or a missing secrets element into
				// the empty case below.
				XmlNodeList secretElements = node?.SelectSingleNode(SecretsCollectionXmlLocalName)?.SelectNodes(SecretXmlLocalName);
				if (secretElements == null)
				{
					Logger.Debug("No secrets found.");
					return new UniqueSecretsCollection(encryptor, null);
				}

				ImmutableDictionary<string, EncryptedValue>.Builder builder = ImmutableDictionary.CreateBuilder<string, EncryptedValue>();
				foreach (XmlElement secretElement in secretElements)
				{
					string key = secretElement.Attributes[KeyXmlAttributeLocalName]?.Value;
					Logger.DebugFormat("Reading secret with key '{0}'.", key);
					// Blank and repeated keys are skipped and the first occurrence wins: of two
					// secret elements keyed "a", only the first is kept.
					if (string.IsNullOrWhiteSpace(key))
					{
						Logger.Debug("Invalid key. Note that this secret will be skipped.");
					}
					else if (builder.ContainsKey(key))
					{
						Logger.Debug("The key already exists. Note that this secret will be skipped.");
					}
					else
					{
						builder.Add(key, new EncryptedValue(encryptor, secretElement));
					}
				}

				return new UniqueSecretsCollection(encryptor, builder.ToImmutable());
			}

			public static UniqueSecretsCollection Empty(IEncryptor encryptor)
			{
				return new UniqueSecretsCollection(encryptor, null);
			}

			public UniqueSecretsCollection AddSecret(string key, string unencryptedValue)
			{
				// SetItem replaces any existing value for the key, so storing twice for one issuer
				// keeps only the latest; encryption happens at insert time.
				ImmutableDictionary<string, EncryptedValue> secrets = this.secrets.SetItem(key, new EncryptedValue(this.encryptor, unencryptedValue));
				return new UniqueSecretsCollection(this.encryptor, secrets);
			}

			public bool TryGetDecryptedSecret(string key, out string decrypted)
			{
				if (!secrets.TryGetValue(key, out EncryptedValue encrypted))
				{
					decrypted = null;
					return false;
				}

				// A value that cannot be decrypted is reported the same way as a missing key.
				if (!encrypted.TryGetDecryptedValue(out decrypted))
				{
					decrypted = null;
					return false;
				}

				return true;
			}

			public void WriteToXml(XmlWriter writer)
			{
				writer.WriteStartElement(SecretsCollectionXmlLocalName);
				// Entries come out in ImmutableDictionary enumeration order, which is not defined,
				// so element order in the file may differ between saves.
				foreach (var keyValue in secrets)
				{
					writer.WriteStartElement(SecretXmlLocalName);
					writer.WriteAttributeString(KeyXmlAttributeLocalName, keyValue.Key);

					keyValue.Value.WriteToXml(writer);

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}
		}

		private sealed class EncryptedValue
		{
			private readonly IEncryptor encryptor;
			/// <summary>
			/// Holds only the ciphertext; the plain value is recovered on demand through the
			/// encryptor.
			/// </summary>
			private readonly string encryptedValue;
			private const string ValueXmlLocalName = "value";

			public EncryptedValue(IEncryptor encryptor, string unencryptedValue)
			{
				Robustness.ValidateArgumentNotNull(nameof(encryptor), encryptor);
				Robustness.ValidateArgumentNotNull(nameof(unencryptedValue), unencryptedValue);
				this.encryptor = encryptor;
				encryptedValue = this.encryptor.Encrypt(unencryptedValue);
			}

			public EncryptedValue(IEncryptor encryptor, XmlNode encryptedValueElement)
			{
				Robustness.ValidateArgumentNotNull(nameof(encryptor), encryptor);
				Robustness.ValidateArgumentNotNull(nameof(encryptedValueElement), encryptedValueElement);
				this.encryptor = encryptor;
				encryptedValue = encryptedValueElement.ReadElementString(ValueXmlLocalName, string.Empty);
			}

			public void WriteToXml(XmlWriter writer)
			{
				writer.WriteElementString(ValueXmlLocalName, encryptedValue);
			}

			public bool TryGetDecryptedValue(out string decrypted)
			{
				return encryptor.TryDecrypt(encryptedValue, out decrypted);
			}
		}

		private sealed class DefaultEncryptor : IEncryptor
		{
			public string Encrypt(string unencryptedValue)
			{
				return Cryptography.Encrypt(unencryptedValue, Cryptography.ApplicationType.Client);
			}

			public bool TryDecrypt(string encryptedValue, out string decryptedValue)
			{
				return Cryptography.TryDecrypt(encryptedValue, Cryptography.ApplicationType.Client, out decryptedValue, true);
			}
		}

		private const string OAuth2ClientCredentialsFileName = "ConnectorOAuth2ClientCredentials.xml";
		private static readonly ILog Logger = LogManager.GetLogger(typeof(OAuth2ClientCredentialsManager));

		/// <summary>
		/// Guards replacement of clientCredentials; TryGetCredentials reads the current reference
		/// without taking this lock.
		/// </summary>
		private readonly object syncRoot = new object();
		private UniqueSecretsCollection clientCredentials;

		public OAuth2ClientCredentialsManager(IEncryptor encryptor)
		{
			// A null encryptor falls back to the default client encryptor; the file is read only
			// here.
			clientCredentials = LoadCredentials(encryptor ?? new DefaultEncryptor());
		}

		/// <summary>
		/// Stores the registration information for the specified issuer.
		/// </summary>
		/// <param name="issuer">The issuer.</param>
		/// <param name="registrationInfo">The registration information.</param>
		public void StoreCredentials(Uri issuer, OAuth2ClientRegistrationInfo registrationInfo)
		{
			UniqueSecretsCollection clientCredentials;
			lock (syncRoot)
			{
				// Keyed by the issuer's original string, so URIs that differ only in form, such as
				// a trailing slash, are separate entries.
				clientCredentials = this.clientCredentials.AddSecret(issuer.OriginalString, registrationInfo.ToJson());
				this.clientCredentials = clientCredentials;
			}

			// The file is written outside the lock using the snapshot built inside it; the write
			// itself runs inside InternalIOUtilities.DoMutexOperation.
			PersistClientCredentials(clientCredentials);
		}

		/// <summary>
		/// Tries to get the OAuth2 client registration information for the specified issuer.
		/// The software statement must match.
		/// </summary>
		public bool TryGetCredentials(Uri issuer, string softwareStatement, out OAuth2ClientRegistrationInfo registrationInfo)
		{
			Robustness.ValidateArgumentNotNull(nameof(issuer), issuer);
			Robustness.ValidateArgumentNotNull(nameof(softwareStatement), softwareStatement);

			Logger.DebugFormat("Trying to get OAuth2 registration information for issuer '{0}'.", issuer);
			string issuerString = issuer.OriginalString;
			// Lookup uses the same OriginalString form that StoreCredentials writes.
			if (!clientCredentials.TryGetDecryptedSecret(issuerString, out string json))
			{
				Logger.Debug("Could not load OAuth2 registration information.");
				registrationInfo = null;
				return false;
			}

			OAuth2ClientRegistrationInfo info = null;
			try
			{
				info = OAuth2ClientRegistrationInfo.FromJson(json);
			}
			catch (ArgumentException ex)
			{
				// Parse failures are only logged; info stays null and the check below then rejects
				// it.
				Logger.Debug("Could not parse the OAuth2 registration information.", ex);
			}

			if (info?.SoftwareStatement == null)
			{
				Logger.Debug("The persisted OAuth2 registration information does not contain a software statement.");
				registrationInfo = null;
				return false;
			}

			// A registration stored under a different software statement is treated as absent.
			if (info.SoftwareStatement != softwareStatement)
			{
				Logger.Debug("The persisted OAuth2 registration information contains an outdated software statement.");
				registrationInfo = null;
				return false;
			}

			registrationInfo = info;

			return true;
		}

		private static UniqueSecretsCollection LoadCredentials(IEncryptor encryptor)
		{
			string filePath = Path.Combine(ProductConstants.GetLocalApplicationSettingsDirectory(), OAuth2ClientCredentialsFileName);
			if (!File.Exists(filePath))
			{
				Logger.Debug("No OAuth2 client credentials file found.");
				return UniqueSecretsCollection.Empty(encryptor);
			}

			try
			{
				Logger.DebugFormat("Loading OAuth2 client credentials from '{0}'.", filePath);
				var doc = SafeXmlHelper.LoadXmlDocument(filePath);
				return UniqueSecretsCollection.Create(encryptor, doc);
			}
			catch (System.Xml.XmlException ex)
			{
				// Only XmlException is caught here; other exceptions from loading propagate out of
				// the constructor.
				if (Logger.IsErrorEnabled)
				{
					Logger.Error($"Failed to load client credentials from '{filePath}'.", ex);
				}
			}

			// After a malformed file, the in-memory collection starts empty, and the next
			// StoreCredentials overwrites the file.
			return UniqueSecretsCollection.Empty(encryptor);
		}

		private static void PersistClientCredentials(UniqueSecretsCollection clientCredentials)
		{
			string filePath = Path.Combine(ProductConstants.GetLocalApplicationSettingsPath(), OAuth2ClientCredentialsFileName);
			Logger.DebugFormat("Saving OAuth2 client credentials to '{0}'.", filePath);
			InternalIOUtilities.DoMutexOperation("Serialize ConnectorOAuth2ClientCredentials.xml", () =>
			{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				// XmlWriter.Create rewrites the file from the start, so each save replaces its
				// whole contents with the current snapshot.
				using (XmlWriter writer = XmlWriter.Create(filePath, settings))
				{
					writer.WriteStartDocument();
					clientCredentials.WriteToXml(writer);
					writer.WriteEndDocument();
				}
			});
		}
	}
}
