namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Base class for all TypeScript expressions.
	/// </summary>
	internal abstract class TypeScriptExpression : TypeScriptStatement
	{
		/// <summary>
		/// Expressions are statements too, so they can stand in any statement list.
		/// </summary>
		protected TypeScriptExpression()
		{
		}
	}
}
