namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents a definition of a TypeScript member in a TypeScript class, i.e. a property getter/setter or a method.</summary>
	internal abstract class TypeScriptMemberDefinition : TypeScriptStatement
	{
	}
}
