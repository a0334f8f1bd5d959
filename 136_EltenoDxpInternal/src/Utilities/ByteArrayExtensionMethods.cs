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
	}
}
