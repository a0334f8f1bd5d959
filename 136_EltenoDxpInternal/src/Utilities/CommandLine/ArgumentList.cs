using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// Consumes every following non-switch token and stores the parsed values as one list in the
	/// database under this object. Nothing is stored when no token follows.
	/// </summary>
	internal class ArgumentList<T> : Arguments<List<T>>
	{
		private readonly IParser<T> parser;
		private readonly string usage;

		internal ArgumentList( string usage, IParser<T> parser )
		{
			this.parser = parser;
			this.usage = usage;
		}

		internal override string Usage()
		{
			return "[<" + usage + "> ...]";
		}

		internal override void Parse( ParseState parseState )
		{
			List<T> values = new List<T>();
			while ( parseState.HasNext() && parseState.IsArgument() )
			{
				values.Add( parser.Parse( parseState.Next() ) );
				parseState.Advance();
			}

			if ( values.Count > 0 )
			{
				parseState.CommandLineDataBase.Add<List<T>>( this, values );
			}
		}
	}
}
