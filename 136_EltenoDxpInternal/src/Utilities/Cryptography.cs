using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using Encoding = System.Text.Encoding;

namespace Elteno.Dxp.Internal.Utilities
{
    /// <summary>
    /// A wrapper around underlying cryptography libraries.
    /// </summary>
    /// <remarks>
    /// This class is meant to reduce the amount of knowledge needed to learn a general purpose cryptography API.
    /// More importantly however, this class allows for additional functionality, like logging, transparently
    /// if and when this would become needed.
    /// </remarks>
    internal static class Cryptography
    {
        /// <summary>
        /// Chooses the data protection scope: SingleUser maps to CurrentUser and MultiUser to
        /// LocalMachine.
        /// </summary>
        internal enum ApplicationType
        {
            SingleUser,
            MultiUser,

            /// <summary>The current user's scope, the same as <see cref="SingleUser"/>.</summary>
            CurrentUser = SingleUser,

            /// <summary>The scope an identity uses unless it names another: the current user's.</summary>
            Default = SingleUser,

            /// <summary>The client application's own scope, that of the current user: the same as <see cref="SingleUser"/>.</summary>
            Client = SingleUser,

            /// <summary>The deployment tool runs for the current user.</summary>
            DeploymentTool = SingleUser
        }

        /// <summary>
        /// This same entropy must be passed to both Protect and Unprotect; changing it makes all
        /// data protected before the change unreadable.
        /// </summary>
        private static readonly byte[] dataProtectionEntropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Performs the encryption operation for a given plain text, based on application type.
        /// </summary>
        /// <param name="plaintext">The string to be encrypted.</param>
        /// <param name="applicationType">The type of application used to determine the applicable scope for encryption.</param>
        /// <returns>An encrypted string.</returns>
        internal static string Encrypt(string plaintext, ApplicationType applicationType)
        {
            // Null and empty go through unchanged, so Decrypt gets the same value back and no
            // empty blob is ever stored.
            if (string.IsNullOrEmpty(plaintext))
            {
                return plaintext;
            }
            return Convert.ToBase64String(Protect(Encoding.UTF8.GetBytes(plaintext), ToDataProtectionScope(applicationType)));
        }

