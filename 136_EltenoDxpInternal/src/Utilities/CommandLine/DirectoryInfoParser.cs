/*
 * Wraps a path string in a DirectoryInfo without requiring the directory to exist. Invalid,
 * overlong or disallowed paths yield null instead of an exception.
 */
using System.IO;
using System.Security;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class DirectoryInfoParser : IParser<DirectoryInfo>
	{
		public DirectoryInfo Parse( string str )
		{
			try
			{
				return new DirectoryInfo( str );
			}
			catch ( PathTooLongException )
			{
				return null;
			}
			catch ( System.ArgumentException )
			{
				return null;
			}
			catch ( SecurityException )
			{
				return null;
			}
		}
	}
}
