/*
 * Leaf node for the number type, dispatched to its Visit overload.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	internal sealed class TypeScriptNumberType : TypeScriptType
	{
		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
