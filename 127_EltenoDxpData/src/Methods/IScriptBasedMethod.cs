using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Methods {
	/// <summary>
	/// Types implementing this interface understand that their operator name is based off a given script.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal interface IScriptBasedMethod
	{
		/// <summary>
		/// Determines if the generated script can be run at this time.
		/// </summary>
		/// <param name="functionCall">The method embedding the script.</param>
		bool IsTrusted(ParsedFunctionCall functionCall);

		/// <summary>
		/// Returns the operator name that embeds the script.
		/// </summary>
		string GetOperatorName();

		/// <summary>
		/// Returns an approval that can be used later to authorize execution.
		/// </summary>
		ScriptTrustApproval GetTrustApproval();

		/// <summary>
		/// Returns true if the method's operator name is based off a script.
		/// </summary>
		bool TryGetScript(out string script, out string scriptName);
	}
}
