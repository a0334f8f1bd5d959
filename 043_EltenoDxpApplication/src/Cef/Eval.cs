/*
 * Wraps a JavaScript expression so that the page returns its value as JSON text {"v": value}, with
 * jQuery objects replaced by null.
 */
using System;
using System.Text;

namespace Elteno.Dxp.Application.Cef
{
	internal static class Eval
	{
		public static string GetEvalString(string scriptCode)
		{
			StringBuilder code = new StringBuilder();
			code.AppendLine("(function() {");
			// Trailing semicolons are trimmed so the expression fits the var assignment; for
			// example, "x();;" becomes "var v = x();".
			code.AppendFormat("var v = {0};", scriptCode.TrimEnd(new char[] { ';' }));
			code.AppendLine();
			code.AppendLine("var isJQuery = window.jQuery !== undefined ? v instanceof jQuery : false;");
			code.AppendLine("return JSON.stringify({ 'v':  isJQuery ? null : v });");
			code.AppendLine("}());");
			return code.ToString();
		}
	}
}
