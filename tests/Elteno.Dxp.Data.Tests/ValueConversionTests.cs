using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Values of one data type converted to another, as the data layer does when a value is put
	/// into a column or property of another type.
	/// </summary>
	public class ValueConversionTests
	{
		/// <summary>A real that is no number has no integer value.</summary>
		[Fact]
		public void ARealThatIsNoNumberGivesNoInteger()
		{
			Assert.False(DataType.Integer.TryConvertValue(double.NaN, out object converted));
			Assert.Null(converted);
		}
	}
}
