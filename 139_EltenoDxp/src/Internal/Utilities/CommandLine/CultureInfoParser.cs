using System;
using System.Globalization;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// Parser for culture info, returns null if the culture could not be found
	/// </summary>
	internal sealed class CultureInfoParser : IParser<CultureInfo>
	{
		#region IParser Members
		/// <summary>
		/// Parses a culture info string.
		/// </summary>
		/// <param name="str">The argument to parse.</param>
		/// <returns>The culture or null if the culture could not be found.</returns>
		public CultureInfo Parse(string str)
		{
			try
			{
				// A name the runtime cannot resolve gives null rather than an error, so callers
				// must check for null. Null input throws ArgumentNullException, which derives from
				// ArgumentException and so also returns null here.
				return CultureInfo.GetCultureInfo(str);
			}
			catch (ArgumentException) { return null; }
		}
		#endregion
	}
}
