namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents a declaration of a TypeScript member in a TypeScript class, i.e. a property or a method.</summary>
	internal abstract class TypeScriptMemberDeclaration : TypeScriptNode
	{
	}
}
