/*
 * Turns a culture name into a CultureInfo, and returns null instead of throwing when the name is
 * rejected.
 */
using System;
using System.Globalization;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal sealed class CultureInfoParser : IParser<CultureInfo>
	{
		public CultureInfo Parse(string str)
		{
			try
			{
				return CultureInfo.GetCultureInfo(str);
			}
			catch (System.ArgumentException)
			{
				return null;
			}
		}
	}
}
