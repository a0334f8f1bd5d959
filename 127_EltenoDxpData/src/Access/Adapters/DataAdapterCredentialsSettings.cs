using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Data.Access.Modeling;

namespace Elteno.Dxp.Data.Access.Adapters
{
    [ImmutableObject(true)]
    internal sealed class DataAdapterCredentialsSettings : IXmlSerializableObject
    {
        #region Constants

        internal const string XmlLocalName = "DataAdapterCredentialsSettings";

        #endregion

        /// <summary>
        /// Indicates that no adapter credentials is needed.
        /// </summary>
        public static readonly DataAdapterCredentialsSettings NotApplicable = Create(DataAdapterAuthenticationMethod.None("NotApplicable", null));
        /// <summary>
        /// Used only by the XML constructor, to record which authentication method was resolved.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataAdapterCredentialsSettings));

        #region Constructors

        /// <summary>
        /// Private, so callers go through the factories, which fix the valid combinations: DontSave
        /// with no profile or credentials, SaveInAnalysis with embedded credentials, and UseProfile
        /// with a profile name.
        /// </summary>
        private DataAdapterCredentialsSettings(DataAdapterAuthenticationMethod authenticationMethod,
            CredentialsPersistenceOption persistenceOption, AdapterCredentialsProfileName profile, AdapterCredentials embeddedCredentials)
        {
            this.AuthenticationMethod = authenticationMethod;
            this.PersistenceOption = persistenceOption;
            this.Profile = profile;
            this.EmbeddedCredentials = embeddedCredentials;
        }

        public DataAdapterCredentialsSettings(XmlElement element, DataAdapter adapter)
        {
            // Only this flag describes authentication in the XML; the adapter maps it back to a
            // full method, so the method itself is never stored.
            bool usesDatabaseCredentials = UsesDatabaseCredentials(element);
            this.AuthenticationMethod = adapter.CompatibilityGetAuthenticationMethod(usesDatabaseCredentials);

            Logger.DebugFormat("Adapter type: {0}. Authentication method: '{1}' (use database credentials={2}).",
                adapter.TypeIdentifier, this.AuthenticationMethod.Name, usesDatabaseCredentials);

            // A missing PersistenceOption defaults to DontSave, and a name that is not a
            // CredentialsPersistenceOption makes Enum.Parse throw.
            this.PersistenceOption = (CredentialsPersistenceOption)Enum.Parse(typeof(CredentialsPersistenceOption), element.ReadElementString("PersistenceOption", CredentialsPersistenceOption.DontSave.ToString()));
            // A UseProfile setting keeps its profile only when the resolved method supports
            // profiles; otherwise the last branch leaves the profile empty.
            bool supportsCredentialProfiles = this.AuthenticationMethod.SupportsCredentialProfiles;
            if (this.PersistenceOption == CredentialsPersistenceOption.SaveInAnalysis)
            {
                // EncryptedPassword takes priority. Only when it is absent is the plain Password
                // element used, defaulting to an empty string.
                var encryptedPassword = XmlExtensions.ReadElementString(element, "EncryptedPassword", null);
                var password = encryptedPassword != null ? DeobfuscatePassword(encryptedPassword) : element.ReadElementString("Password", string.Empty);
                // For a StandInDataAdapter the stored values are always read as user id and
                // password, without consulting the authentication method.
                if (adapter is StandInDataAdapter)
                {
                    EmbeddedCredentials = new BasicAdapterCredentials(element.ReadElementString("UserId", string.Empty), password);
                }
                else
                {
                    // The second case builds user/password credentials and the fourth parses the
                    // stored text as a JSON token; no delegate is given for the first and third
                    // cases.
                    EmbeddedCredentials = AuthenticationMethod.Handle<AdapterCredentials>(null,
                        () => new BasicAdapterCredentials(element.ReadElementString("UserId", string.Empty), password),
                        null,
                        () => AdapterToken.FromJson(password));
                }
                // Embedded credentials and a profile never coexist, so the profile is empty here.
                // In the two branches below EmbeddedCredentials stays null.
                this.Profile = AdapterCredentialsProfileName.Empty;
            }
            else if (supportsCredentialProfiles && (this.PersistenceOption == CredentialsPersistenceOption.UseProfile))
            {
                // A missing Profile element gives an empty profile name.
                this.Profile = new AdapterCredentialsProfileName(element.ReadElementString("Profile", string.Empty));
            }
            else
            {
                this.Profile = AdapterCredentialsProfileName.Empty;
            }
        }

