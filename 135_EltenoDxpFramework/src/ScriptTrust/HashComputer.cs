using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.ScriptTrust
{
	/// <summary>
	/// Responsible for computing script hash.
	/// </summary>
	internal static class HashComputer
	{
		/// <summary>
		/// Computes a hash based on the script. Normalizes new lines to ensure that identical scripts created on different OSes result in identical hashes. The resulting string is
		/// the same across all machines and OSes.
		/// </summary>
		/// <param name="computeHashFrom">The script from which the hash is computed</param>
		public static string Compute(string computeHashFrom)
		{
			Robustness.ValidateArgumentNotNull("computeHashFrom", computeHashFrom);
			computeHashFrom = computeHashFrom.ReplaceOrdinal("\r\n", "\n").ReplaceOrdinal("\n", "\r\n");
			byte[] hash;
			using (var hashProvider = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Sha512))
			{
				var scriptBytes = Encoding.UTF8.GetBytes(computeHashFrom);
				hash = hashProvider.ComputeHash(scriptBytes);
			}
			// The result is "sha512=" followed by 128 lowercase hex digits, 64 bytes at two digits
			// each.
			var sb = new StringBuilder("sha512=");
			foreach (byte b in hash)
			{
				sb.AppendFormat("{0:x2}", b);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Computes hash for a script using a legacy SHA1-based algorithm. Normalizes new lines to ensure that identical scripts created on different OSes result in identical hashes.
		/// </summary>
		/// <param name="computeHashFrom">Script to which a hash will be computed.</param>
		/// <returns>The SHA1 hash for the given script.</returns>
		public static String ComputeOld(string computeHashFrom)
		{
			Robustness.ValidateArgumentNotNull("computeHashFrom", computeHashFrom);
			// Same normalization as Compute, ending in CRLF.
			var normalizedScript = computeHashFrom.ReplaceOrdinal("\r\n", "\n").ReplaceOrdinal("\n", "\r\n");
			return ComputeOldInternal(normalizedScript);
		}

		/// <summary>
		/// Computes hash for a script using a legacy SHA1-based algorithm.
		/// </summary>
		/// <param name="computeHashFrom">Script to which a hash will be computed.</param>
		/// <returns>The SHA1 hash for the given script.</returns>
		public static String ComputeOld2(string computeHashFrom)
		{
			Robustness.ValidateArgumentNotNull("computeHashFrom", computeHashFrom);
			// Unlike ComputeOld this leaves LF endings, so the two legacy hashes differ for any
			// script containing a line break.
			var normalizedScript = computeHashFrom.ReplaceOrdinal("\r\n", "\n");
			return ComputeOldInternal(normalizedScript);
		}

		static string ComputeOldInternal(string script)
		{
			byte[] hash;
			using (var hashProvider = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Sha1))
			{
				var scriptBytes = Encoding.UTF8.GetBytes(script);
				hash = hashProvider.ComputeHash(scriptBytes);
			}
			var sb = new StringBuilder();
			foreach (byte b in hash)
			{
				// Legacy hashes use uppercase hex with no prefix, 40 digits for 20 bytes, so they
				// never equal a SHA-512 hash string.
				sb.AppendFormat("{0:X2}", b);
			}
			return sb.ToString();
		}
	}
}
