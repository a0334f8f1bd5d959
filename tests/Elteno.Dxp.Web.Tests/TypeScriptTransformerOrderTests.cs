using Elteno.Dxp.Web.TypeScript;
using Elteno.Dxp.Web.TypeScript.SyntaxTree;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// A transformer that changes nothing gives back a copy that reads as the tree it was given:
	/// two-sided nodes keep each side where it was.
	/// </summary>
	public class TypeScriptTransformerOrderTests
	{
		private sealed class Copy : TypeScriptTransformer
		{
		}

		private static string Transformed(TypeScriptNode node)
		{
			var copy = new Copy();
			node.Accept(copy);
			return TypeScriptFormatter.Format(copy.Result);
		}

		[Fact]
		public void IndexedObjectTypeKeepsKeyAndValue()
		{
			var map = new TypeScriptIndexedObjectType(new TypeScriptStringType(), new TypeScriptNumberType());

			Assert.Equal("{ [key: string]: number }", Transformed(map));
		}

		[Fact]
		public void AdditionKeepsItsOperandsInOrder()
		{
			var sum = new TypeScriptStringConstant("id-") + new TypeScriptVariableReference(null, "name");

			Assert.Equal("(\"id-\"+name)", Transformed(sum));
		}

		[Fact]
		public void IntersectionKeepsItsSidesInOrder()
		{
			var both = new TypeScriptStringType() & new TypeScriptNumberType();

			Assert.Equal("(string & number)", Transformed(both));
		}
	}
}
