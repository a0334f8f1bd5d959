/*
 * Builds a Uri from the token; text that the Uri constructor rejects yields null.
 */
using System;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class UriParser : IParser<Uri>
	{
		public Uri Parse( string str )
		{
			try
			{
				return new Uri( str );
			}
			catch ( ArgumentException )
			{
				return null;
			}
			catch ( UriFormatException )
			{
				return null;
			}
		}
	}
}
