/*
 * Syntax node for a binary addition. The + operator on TypeScriptStringConstant builds it, and
 * Accept routes it to its own Visit overload.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>
	/// Represents an addition expression.
	/// </summary>
	internal sealed class TypeScriptAdditionExpression : TypeScriptBinaryOperatorExpression
	{
		public TypeScriptAdditionExpression(TypeScriptExpression left, TypeScriptExpression right) : base(left, right)
		{
		}

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