        #endregion

        public static DataAdapterCredentialsSettings Create(DataAdapterAuthenticationMethod authenticationMethod)
        {
            return new DataAdapterCredentialsSettings(authenticationMethod, CredentialsPersistenceOption.DontSave, AdapterCredentialsProfileName.Empty, null);
        }

        public static DataAdapterCredentialsSettings CreateWithEmbedded(DataAdapterAuthenticationMethod authenticationMethod, AdapterCredentials embeddedCredentials)
        {
            return new DataAdapterCredentialsSettings(authenticationMethod, CredentialsPersistenceOption.SaveInAnalysis, AdapterCredentialsProfileName.Empty, embeddedCredentials);
        }

        public static DataAdapterCredentialsSettings CreateWithProfile(DataAdapterAuthenticationMethod authenticationMethod, AdapterCredentialsProfileName profile)
        {
            return new DataAdapterCredentialsSettings(authenticationMethod, CredentialsPersistenceOption.UseProfile, profile, null);
        }

        /// <summary>
        /// Get-only properties assigned only in the constructors, which is what the ImmutableObject
        /// attribute declares.
        /// </summary>
        public DataAdapterAuthenticationMethod AuthenticationMethod { get; }
        public CredentialsPersistenceOption PersistenceOption { get; }
        public AdapterCredentialsProfileName Profile { get; }
        public AdapterCredentials EmbeddedCredentials { get; }

        public static bool UsesDatabaseCredentials(XmlElement element)
        {
            // A missing element reads as an empty string, which bool.Parse rejects by throwing;
            // WriteToXml always writes "True" or "False".
            return bool.Parse(XmlExtensions.ReadElementString(element, "UseDatabaseCredentials", string.Empty));
        }

        public static DataAdapterCredentialsSettings Create(
            CredentialsViewModel credentialsViewModel,
            DataAdapterAuthenticationMethod authenticationMethod,
            CredentialsPersistenceOption persistenceOption,
            AdapterCredentialsProfileName profile,
            TransientCredentialsBuilder transientCredentialsBuilder)
        {
            // The first and third cases never use credentials. The second and fourth read them
            // from the view model: with SaveInAnalysis they are embedded and the transient builder
            // is cleared, and with any other option they go only into transientCredentialsBuilder
            // while the settings carry a profile or nothing.
            return authenticationMethod.Handle(
                () =>
                {
                    // Clears credentials left from an earlier choice, so switching to a method
                    // without credentials drops them.
                    transientCredentialsBuilder.Credentials = null;
                    // Here SaveInAnalysis falls through to Create, so nothing is embedded for this
                    // case.
                    return persistenceOption == CredentialsPersistenceOption.UseProfile
                    ? CreateWithProfile(authenticationMethod, profile)
                    : Create(authenticationMethod);
                },
                () =>
                {
                    var credentials = credentialsViewModel.GetCredentials(authenticationMethod);

                    if (persistenceOption == CredentialsPersistenceOption.SaveInAnalysis)
                    {
                        transientCredentialsBuilder.Credentials = null;
                        return CreateWithEmbedded(authenticationMethod, credentials);
                    }
                    // With DontSave or UseProfile the credentials live only in the builder and
                    // never appear in the returned settings, so WriteToXml does not write them.
                    transientCredentialsBuilder.Credentials = credentials;
                    return persistenceOption == CredentialsPersistenceOption.UseProfile
                    ? CreateWithProfile(authenticationMethod, profile)
                    : Create(authenticationMethod);
                },
                () =>
                {
                    transientCredentialsBuilder.Credentials = null;
                    return persistenceOption == CredentialsPersistenceOption.UseProfile
                    ? CreateWithProfile(authenticationMethod, profile)
                    : Create(authenticationMethod);
                },
                () =>
                {
                    var credentials = credentialsViewModel.GetCredentials(authenticationMethod);

                    if (persistenceOption == CredentialsPersistenceOption.SaveInAnalysis)
                    {
                        transientCredentialsBuilder.Credentials = null;
                        return CreateWithEmbedded(authenticationMethod, credentials);
                    }
                    transientCredentialsBuilder.Credentials = credentials;
                    return persistenceOption == CredentialsPersistenceOption.UseProfile
                    ? CreateWithProfile(authenticationMethod, profile)
                    : Create(authenticationMethod);
                });
        }

