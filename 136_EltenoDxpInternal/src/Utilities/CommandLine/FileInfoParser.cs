/*
 * Returns a FileInfo only when the path names an existing file; otherwise returns null.
 */
using System.IO;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class FileInfoParser : IParser<FileInfo>
	{
		public FileInfo Parse( string str )
		{
			if ( File.Exists( str ) )
			{
				return new FileInfo( str );	
			}
			return null;
		}
	}
}
