/*
 * Leaf node for the null type, dispatched to its Visit overload.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	internal sealed class TypeScriptNullType : TypeScriptType
	{
		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
