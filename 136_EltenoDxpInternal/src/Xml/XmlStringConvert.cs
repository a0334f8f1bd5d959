using System.Globalization;
using System.Text;
using System.Xml;

namespace Elteno.Dxp.Internal.Xml
{
	/// <summary>
	/// Encodes text so that it can be stored as XML content or attribute value, and decodes it back.
	/// Characters that XML can't hold are written as <c>_xHHHH_</c>; an underscore that would read as
	/// such an escape is escaped itself, so every text survives the round trip.
	/// </summary>
	[DataAccessApi]
	public static class XmlStringConvert
	{
		/// <summary>
		/// Encodes the text for XML; null stays null.
		/// </summary>
		public static string Encode(string value)
		{
			if (value == null)
			{
				return null;
			}
			StringBuilder result = null;
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				bool pair = char.IsHighSurrogate(c) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]);
				bool escape = !pair && (!XmlConvert.IsXmlChar(c) || (c == '_' && IsEscape(value, i)));
				if (escape && result == null)
				{
					result = new StringBuilder(value, 0, i, value.Length + 16);
				}
				if (escape)
				{
					result.Append("_x").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture)).Append('_');
				}
				else if (result != null)
				{
					result.Append(c);
					if (pair)
					{
						result.Append(value[i + 1]);
					}
				}
				if (pair)
				{
					i++;
				}
			}
			return result?.ToString() ?? value;
		}

		/// <summary>
		/// Decodes text written by <see cref="Encode"/>; null stays null.
		/// </summary>
		public static string Decode(string value)
		{
			if (value == null || value.IndexOf("_x", System.StringComparison.Ordinal) < 0)
			{
				return value;
			}
			var result = new StringBuilder(value.Length);
			for (int i = 0; i < value.Length; i++)
			{
				if (value[i] == '_' && IsEscape(value, i))
				{
					result.Append((char)int.Parse(value.Substring(i + 2, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
					i += 6;
				}
				else
				{
					result.Append(value[i]);
				}
			}
			return result.ToString();
		}

		private static bool IsEscape(string value, int index)
		{
			if (index + 6 >= value.Length || value[index + 1] != 'x' || value[index + 6] != '_')
			{
				return false;
			}
			for (int i = index + 2; i < index + 6; i++)
			{
				if (!System.Uri.IsHexDigit(value[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
