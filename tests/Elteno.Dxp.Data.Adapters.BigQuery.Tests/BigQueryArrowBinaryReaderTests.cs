using System.Linq;
using Apache.Arrow;
using Apache.Arrow.Types;
using Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.BigQuery.Tests
{
	/// <summary>
	/// Binary values read from the storage API's Arrow batches keep a missing value apart from an
	/// empty one.
	/// </summary>
	public class BigQueryArrowBinaryReaderTests
	{
		[Fact]
		public void NullEntryReadsAsNullAndEmptyEntryAsEmptyBytes()
		{
			BinaryArray array = new BinaryArray.Builder().Append(new byte[] { 1, 2 }).AppendNull().Append(new byte[0]).Build();

			object[] values = new BinaryArrowArrayReader(BinaryType.Default, null).ReadArrowArray(array).ToArray();

			Assert.Equal(new byte[] { 1, 2 }, values[0]);
			Assert.Null(values[1]);
			Assert.Equal(new byte[0], values[2]);
		}
	}
}
