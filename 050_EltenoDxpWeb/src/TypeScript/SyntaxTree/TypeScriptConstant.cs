namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents a constant value in TypeScript, i.e. either a string or number literal.
	/// </summary>
	internal abstract class TypeScriptConstant : TypeScriptExpression
	{
		/// <summary>
		/// Protected so only literal subclasses can be created.
		/// </summary>
		protected TypeScriptConstant()
		{
		}
	}
}