        /// <summary>
        /// Performs the decryption operation for a given cipher text, based on application type.
        /// </summary>
        /// <param name="ciphertext">The cipher text to be decrypted.</param>
        /// <param name="applicationType">The type of application used to determine the applicable scope for decryption.</param>
        /// <returns>A plain text string.</returns>
        internal static string Decrypt(string ciphertext, ApplicationType applicationType)
        {
            if (string.IsNullOrEmpty(ciphertext))
            {
                return ciphertext;
            }
            // A non-base64 input throws FormatException, and a wrong scope, user or machine throws
            // CryptographicException; TryDecrypt catches both.
            var data = Unprotect(Convert.FromBase64String(ciphertext), ToDataProtectionScope(applicationType));
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Attempts the decryption operation for a given cipher text, based on application type.
        /// </summary>
        /// <param name="ciphertext">The cipher text to be decrypted.</param>
        /// <param name="applicationType">The application type to determine the applicable scope for decryption.</param>
        /// <param name="decryptedText">The decrypted string that was output.</param>
        /// <returns>
        /// A value indicating whether or not the decryption operation has succeeded. If the decryption operation fails, 
        /// <paramref name="decryptedText"/> will be set to <see cref="String.Empty"/>, and no exception will be thrown.
        /// </returns>
        internal static bool TryDecrypt(string ciphertext, ApplicationType applicationType, out string decryptedText, bool logCryptographicErrors = true)
        {
            // Any other exception type, such as PlatformNotSupportedException from Protect or
            // Unprotect, is not caught here and reaches the caller.
            try
            {
                decryptedText = Decrypt(ciphertext, applicationType);
                return true;
            }
            catch (FormatException e)
            {
                if (logCryptographicErrors)
                {
                    var log = log4net.LogManager.GetLogger(typeof(Cryptography));
                    log.Warn("Failed to decrypt string (not a base64 string).", e);
                }
            }
            catch (CryptographicException e)
            {
                if (logCryptographicErrors)
                {
                    var log = log4net.LogManager.GetLogger(typeof(Cryptography));
                    log.Warn("Failed to decrypt string.", e);
                }
            }

            decryptedText = string.Empty;
            return false;
        }

        /// <summary>
        /// Performs the signature operation for given plain text, based on application type.
        /// </summary>
        /// <param name="plaintext">The string for which the signature will be generated.</param>
        /// <param name="applicationType">The application type to determine the applicable scope for generating the signature.</param>
        /// <returns>A signature string.</returns>
        internal static string GetSignature(string plaintext, ApplicationType applicationType)
        {
            // Unlike Encrypt, null is refused here, while an empty string still gets a signature.
            Robustness.ValidateArgumentNotNull("plaintext", plaintext);
            // The signature is the SHA-1 hash of the UTF-8 text, wrapped by data protection, so
            // only the same user or machine scope can verify it.
            return Convert.ToBase64String(Protect(ComputeSignatureHash(plaintext), ToDataProtectionScope(applicationType)));
        }

        /// <summary>
        /// Performs the operation to verify that a given plain text is signed by a given signature.
        /// </summary>
        /// <param name="plaintext">The plain text to match.</param>
        /// <param name="signature">The signature to compare against the plain text.</param>
        /// <param name="applicationType">The application type.</param>
        /// <returns>
        /// <see langword="true"/> if the plain text and the signature matches; <see langword="false"/> otherwise.
        /// </returns>
        internal static bool VerifySignature(string plaintext, string signature, ApplicationType applicationType)
        {
            // Signature can be null if the original string is null
            if (signature == null)
            {
                return false;
            }

            try
            {
                var unprotected = Unprotect(Convert.FromBase64String(signature), ToDataProtectionScope(applicationType));
                var hash = ComputeSignatureHash(plaintext);
                // A SHA-1 hash is 20 bytes; any other unwrapped length cannot match.
                if (unprotected.Length != hash.Length)
                {
                    return false;
                }
                // The count covers mismatched bytes, not lengths. The loop runs over every byte
                // without early exit, so timing does not show where the first difference is.
                var lengthMismatch = 0;
                // Use full length comparison to avoid timing attacks
                for (var i = 0; i < unprotected.Length; i++)
                {
                    if (unprotected[i] != hash[i])
                    {
                        lengthMismatch++;
                    }
                }
                return lengthMismatch == 0;
            }
            // Return false if the cypherstring can't be verified.
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Performs the hash operation for a given plain text.
        /// </summary>
        /// <param name="text">The text used to create the hash.</param>
        /// <returns>A hash string.</returns>
        internal static string GetHash(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // This is the same SHA-1 hash used for signatures, but not protected, so any process
            // can compute it.
            return Convert.ToBase64String(ComputeSignatureHash(text));
        }

#pragma warning disable CA5350

        ///<summary>An enumeration used to encode the type of the desired Hashing algorithm.
        ///</summary>
        internal enum HashAlgorithmType
        {
            Sha1,
            Sha256,
            Sha512,
            Md5,
            /// <summary>Another name of <see cref="Sha1"/>.</summary>
            SHA1 = Sha1,
            /// <summary>Another name of <see cref="Sha256"/>.</summary>
            SHA256 = Sha256,
            /// <summary>Another name of <see cref="Md5"/>.</summary>
            MD5 = Md5
        }

        /// <summary>
        /// Creates a hash algorithm provider for the desired type.
        /// </summary>
        /// <param name="type">The hashing algorithm type.</param>
        /// <returns>An instance of a HashAlgorithmProvider.</returns>
        internal static HashAlgorithm CreateHashAlgorithmProvider(HashAlgorithmType type)
        {
            switch (type)
            {
                case HashAlgorithmType.Sha1:
                    // Created by name through the crypto config; the other two types use explicit
                    // providers.
                    return HashAlgorithm.Create("Sha1");
                case HashAlgorithmType.Sha256:
                    return new SHA256CryptoServiceProvider();
                case HashAlgorithmType.Md5:
                    return new MD5CryptoServiceProvider();
                default:
                    // Any other value, even an undefined one, yields SHA-512.
                    return new SHA512CryptoServiceProvider();
            }
        }

#pragma warning restore CA5350

        /// <summary>
        /// Creates a hash algorithm provider that matches the strongest available hashing algorithm in a collection of contents, together with the content's hash.
        /// </summary>
        /// <param name="contentHashes"> The content hashes to use. </param>
        /// <param name="algorithmName"> The name of the hashing algorithm provider. </param>
        /// <param name="hash"> The hash of the content. </param>
        /// <returns>An instance of a HashAlgorithmProvider.</returns>
        internal static HashAlgorithm CreateHashAlgorithmProvider(Dictionary<string, byte[]> contentHashes, out string algorithmName, out byte[] hash)
        {
            algorithmName = string.Empty;
            HashAlgorithm hasher = null;

            if (contentHashes == null)
            {
                hash = null;
                return null;
            }

            // Preference order is SHA-256, then SHA-512, then MD5. If none of the keys is present,
            // this returns null with an empty name and a null hash.
            if (contentHashes.TryGetValue("SHA-256", out hash))
            {
                algorithmName = "SHA-256";
                hasher = CreateHashAlgorithmProvider(HashAlgorithmType.Sha256);
            }
            else if (contentHashes.TryGetValue("SHA-512", out hash))
            {
                algorithmName = "SHA-512";
                hasher = CreateHashAlgorithmProvider(HashAlgorithmType.Sha512);
            }
            else if (contentHashes.TryGetValue("MD5", out hash))
            {
                algorithmName = "MD5";
                // MD5 has no HashAlgorithmType entry, so its provider is built directly.
                hasher = new MD5CryptoServiceProvider();
            }

            return hasher;
        }

        //helper to encapsulate the duplicated platform-specific code for protecting the data
        private static byte[] Protect(byte[] data, DataProtectionScope scope)
        {
            // The installed helper is used only off Windows. There it supports only machine scope,
            // so a SingleUser request is refused.
            if (protectorHelper != null && !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (scope == DataProtectionScope.CurrentUser)
                {
                    throw new PlatformNotSupportedException();
                }
                return protectorHelper.Protect(data);
            }
            return ProtectedData.Protect(data, dataProtectionEntropy, scope);
        }

        //helper to encapsulate the duplicated platform-specific code for unprotecting the data
        private static byte[] Unprotect(byte[] data, DataProtectionScope scope)
        {
            // Test toggle that adds half a second to each unprotect to simulate a slow data
            // protection API.
            if(FeatureToggles.SimulateSlowDataProtectionApi)
            {
                Thread.Sleep(500);
            }
            if (protectorHelper != null && !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (scope == DataProtectionScope.CurrentUser)
                {
                    throw new PlatformNotSupportedException();
                }
                return protectorHelper.Unprotect(data);
            }
            return ProtectedData.Unprotect(data, dataProtectionEntropy, scope);
        }

        private static byte[] ComputeSignatureHash(string text)
        {
            var textBytes = Encoding.UTF8.GetBytes(text);

#pragma warning disable CA5350
            using (var hasher = CreateHashAlgorithmProvider(HashAlgorithmType.Sha1))
            {
                return hasher.ComputeHash(textBytes);
            }
#pragma warning restore CA5350
        }

        /// <summary>
        /// An undefined enum value throws rather than falling back to a scope.
        /// </summary>
        private static DataProtectionScope ToDataProtectionScope(ApplicationType type)
        {
            switch (type)
            {
                case ApplicationType.SingleUser:
                    return DataProtectionScope.CurrentUser;
                case ApplicationType.MultiUser:
                    return DataProtectionScope.LocalMachine;
                default:
                    throw new EnumNotImplementedException<ApplicationType>(type);
            }
        }

        /// <summary>
        /// Static and unsynchronized; install it before the first Protect or Unprotect call.
        /// </summary>
        static IProtectorHelper protectorHelper;
        internal interface IProtectorHelper
        {
            byte[] Protect(byte[] data);
            byte[] Unprotect(byte[] data);
        }
        /// <summary>
        /// Passing null restores the ProtectedData path on every platform.
        /// </summary>
        internal static void InstallProtectorHelper(IProtectorHelper helper)
        {
            protectorHelper = helper;
        }
    }
}
