using System;
using System.Security.Cryptography;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.SignatureTrust
{
    /// <summary>
    /// Encapsulates a SHA512 hash defined as described in XMLDSIG
    /// which is used to identify mods.
    ///
    /// Two representations of the hash are of interest:
    /// - A textual hash string, eg 'sha512=dQw4w9WgXcQ='. When communicating with a remote
    ///   party, the textual hash representation must be used as remote parties may use
    ///   different hash representations or hash functions in the future. When a new
    ///   hash function or encoding must be introduced, the prefix is changed accordingly.
    /// - A binary value eg dQw4w9WgXcQ=. This is the SHA512 hash value described in XMLDSIG,
    ///   ie it is base64 encoded.
    /// </summary>
    internal sealed class Hash
    {
        Hash(string digestValue)
        {
            this.digestValue = digestValue;
        }

        public string DigestValue
        {
            get
            {
                return this.digestValue;
            }
        }

        public string HashString
        {
            get
            {
                return HashStringPrexifSha512 + this.digestValue;
            }
        }

        /// <summary>
        /// Returns a Hash instance that represents the supplied digest as described in XMLDSIG.
        /// For an empty digest value, string.Empty should be supplied.
        /// </summary>
        public static Hash FromDigestValue(string digestValue)
        {
            // Rejects input that already carries the prefix, which catches a hash string passed
            // where a bare digest belongs. An empty digest is accepted.
            if (digestValue.StartsWithOrdinal(HashStringPrexifSha512))
                throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to create a ModsTrustHash from a non-digest value: " + digestValue);

            return new Hash(digestValue);
        }

        /// <summary>
        /// Returns a Hash instance that represents the supplied hashString.
        /// </summary>
        public static Hash FromHashString(string hashString)
        {
            // Strips the prefix. For example, "sha512=abc=" becomes the digest "abc=".
            if (!hashString.StartsWithOrdinal(HashStringPrexifSha512))
                throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Attempt to create a ModsTrustHash from a non-hashString value: " + hashString);

            return new Hash(hashString.Substring(HashStringPrexifSha512.Length));
        }

        public static Hash Compute(ChunkedArray<byte> modZipBytes)
        {
            using (HashAlgorithm hashFunction = Elteno.Dxp.Internal.Utilities.Cryptography.CreateHashAlgorithmProvider(Elteno.Dxp.Internal.Utilities.Cryptography.HashAlgorithmType.Sha512))
            {
                // Hashes in 4096-byte chunks. For 10000 bytes that is three blocks: 4096, 4096 and
                // 1808.
                byte[] buffer = new byte[4096];
                int index = 0;
                // A do-while runs at least once, so empty input sends one zero-length block and
                // still yields the SHA-512 of empty data.
                do
                {
                    int count = modZipBytes.CopyTo(index, buffer, 0, buffer.Length);
                    hashFunction.TransformBlock(buffer, 0, count, null, 0);
                    index += count;
                }
                while (index < modZipBytes.Count);

                hashFunction.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                return FromDigestValue(Convert.ToBase64String(hashFunction.Hash));
            }
        }

        public override bool Equals(object? obj)
        {
            Hash? other = obj as Hash;
            if (other == null)
                return false;

            // Comparison is ordinal and case-sensitive on the base64 digest, which base64
            // requires.
            return this.digestValue == other.DigestValue;
        }

        public override int GetHashCode()
        {
            return this.digestValue.GetHashCodeOrdinal();
        }

        private const string HashStringPrexifSha512 = "sha512=";

        private readonly string digestValue;
    }
}
