namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Abstract base class for all TypeScript statements.
	/// </summary>
	internal abstract class TypeScriptStatement : TypeScriptNode
	{
		/// <summary>
		/// Base for everything that can appear in a statement list.
		/// </summary>
		protected TypeScriptStatement()
		{
		}
	}
}