        public CredentialsViewModel CreateViewModel(AdapterCredentials transientCredentials)
        {
            // True only for the method's second case, the same value WriteToXml stores as
            // UseDatabaseCredentials.
            var usesDatabaseCredentials = this.AuthenticationMethod.Handle<bool>(null, () => true, null, null);
            // Embedded credentials take precedence over the transient ones passed in.
            var credentialsToStore = this.EmbeddedCredentials ?? transientCredentials;
            return new CredentialsViewModel(usesDatabaseCredentials, credentialsToStore);
        }

        public void WriteToXml(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);
            var useDatabaseCredentials = this.AuthenticationMethod.Handle<bool>(null, () => true, null, null);
            // Invariant formatting gives "True" or "False", which UsesDatabaseCredentials parses
            // back.
            writer.WriteElementString("UseDatabaseCredentials", useDatabaseCredentials.ToString(CultureInfo.InvariantCulture));
            // Written as the enum name, so the constructor's Enum.Parse can read it.
            writer.WriteElementString("PersistenceOption", PersistenceOption.ToString());
            if (this.PersistenceOption == CredentialsPersistenceOption.SaveInAnalysis)
            {
                // Basic credentials write UserId and EncryptedPassword, while a token writes only
                // EncryptedPassword holding its JSON. On reading, the authentication method
                // decides which of the two shapes the password text becomes.
                EmbeddedCredentials.Handle((BasicAdapterCredentials credentials) =>
                {
                    writer.WriteElementStringEncoded("UserId", credentials.Username);
                    writer.WriteElementStringEncoded("EncryptedPassword", ObfuscatePassword(credentials.Password));
                }, (AdapterToken token) =>
                {
                    writer.WriteElementStringEncoded("EncryptedPassword", ObfuscatePassword(token.ToJson()));
                });
            }
            else if (this.PersistenceOption == CredentialsPersistenceOption.UseProfile)
            {
                writer.WriteElementStringEncoded("Profile", this.Profile.ToString());
            }
            writer.WriteEndElement();
        }

        private static string ObfuscatePassword(string password)
        {
            // Aes.Create gives a fresh random IV, so the same password encrypts to a different
            // string each time; that is why the IV is stored with the result.
            using (var algorithm = CreateAlgorithm())
            {
                var encryptor = algorithm.CreateEncryptor(algorithm.Key, algorithm.IV);

                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (var streamWriter = new StreamWriter(cryptoStream))
                        {
                            streamWriter.Write(password);
                        }
                    }
                    // Runs after the writer and crypto stream are disposed, which flushes the
                    // final padded block. The layout is the IV followed by the ciphertext: a
                    // 10-byte password pads to one 16-byte block, giving 16 + 16 = 32 bytes, or 44
                    // base64 characters.
                    return Convert.ToBase64String(algorithm.IV.Concat(memoryStream.ToArray()).ToArray());
                }
            }
        }

        private static string DeobfuscatePassword(string storedValue)
        {
            // Input that is not valid base64 throws FormatException here.
            var bytes = Convert.FromBase64String(storedValue);
            // The first 16 bytes are the IV, matching the 128-bit block size in CreateAlgorithm,
            // and the rest is ciphertext.
            var ivBytes = bytes.Take(16);
            var passwordBytes = bytes.Skip(16);

            using (var algorithm = CreateAlgorithm())
            {
                algorithm.IV = ivBytes.ToArray();
                var decryptor = algorithm.CreateDecryptor(algorithm.Key, algorithm.IV);

                using (var memoryStream = new MemoryStream(passwordBytes.ToArray()))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (var streamReader = new StreamReader(cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }
                }
            }
        }

        private static SymmetricAlgorithm CreateAlgorithm()
        {
            var algorithm = Aes.Create();
            Robustness.Validate(algorithm != null, "Failed to create algorithm.");
            algorithm.BlockSize = 128;
            algorithm.KeySize = 128;
            algorithm.Key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            return algorithm;
        }
    }
}
