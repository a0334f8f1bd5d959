/*
 * Literal type admitting one string value, stored as given; Accept dispatches to its Visit
 * overload.
 */
namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	internal sealed class TypeScriptStringConstantType : TypeScriptType
	{
		public TypeScriptStringConstantType(string value)
		{
			Value = value;
		}

		public string Value { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}
}
