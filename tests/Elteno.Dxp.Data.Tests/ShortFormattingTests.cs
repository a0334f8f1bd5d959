using System.Globalization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Short number formatting with the standard symbol scheme, as the Formatting tab of Column
	/// Properties offers it for Number and Currency.
	/// </summary>
	public class ShortFormattingTests
	{
		/// <summary>A real formatter with short formatting on writes millions with M and thousands with K.</summary>
		[Fact]
		public void StandardScheme_ShortensMillionsAndThousands()
		{
			var formatter = (NumberFormatter)DataType.Real.CreateFormatter(CultureInfo.InvariantCulture);
			formatter.ShortFormattingEnabled = true;
			Assert.Equal("2.50M", formatter.Format(2500000.0));
			Assert.Equal("1.50K", formatter.Format(1500.0));
		}
	}
}
