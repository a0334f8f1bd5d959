/*
 * Leaf node for the date type, dispatched to its Visit overload.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	internal sealed class TypeScriptDateType : TypeScriptType
	{
		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
