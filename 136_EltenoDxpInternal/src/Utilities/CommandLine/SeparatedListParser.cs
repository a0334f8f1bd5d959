/*
 * Splits one token on a separator and runs each piece through the element parser. For example,
 * "a,b" with ',' yields two items, and the empty piece in "a,,b" is parsed too.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class SeparatedListParser<T> : IParser<List<T>>
	{
		private readonly IParser<T> parser;
		private readonly char separator;

		internal SeparatedListParser( IParser<T> parser, char separator )
		{
			this.parser = parser;
			this.separator = separator;
		}

		public List<T> Parse( string str )
		{
			string[] subargs = str.Split( separator );
			return new List<T>( Array.ConvertAll( subargs, subarg => parser.Parse( subarg ) ) );
		}
	}
}
