using System;
using System.Text;

namespace Elteno.Dxp.Internal.Utilities
{
	internal static class GuidExtensionMethods
	{
		/// <summary>
		/// Gets the bytes of a guid, url-escapes the bytes and writes the result
		/// to the provided StringBuilder instance.
		/// </summary>
		/// <param name="value">Guid to escape</param>
		/// <param name="sb">Instance to write the escaped guid to. Must have
		/// sufficient capacity to hold 21 characters.</param>
		public static void UrlFriendlyBase64Encode(this Guid value, StringBuilder sb)
		{
			// The byte order comes from Guid.ToByteArray, so the first three fields are
			// little-endian and not in the order of the textual GUID.
			int start = sb.Length;
			ByteArrayExtensionMethods.UrlFriendlyBase64Encode(value.ToByteArray(), sb);
			// 21 characters, as the generated identifiers are: the 22nd would hold only the last
			// 2 bits of the 128.
			sb.Length = start + 21;
		}

		/// <summary>
		/// Return a Url friendly base64 encoded string containing the bytes of the supplied guid.
		/// </summary>
		/// <param name="value">Guid to return encoded.</param>
		/// <returns>Url friendly guid.</returns>
		public static string AsUrlFriendlyBase64String(this Guid value)
		{
			// The 16 GUID bytes encode to 22 Base64 characters including padding. The capacity of
			// 21 is only an initial size, and the builder grows if more is written.
			StringBuilder sb = new StringBuilder(21);
			value.UrlFriendlyBase64Encode(sb);

			return sb.ToString();
		}
	}
}
