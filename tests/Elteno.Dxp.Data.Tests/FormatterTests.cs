using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Data.Formatters;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Values written by the data formatters and read back with the same formatter.
	/// </summary>
	public class FormatterTests
	{
		/// <summary>A binary value longer than one base64 line is read back by the formatter that wrote it.</summary>
		[Fact]
		public void ABinaryValueOfSeveralLinesIsReadBack()
		{
			byte[] bytes = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();
			IDataFormatter formatter = StdfFormatterFactory.CreateFormatter(DataType.Binary);

			var read = (BinaryLargeObject)formatter.Parse(formatter.Format(BinaryLargeObject.Create(bytes)));

			Assert.Equal(bytes, read.GetBytes());
		}

		/// <summary>A time span in the standard short form with days and hours is read back.</summary>
		[Fact]
		public void AShortTimeSpanWithDaysAndHoursIsReadBack()
		{
			var formatter = (TimeSpanFormatter)DataType.TimeSpan.CreateFormatter();
			formatter.FormatString = "d \\d hh \\h";
			var span = new TimeSpan(3, 4, 0, 0);

			Assert.Equal("3 d 04 h", formatter.Format(span));
			Assert.Equal(span, formatter.Parse("3 d 04 h"));
		}

		/// <summary>A number formatter with the culture's default digits set equals one left on the default, and hashes alike.</summary>
		[Fact]
		public void NumberFormattersWithTheSameDigitsHashAlike()
		{
			var unset = (NumberFormatter)DataType.Real.CreateFormatter(CultureInfo.InvariantCulture);
			unset.Category = NumberFormatCategory.Number;
			var set = (NumberFormatter)unset.Clone();
			set.DecimalDigits = unset.DecimalDigits;

			Assert.Equal(unset, set);
			Assert.Contains(set, new HashSet<NumberFormatter> { unset });
		}
	}
}
