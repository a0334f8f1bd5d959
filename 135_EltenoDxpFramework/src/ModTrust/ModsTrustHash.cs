/*
 * Holds a digest string without its "sha512=" prefix and compares hashes by that digest.
 * FromHashString strips the prefix, so "sha512=ab12" gives DigestValue "ab12" and HashString
 * "sha512=ab12". FromDigestValue refuses input that already has the prefix, and FromHashString
 * refuses input without it.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModTrust
{
	internal sealed class ModsTrustHash
	{
		private const string HashStringPrexifSha512 = "sha512=";
		private readonly string digestValue;

		private ModsTrustHash(string digestValue)
		{
			this.digestValue = digestValue;
		}

		public string DigestValue { get { return digestValue; } }
		public string HashString { get { return HashStringPrexifSha512 + digestValue;} }


		public static ModsTrustHash FromDigestValue(string digestValue)
		{
			if(digestValue.StartsWithOrdinal(HashStringPrexifSha512))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create a ModsTrustHash from a non-digest value: " + digestValue);
			}
			return new ModsTrustHash(digestValue);
		}

		public static ModsTrustHash FromHashString(string hashString)
		{
			if(!hashString.StartsWithOrdinal(HashStringPrexifSha512))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create a ModsTrustHash from a non-hashString value: " + hashString);
			}
			return new ModsTrustHash(hashString.Substring(HashStringPrexifSha512.Length));
		}

		public override bool Equals(Object obj)
		{
			var other = obj as ModsTrustHash;
			if (other == null)
			{
				return false;
			}
			// String equality is ordinal and case-sensitive, so digests that differ only in letter
			// case are unequal.
			return digestValue == other.DigestValue;
		}

		public override int GetHashCode()
		{
			return digestValue.GetHashCode();
		}
	}
}
