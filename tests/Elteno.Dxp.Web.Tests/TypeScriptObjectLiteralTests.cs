using Elteno.Dxp.Web.TypeScript;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// Object literals in generated TypeScript: shorthand only where the value is the bare variable of
	/// the key's name.
	/// </summary>
	public class TypeScriptObjectLiteralTests
	{
		[Fact]
		public void MemberOfTheKeysNameKeepsItsKey()
		{
			var literal = new TypeScriptObject(
				("id", new TypeScriptVariableReference(null, "id")),
				("shape", new TypeScriptVariableReference(new TypeScriptVariableReference(null, "props"), "shape")));

			Assert.Equal("{id, \"shape\": props.shape}", TypeScriptFormatter.Format(literal));
		}
	}
}
