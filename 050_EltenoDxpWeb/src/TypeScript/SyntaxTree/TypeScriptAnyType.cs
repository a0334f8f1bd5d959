/*
 * Leaf node for the any type, dispatched to its Visit overload.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	internal sealed class TypeScriptAnyType : TypeScriptType
	{
		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
