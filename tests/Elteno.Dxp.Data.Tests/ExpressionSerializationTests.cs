using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Parsed expressions written and read back by the binary formatter.
	/// </summary>
	public class ExpressionSerializationTests
	{
		/// <summary>An expression that does not parse is written and read back with its error.</summary>
		[Fact]
		public void AnExpressionThatDoesNotParseIsWrittenAndReadBack()
		{
			ColumnExpressionParsed invalid = ColumnExpressionParsed.Create("0x1FFFFFFFF", PreprocessorContext.Empty);
			var formatter = new BinaryFormatter();
			var stream = new MemoryStream();

			formatter.Serialize(stream, invalid);
			stream.Position = 0;
			var read = (ColumnExpressionParsed)formatter.Deserialize(stream);

			Assert.False(read.IsValid);
			Assert.Equal(invalid.ErrorMessage, read.ErrorMessage);
		}
	}
}
