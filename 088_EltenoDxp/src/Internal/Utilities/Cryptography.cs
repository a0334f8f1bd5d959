using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Simplifies encryption and decryption of strings using application-specific entropy and DPAPI.
	/// </summary>
	[FriendVisible(true)]
	static class Cryptography
	{
		/// <summary>
		/// The different application usages of the encrypt/decrypt methods.
		/// </summary>
		[FriendVisible(true)]
		internal enum ApplicationType
		{
			/// <summary>
			/// A single user applications such as Elteno Client installation. The content is only available for the user session in which it was encrypted.
			/// </summary>
			SingleUser,
			/// <summary>
			/// A multi user application such as Elteno Server installations. The content is available for all user sessions.
			/// </summary>
			/// <remarks>Requires administrator privileges on server platform.</remarks>
			MultiUser,
		}

		/// <summary>
		/// The supported hash algorithms.
		/// </summary>
		[FriendVisible(true)]
		internal enum HashAlgorithmType
		{
			Sha1 = 0,
			Sha256 = 1,
			Sha512 = 2,
		}

		/// <summary>
		/// Passed as optional entropy to every Protect and Unprotect call; ciphertext made with one
		/// entropy value cannot be unprotected with another.
		/// </summary>
		static readonly byte[] dataProtectionEntropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

		/// <summary>
		/// Encrypt a string.
		/// </summary>
		/// <param name="plaintext">The plaintext that should be encrypted.</param>
		/// <param name="applicationType">The application usage for the encryption.</param>
		/// <returns>Encrypted text.</returns>
		/// <remarks>Used for database credentials. The content cannot be transferred between different user accounts or machines.</remarks>
		[FriendVisible(true)]
		internal static string Encrypt(string plaintext, ApplicationType applicationType)
		{
			// Null and empty input is returned unchanged instead of being protected, so an empty
			// password round-trips as empty.
			if (string.IsNullOrEmpty(plaintext))
			{
				return plaintext;
			}

			// Plaintext is encoded as UTF-8, protected with DPAPI in the chosen scope and stored
			// as Base64 text.
			return Convert.ToBase64String(Protect(Encoding.UTF8.GetBytes(plaintext), ToDataProtectionScope(applicationType)));
		}

		/// <summary>
		/// Decrypts a string.
		/// </summary>
		/// <param name="ciphertext">The ciphertext that should be decrypted.</param>
		/// <param name="applicationType">The application usage for the decryption.</param>
		/// <returns>Decrypted text.</returns>
		/// <remarks>Used for database credentials. The ciphertext must have been encrypted by an installer of the same version as this method.</remarks>
		[FriendVisible(true)]
		internal static string Decrypt(string ciphertext, ApplicationType applicationType)
		{
			// Mirrors Encrypt: null or empty ciphertext comes back unchanged without touching
			// DPAPI.
			if (string.IsNullOrEmpty(ciphertext))
			{
				return ciphertext;
			}

			// Throws FormatException on invalid Base64 and CryptographicException when the data
			// was protected by another user, machine, scope or entropy.
			byte[] decrypted = Unprotect(Convert.FromBase64String(ciphertext), ToDataProtectionScope(applicationType));
			return Encoding.UTF8.GetString(decrypted);
		}

		/// <summary>
		/// Generates a signature based on a string.
		/// </summary>
		/// <param name="plaintext">The plaintext that should be encrypted.</param>
		/// <param name="applicationType">The application usage for the encryption.</param>
		/// <returns>The generated signature.</returns>
		/// <remarks>The content cannot be transferred between different user accounts or machines.</remarks>
		[FriendVisible(true)]
		internal static string GetSignature(string plaintext, ApplicationType applicationType)
		{
			// The signature is the SHA-1 hash of the UTF-8 text, protected with DPAPI, so only the
			// same user or machine scope can verify it.
			return Convert.ToBase64String(Protect(ComputeSignatureHash(plaintext), ToDataProtectionScope(applicationType)));
		}

		/// <summary>
		/// Verifies a signature.
		/// </summary>
		/// <param name="plaintext">The plaintext that should be encrypted.</param>
		/// <param name="signature">The signature that should be verified.</param>
		/// <param name="applicationType">The application usage for the encryption.</param>
		/// <returns>True if valid.</returns>
		/// <remarks>The content cannot be transferred between different user accounts or machines.</remarks>
		[FriendVisible(true)]
		internal static bool VerifySignature(string plaintext, string signature, ApplicationType applicationType)
		{
			// A missing signature is reported as invalid rather than throwing.
			if (signature == null)
			{
				return false;
			}

			byte[] signatureHash;
			// Malformed Base64 or data that cannot be unprotected in this scope counts as a failed
			// verification, not an error.
			try
			{
				signatureHash = Unprotect(Convert.FromBase64String(signature), ToDataProtectionScope(applicationType));
			}
			catch (System.FormatException)
			{
				return false;
			}
			catch (CryptographicException)
			{
				return false;
			}
			byte[] textHash = ComputeSignatureHash(plaintext);

			// Length is checked first so the byte loop below never indexes past either array.
			if (signatureHash.Length != textHash.Length)
			{
				return false;
			}

			// Compares byte by byte and returns at the first mismatch.
			for (int i = 0; i < signatureHash.Length; ++i)
			{
				if (signatureHash[i] != textHash[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets a Sha1 hashed string.
		/// </summary>
		/// <param name="text">The text that should be hashed.</param>
		/// <returns>Hashed text.</returns>
		[FriendVisible(true)]
		internal static string GetHash(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			return Convert.ToBase64String(ComputeSignatureHash(text));
		}

		/// <summary>
		/// Factory method for creating hash algorithm providers.
		/// </summary>
		/// <param name="type">The type of hash algorithm to create.</param>
		/// <returns>The created hash algorithm.</returns>
		[FriendVisible(true)]
		internal static HashAlgorithm CreateHashAlgorithmProvider(HashAlgorithmType type)
		{
			// Any value other than Sha1 or Sha256 falls through to SHA-512, including values
			// outside the enum.
			if (type == HashAlgorithmType.Sha1)
			{
				return HashAlgorithm.Create("Sha1");
			}
			else if (type == HashAlgorithmType.Sha256)
			{
				// Do not use the factory method SHA256.Create since in fips enabled environments it will attempt to create the managed
				// version which will fail with an InvalidOperationException. Instead, we import the service provider directly.
				return new SHA256CryptoServiceProvider();
			}
			else
			{
				// Do not use the factory method SHA512.Create since in fips enabled environments it will attempt to create the managed
				// version which will fail with an InvalidOperationException. Instead, we import the service provider directly.
				return new SHA512CryptoServiceProvider();
			}
		}

		/// <summary>
		/// Create the hash algorithm using strongest of the algorithm found in the dictionary of content hashes.
		/// </summary>
		/// <param name="contentHashes">The dictionary that specifies content hashes to be used for deriving signing certificate fingerprints.</param>
		/// <param name="algorithmName">The name of the selected hash algorithm.</param>
		/// <param name="hash">The hash of the signer fingerprint as output from the hash algorithm.</param>
		/// <returns>Created instance of hash algorithm or null if unknown algorithm specified.</returns>
		internal static HashAlgorithm CreateHashAlgorithmProvider(
			Dictionary<string, byte[]> contentHashes,
			out string algorithmName,
			out byte[] hash)
		{
			// Preference order is SHA-256, then SHA-512, then MD5; when none is present the result
			// is null, the name stays empty and hash is null.
			algorithmName = string.Empty;
			HashAlgorithm hashAlgorithm = null;
			if (contentHashes == null)
			{
				hash = null;
				return null;
			}

			if (contentHashes.TryGetValue("SHA-256", out hash))
			{
				algorithmName = "SHA-256";
				hashAlgorithm = CreateHashAlgorithmProvider(HashAlgorithmType.Sha256);
			}
			else if (contentHashes.TryGetValue("SHA-512", out hash))
			{
				algorithmName = "SHA-512";
				hashAlgorithm = CreateHashAlgorithmProvider(HashAlgorithmType.Sha512);
			}
			else if (contentHashes.TryGetValue("MD5", out hash))
			{
				algorithmName = "MD5";
				hashAlgorithm = new MD5CryptoServiceProvider();
			}

			return hashAlgorithm;
		}
		
		/// <summary>
		/// Protect and Unprotect must use the same entropy and scope, or Unprotect throws
		/// CryptographicException.
		/// </summary>
		static byte[] Protect(byte[] data, DataProtectionScope scope)
		{
			return System.Security.Cryptography.ProtectedData.Protect(data, dataProtectionEntropy, scope);
		}
		static byte[] Unprotect(byte[] data, DataProtectionScope scope)
		{
			return System.Security.Cryptography.ProtectedData.Unprotect(data, dataProtectionEntropy, scope);
		}

		/// <summary>
		/// Hashing is always SHA-1 on UTF-8 bytes; changing either invalidates every stored
		/// signature and hash.
		/// </summary>
		static byte[] ComputeSignatureHash(string text)
		{
			byte[] textBytes = Encoding.UTF8.GetBytes(text);

			using (HashAlgorithm algorithm = CreateHashAlgorithmProvider(HashAlgorithmType.Sha1))
			{
				return algorithm.ComputeHash(textBytes);
			}
		}

		/// <summary>
		/// SingleUser maps to the current user's DPAPI key and MultiUser to the machine key; other
		/// values throw.
		/// </summary>
		static DataProtectionScope ToDataProtectionScope(ApplicationType type)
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
	}
}
