using Elteno.Dxp.Data.Adapters.Redshift.Types;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Redshift.Tests
{
	public class RedshiftDataTypeParserTests
	{
		/// <summary>
		/// A struct attribute with precision and scale keeps its whole type.
		/// </summary>
		[Fact]
		public void StructAttributeWithPrecisionAndScaleKeepsItsType()
		{
			var attributes = RedshiftDataTypeParser.GetStructAttributes("struct<price:decimal(10,2),qty:int>");

			Assert.Equal(2, attributes.Count);
			Assert.Equal("decimal(10,2)", attributes["price"]);
			Assert.Equal("int", attributes["qty"]);
		}
	}
}
