using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Ranges of values as the data layer keeps them, compares them and writes them as text.
	/// </summary>
	public class RangeTests
	{
		/// <summary>
		/// A range written as text in the culture the caller names reads back as the same range,
		/// whatever culture the user runs under.
		/// </summary>
		[Fact]
		public void ARangeWrittenAsTextReadsBackAsTheSameRange()
		{
			CultureInfo before = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				TypeConverter converter = TypeDescriptor.GetConverter(typeof(Range));

				string text = converter.ConvertToString(null, CultureInfo.InvariantCulture, new Range(1.5, 3));
				var range = (Range)converter.ConvertFromString(null, CultureInfo.InvariantCulture, text);

				Assert.Equal(1.5, range.Low);
				Assert.Equal(3.0, range.High);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = before;
			}
		}

		/// <summary>
		/// The invalid range, the range of a column that has no values, is equal to itself and is
		/// found again where it was kept, but never equals the empty range.
		/// </summary>
		[Fact]
		public void AnInvalidRangeEqualsItselfAndIsFoundAgain()
		{
			var kept = new HashSet<Range> { Range.InvalidRange };

			Assert.True(Range.InvalidRange == Range.InvalidRange);
			Assert.Contains(Range.InvalidRange, kept);
			Assert.DoesNotContain(Range.EmptyRange, kept);
		}
	}
}
