/*
 * Turns each CRLF, LF or CR line break into an HTML break tag, replacing CRLF first so it yields
 * one tag, not two.
 */
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Internal.Utilities
{
	internal static class HtmlTextFunctions
	{
		public static string PreserveNewlines(string s)
		{
			return s.ReplaceOrdinal("\r\n", "<br />").ReplaceOrdinal("\n", "<br />").ReplaceOrdinal("\r", "<br />");
		}
	}
}
