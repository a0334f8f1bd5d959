/*
 * Wraps a byte array as an immutable hash that identifies container contents. It compares values
 * byte by byte for equality and ordering, derives an int hash code from the bytes, and renders
 * them as base64, URL-friendly base64 or hex. It serializes and deserializes the array under a
 * single key.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Hash values are used to identify changes in container values.
	/// </summary>
	[Immutable, Serializable]
	[PersistenceVersion(2, 0)]
	sealed internal class HashValue : IEquatable<HashValue>, ISerializable, IComparable<HashValue>
	{
		internal HashValue(byte[] value)
		{
			Robustness.ValidateArgumentNotNull("value", value);
			// The array is kept as given, not copied, so changing it later changes this value's
			// equality and hash code.
			hashValue = value;
		}

		private HashValue(SerializationInfo info, StreamingContext context)
		{
			// The key must match the name written in GetObjectData.
			hashValue = (byte[])info.GetValue("HashValue", typeof(byte[]));
		}

		/// <summary>
		/// Create a hash value from a base 64 encoded string.
		/// </summary>
		/// <param name="base64EncodedValue">A base64 encoded string representing a hash value.</param>
		/// <returns>A new HashValue instance representing the decoded string.</returns>
		public static HashValue CreateInstanceFromBase64EncodedValue(string base64EncodedValue)
		{
			return new HashValue(Convert.FromBase64String(base64EncodedValue));
		}

		public override String ToString()
		{
			// Gives the same text as AsBase64String.
			return Convert.ToBase64String(hashValue);
		}

		public String AsBase64String()
		{
			return Convert.ToBase64String(hashValue);
		}

		public String AsUrlFriendlyBase64String()
		{
			var s = new StringBuilder();
			hashValue.UrlFriendlyBase64Encode(s);
			return s.ToString();
		}

		public String AsHexString()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hashValue.Length; i++)
			{
				// Each byte becomes two uppercase hex digits; for example, bytes 0x0A,0xFF give
				// "0AFF".
				sb.AppendFormat("{0:X2}", hashValue[i]);
			}
			return sb.ToString();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("HashValue", hashValue, typeof(byte[]));
		}

		public Boolean Equals(HashValue other)
		{
			// Null and arrays of different length are never equal, even if one is a prefix of the
			// other.
			if (other == null || hashValue.Length != other.hashValue.Length)
			{
				return false;
			}
			for (int i = 0; i < hashValue.Length; i++)
			{
				if (hashValue[i] != other.hashValue[i])
				{
					return false;
				}
			}
			return true;
		}

		public override Boolean Equals(Object obj)
		{
			return Equals(obj as HashValue);
		}

		public override Int32 GetHashCode()
		{
			// Just use the hashvalues as byte mix
			uint hash = 0;
			uint temp;
			foreach (byte val in hashValue)
			{
				// Each byte shifts the hash four bits left; for example, bytes 0x01,0x02 give 0x1
				// and then 0x12. Any bits reaching the top nibble are folded back in and cleared.
				hash = (hash << 4) + val;
				temp = hash & 0xF0000000;
				if (temp != 0)
				{
					hash ^= temp >> 24;
					hash ^= temp;
				}
			}
			return (int)(hash);
		}


		public int CompareTo(HashValue other)
		{
			if (other == null)
			{
				// A null value sorts before every instance.
				return 1;
			}
			for (int i = 0; i < hashValue.Length; i++)
			{
				int comparison = Comparer<byte>.Default.Compare(hashValue[i], other.hashValue[i]);
				if (comparison != 0)
					return comparison;
			}

			return 0;
		}

        [DoNotUseOutsideAssembly]
		internal void AddToBuilder(HashValueBuilder builder)
		{
			builder.Add(hashValue);
		}

		#region Member variables

		private readonly byte[] hashValue;

		#endregion
	}
}
