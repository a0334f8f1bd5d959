/*
 * Holds the immutable settings for a SAP BW connection addressed by application server, client and
 * system number, on top of the shared fields kept by the base settings class. Instances are built
 * either from explicit values or from an XML element, and WriteToXmlCore writes the same attribute
 * names back. The other overrides turn the settings into display pairs, a data source description,
 * a connection id used to key pooled connections, and a patched query execution info.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SapBw {
	[ImmutableObject(true)]
	internal sealed class SapBwApplicationServerConnectionSettings : SapBwConnectionSettings {
		/// <summary>
		/// Static, so it serializes CreateConnectionIdCore across all instances; that also keeps
		/// the shared static Sha512Provider to one thread at a time.
		/// </summary>
		private static readonly object myLock = new object();

		private const string ServerAddressAttributeName = "ServerName";
		private const string ClientAttributeName = "Client";
		private const string SystemNumberAttributeName = "SystemNumber";

		public SapBwApplicationServerConnectionSettings(string serverAddress, string client,
			string systemNumber, string sncPartnerName, string language, bool integratedSecurity,
			string catalogName, string cubeName, string cubeDisplayName, bool? rsrMdxFunctions, int operationTimeout)
			: base(SapBwConnectionType.ApplicationServer, language, integratedSecurity, sncPartnerName,
				catalogName, cubeName, cubeDisplayName, rsrMdxFunctions, operationTimeout) {
			// Null arguments become empty strings, so the three properties are never null.
			ServerAddress = serverAddress ?? string.Empty;
			Client = client ?? string.Empty;
			SystemNumber = systemNumber ?? string.Empty;
		}


		public SapBwApplicationServerConnectionSettings(XmlElement element)
			: base(SapBwConnectionType.ApplicationServer, element) {
			// A missing attribute yields an empty string, matching the null handling of the other
			// constructor.
			ServerAddress = XmlExtensions.ReadAttribute(element, ServerAddressAttributeName, string.Empty);
			Client = XmlExtensions.ReadAttribute(element, ClientAttributeName, string.Empty);
			SystemNumber = XmlExtensions.ReadAttribute(element, SystemNumberAttributeName, string.Empty);
		}

		/// <summary>
		/// Gets the Server Address
		/// </summary>
		public string ServerAddress { get; }

		/// <summary>
		/// Gets the Client
		/// </summary>
		public string Client { get; }

		/// <summary>
		/// Gets the SystemNumber
		/// </summary>
		public string SystemNumber { get; }

		protected override void WriteToXmlCore(XmlWriter writer) {
			writer.WriteAttributeString(ConnectionTypeAttributeName, ApplicationServerConnectionType);
			writer.WriteAttributeString(ServerAddressAttributeName, ServerAddress);
			writer.WriteAttributeString(CatalogNameAttributeName, DatabaseName);
			writer.WriteAttributeString(CubeNameAttributeName, CubeName);
			writer.WriteAttributeString(ClientAttributeName, Client);
			writer.WriteAttributeString(SystemNumberAttributeName, SystemNumber);
			writer.WriteAttributeString(SncPartnerNameAttributeName, SncPartnerName);
			writer.WriteAttributeString(LanguageAttributeName, Language);
			writer.WriteAttributeString(IntegratedSecurityAttributeName, XmlConvert.ToString(IntegratedSecurity));
			writer.WriteAttributeString(CubeDisplayNameAttributeName, CubeDisplayName);
			// The attribute is left out entirely when the flag is unset, so null stays
			// distinguishable from false in the written XML.
			if (RsrMdxFunctions != null) {
				writer.WriteAttributeString(RsrMdxFunctionsAttributeName, RsrMdxFunctions.Value ? "true" : "false");
			}
			writer.WriteAttributeString(OperationTimeoutXmlAttrName,
				OperationTimeout.ToString(CultureInfo.InvariantCulture));
			// Records whether the timeout equals SapBwClientManager.DefaultOperationTimeout: equal
			// values write "true", any other value writes "false".
			writer.WriteAttributeString(OperationTimeoutDefaultXmlAttrName,
				OperationTimeout == SapBwClientManager.DefaultOperationTimeout ? "true" : "false");

		}

		protected override AdapterDisplayInfo ToAdapterDisplayInfoCore() {
			// An empty CubeDisplayName shows the authentication method as NA; otherwise integrated
			// security selects Windows authentication and anything else SAP BW authentication.
			var authMethod = string.IsNullOrEmpty(CubeDisplayName) ? Resources.NA :
				IntegratedSecurity ? Resources.WindowsAuthentication :
				Resources.SapBwAuthentication;

			return new AdapterDisplayInfo(new[] {
				new LocalizedKeyValuePair(Resources.Server, ServerAddress),
				new LocalizedKeyValuePair(Resources.Client, Client),
				new LocalizedKeyValuePair(Resources.SystemNumber, SystemNumber),
				new LocalizedKeyValuePair(Resources.SncPartnerName,
					string.IsNullOrEmpty(SncPartnerName) ? Resources.NA : SncPartnerName),
				new LocalizedKeyValuePair(Resources.Language, Language),
				new LocalizedKeyValuePair(Resources.AuthenticationMethod, authMethod),
				new LocalizedKeyValuePair(Resources.Catalog, DatabaseName),
				new LocalizedKeyValuePair(Resources.CubeOrQuery,
					string.IsNullOrEmpty(CubeDisplayName) ? CubeName : CubeDisplayName)
			});
		}

		protected override DataSourceInfo ToDataSourceInfoCore() {
			// The second argument fixes the key order as Server, Client, SystemNumber, Database,
			// which differs from the insertion order of the dictionary.
			return new DataSourceInfo(new Dictionary<string, string> {
				["Server"] = ServerAddress,
				["Database"] = DatabaseName,
				[SystemNumberAttributeName] = SystemNumber,
				[ClientAttributeName] = Client
			}, new[] { "Server", ClientAttributeName, SystemNumberAttributeName, "Database" });
		}

		private static readonly SHA512CryptoServiceProvider Sha512Provider = new SHA512CryptoServiceProvider();

		protected override string CreateConnectionIdCore(AdapterCredentialsValue authenticationSettings) {
			lock (myLock) {
				// Fields are joined with the U+001F unit separator; for example server s, client
				// 100, system 00 and language EN give those four values separated by U+001F before
				// the credential part is added.
				var sb = new StringBuilder(1024);
				sb.Append(ServerAddress)
					.Append("\u001f")
					.Append(Client)
					.Append("\u001f")
					.Append(SystemNumber)
					.Append("\u001f")
					.Append(Language);
				// With credentials, the username follows the language directly and a SHA-512 hash
				// of the UTF-16 password follows after a separator, so the plain password never
				// enters the id.
				if (authenticationSettings != null) {
					sb.Append(authenticationSettings.Username);
					var rawPassword = new byte[] { };
					try {
						var unicode = Encoding.Unicode;
						rawPassword = unicode.GetBytes(authenticationSettings.Password);
						var hashedPassword = Sha512Provider.ComputeHash(rawPassword);
						// The hash bytes are decoded as UTF-16 text only so they can be appended;
						// the id is used as an opaque key.
						sb.Append("\u001f").Append(unicode.GetString(hashedPassword));
						return sb.ToString();
					}
					finally {
						// Runs before the return above completes, and also when encoding or
						// hashing throws, wiping the plain password bytes.
						Array.Clear(rawPassword, 0, rawPassword.Length);
					}
				} else {
					// Without credentials the id ends with the SNC partner name and the current
					// Windows account name, so different Windows users get different ids.
					sb.Append(SncPartnerName).Append("\u001f")
						.Append(System.Security.Principal.WindowsIdentity.GetCurrent().Name);
				}

				return sb.ToString();
			}
		}

		protected override MutableQueryExecutionInfo UpdateCore(MutableQueryExecutionInfo mutableQueryExecutionInfo) {
			// Copies the incoming attributes and overrides four keys; Database becomes the
			// MDX-safe catalog and cube names joined by a dot, e.g. catalog C and cube Q give the
			// safe form of C, a dot, then the safe form of Q.
			var patchedDataSourceInfo =
				new ReadOnlyAttributes(new Dictionary<string, string>(mutableQueryExecutionInfo.DataSourceInfo) {
					[CatalogNameAttributeName] = DatabaseName,
					[CubeNameAttributeName] = CubeName,
					["Database"] = DatabaseName.MakeMdxSafeName() + "." + CubeName.MakeMdxSafeName(),
					["Server"] = ServerAddress
				});
			mutableQueryExecutionInfo.DataSourceInfo
				= patchedDataSourceInfo;
			return mutableQueryExecutionInfo;
		}
	}
}
