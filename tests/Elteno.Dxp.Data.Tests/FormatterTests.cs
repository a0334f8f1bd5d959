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
	}
}
