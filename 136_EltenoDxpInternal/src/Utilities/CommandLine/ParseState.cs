/*
 * A cursor over a token array, shared by the parser and the argument specs. Next reads the current
 * token, Advance moves past it, and IsSwitch and IsArgument classify it. The database travels with
 * the cursor so argument specs can store the values they parse. Next indexes the array directly,
 * so callers check HasNext first.
 */
using System;
using System.Text;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class ParseState
	{
		private readonly string[] args;
		private int index;
		private readonly CommandLineDatabase commandLineDataBase;

		internal ParseState( string[] args, CommandLineDatabase commandLineDataBase )
		{
			this.args = args;
			index = 0;
			this.commandLineDataBase = commandLineDataBase;
		}

		internal CommandLineDatabase CommandLineDataBase
		{
			get { return commandLineDataBase; }
		}

		internal string Next()
		{
			return args[ index ];
		}

		internal bool HasNext()
		{
			return index < args.Length;
		}

		internal static bool IsSwitch(string str)
		{
            return str.StartsWith(CommandLineParser.SwitchPrefix) || str.StartsWith(CommandLineParser.SwitchPrefixAlternative);
		}

		internal bool IsSwitch()
		{
			return HasNext() && IsSwitch(Next());
		}

		internal bool IsArgument()
		{
			return HasNext() && !IsSwitch();
		}

		internal string SwitchName()
		{
		    // Strips one character, which works for both prefixes since each is one character
		    // long; "-out" gives "out".
		    return Next().Substring(CommandLineParser.SwitchPrefix.Length);
		}

		internal void Advance()
		{
			index++;
		}

		internal bool HasRemainingSwitches()
		{
			for ( int i = index; i < args.Length; i++ )
			{
				if ( IsSwitch( args[ i ] ) )
				{
					return true;
				}
			}
			return false;
		}

		internal string ErrorPos()
		{
			StringBuilder b = new StringBuilder();
			b.Append( string.Join( " ", args ) + Environment.NewLine );
			for ( int i = 0; i < index; i++ )
			{
				// Pads by each consumed token's length plus one for its joining space, so the
				// caret lands under the current token. For tokens "/a x" at index 1, three spaces
				// put "^" under "x".
				b.Append( "".PadLeft( args[i].Length + 1 ) );
			}
			b.Append( "^" );
			return b.ToString();
		}
	}
}
