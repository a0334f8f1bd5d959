/*
 * Parses GUID text; malformed or out-of-range text yields Guid.Empty instead of an exception.
 */
using System;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class GuidParser : IParser<Guid>
	{
		public Guid Parse( string str )
		{
			try
			{
				return new Guid( str );
			}
			catch ( System.FormatException )
			{
				return Guid.Empty;
			}
			catch ( System.OverflowException )
			{
				return Guid.Empty;
			}
		}
	}
}
