using System;
using System.Text;

namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Extension methods on byte arrays.
	/// </summary>
	internal static class ByteArrayExtensionMethods
	{
		/// <summary>
		/// Appends <paramref name="value"/> to <paramref name="sb"/> as base64 that can stand in a
		/// URL or file name: '-' for '+', '_' for '/', and no '=' padding.
		/// </summary>
		public static void UrlFriendlyBase64Encode(this byte[] value, StringBuilder sb)
		{
			string base64 = Convert.ToBase64String(value);
			foreach (char c in base64)
			{
				switch (c)
				{
					case '+':
						sb.Append('-');
						break;
					case '/':
						sb.Append('_');
						break;
					case '=':
						break;
					default:
						sb.Append(c);
						break;
				}
			}
		}

		/// <summary>
		/// Returns <paramref name="value"/> as base64 that can stand in a URL or file name (see
		/// <see cref="UrlFriendlyBase64Encode"/>).
		/// </summary>
		public static string AsUrlFriendlyBase64String(this byte[] value)
		{
			var sb = new StringBuilder((value.Length * 4 + 2) / 3);
			value.UrlFriendlyBase64Encode(sb);
			return sb.ToString();
		}
	}
}
